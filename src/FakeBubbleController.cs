/*
 * Tints the fill Image by progress: above 0.5 it goes from yellow to green, above 0.1 from red to
 * yellow, otherwise solid red. When isConstantColor is set, the color is left alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class FakeBubbleController : MonoBehaviour
{
	private const float	YELLOW_PART = 0.5f; //50
	private const float RED_PART = 0.1f;	 // Rango bubble
	private const float MAX_COLOR = 1;

	public Image fill;
	public bool isConstantColor;
	
	public void OnProgress( float value)
	{
		if (isConstantColor)
			return;
		
		if ( value >  YELLOW_PART )
		{
			float auxPrg =( value - YELLOW_PART);
			// Red falls from 1 at 0.5 to 0 at 1.0; for example, 0.75 gives 1 - 0.25/0.5 = 0.5, so
			// the color is (0.5, 1, 0).
			float yellowToGreenFactor = 1-( auxPrg/ YELLOW_PART);
			Color auxColor = new Color(yellowToGreenFactor,1,0,1);
			fill.color = auxColor;
		}
		else if ( value > RED_PART )
		{
			float auxPrg = value - RED_PART;
			// Green rises over the 0.4-wide band; for example, 0.3 gives 0.2/0.4 = 0.5, so the
			// color is (1, 0.5, 0).
			float redtoYellowfactor = auxPrg / (YELLOW_PART - RED_PART);
			Color auxColor = new Color(1, redtoYellowfactor,0,1);
			fill.color = auxColor;
		}
		else
		{
			fill.color = Color.red;
		}
		
	}
	
}

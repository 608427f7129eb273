/*
 * Shows a progress bar, an optional badge and a time label. The bar's width is a fraction of its
 * first measured width, and the label is either caller text or the remaining seconds formatted as
 * days, hours, minutes and seconds.
 */
using PureGUI;
using UnityEngine;
using System.Text;

public class ProgressBubble : MonoBehaviour
{
	//==========
	// VARIABLES
	//==========
	//--- PUBLICS
	public PureSprite ProgressSprite;
	public PureFXFLabelWidget ProgressTime;
	public BadgeWidget Badge;

	SyncData.Badge _lastBadge = null;
	//--- PRIVATES
	float progress_sprite_initial_width = float.MinValue;
	StringBuilder sb = new StringBuilder();
	
	//==========
	// CLASS
	//==========
	public void UpdateProgress(float part, int time_left, SyncData.Badge badge, string progressText = "")
	{
		// float.MinValue marks the width as not yet captured. It is read on the first call, so
		// later calls scale from the original width: part 0.5 gives half width.
		if ( progress_sprite_initial_width == float.MinValue ) progress_sprite_initial_width = ProgressSprite.Transform.Width;

		Badge.Active = badge != null;
		if ( badge != null )
		{
			// The badge is rebuilt only when it differs from the last one shown.
			if(_lastBadge == null || !_lastBadge.Equals(badge))
			{
				_lastBadge = badge;
				Badge.InitWithBadge(badge);
				Badge.SetScale(ConfigConstants.badge_progress_scale);
			}
		}

		ProgressSprite.Active = true;
		ProgressSprite.Transform.Width = ( progress_sprite_initial_width ) * part;
		ProgressSprite.Transform.UpdateTransform();

		if ( string.IsNullOrEmpty (progressText) )
			ProgressTime.Text = GetFormattedTime(time_left);
		else
			ProgressTime.Text = progressText;
	}


	private string GetFormattedTime(int time_left)
	{
		// The shared builder is emptied before each use.
		sb.Length = 0;
		sb.Capacity = 0;
		
		// For example, 90061 seconds gives 1 day, 1 hour, 1 minute and 1 second. Once a larger
		// unit appears, the smaller units are written even when they are 0, and seconds are always
		// written.
		int time_d = time_left / 86400;
		if (time_d > 0)
			sb.Append( string.Format ("{0}" + GlobalConstants.FormUtilityConstants.d + " ", time_d) );
		time_left %= 86400;
		
		int time_h = time_left / 3600;
		if (time_h > 0 || time_d != 0)
			sb.Append( string.Format ("{0}" + GlobalConstants.FormUtilityConstants.h + " ", time_h) );
		time_left %= 3600;
		
		int time_m = time_left / 60;
		if (time_m > 0 || time_h != 0 || time_d != 0)
			sb.Append( string.Format ("{0}" + GlobalConstants.FormUtilityConstants.m + " ", time_m) );

		sb.Append( string.Format ("{0}" + GlobalConstants.FormUtilityConstants.s, time_left % 60) );
		
		return sb.ToString();
	}
}

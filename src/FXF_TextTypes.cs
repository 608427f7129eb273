/*
 * Plain data holders for text layout: per-character colors and offsets, per-line layout state, and
 * color ranges, which FXF_Text turns into sorted start and end points.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Policy;

public class fxf_CharSetupType
{
    public Color selfColorTop;
    public Color selfColorButton;
    public Vector2 offsetXY;
}
    
public class fxf_TextLineType
{
    public float lenght;
    public List<fxf_CharSetupType> charSetupList = new List<fxf_CharSetupType>(32);
    
    public float topPos;
    public float bottomPos;
    
    public bool needClearFiestSpaceAfterWordTransfer;
    public List<fxf_CharSetupType> startWordCharSetupList = new List<fxf_CharSetupType>(32);
    public float currentHeightOffset;
    public bool isCompletelyFilledRow;
}
    
/// <summary>
/// A range covers lenght characters from startCharIndex; only colorTop is written into the
/// rich-text tags.
/// </summary>
public class fxf_ColorRangeType
{
    public int startCharIndex;
    public int lenght;
    public	Color colorTop;
    public Color colorButton;
    
    public fxf_ColorRangeType(int in_startCharIndex, int in_lenght, Color in_colorTop, Color in_colorButton)
    {
        startCharIndex = in_startCharIndex;
        lenght = in_lenght;
        colorTop = in_colorTop;
        colorButton = in_colorButton;
    }
}

/// <summary>
/// Point sorted by charIndex; isEndOfRegion decides whether an opening color tag or a closing tag
/// is written there.
/// </summary>
public struct fxf_ColorRangePointType
{
    public int charIndex;
    public Color color;
    public bool isEndOfRegion;
 
    public fxf_ColorRangePointType(int in_charIndex, Color in_color, bool in_isEndOfRegion)
    {
        charIndex = in_charIndex;
        color = in_color;
        isEndOfRegion = in_isEndOfRegion;
    }
}

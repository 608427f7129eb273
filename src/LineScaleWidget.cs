/*
 * Draws a labeled progress bar whose length comes from a width type. Refresh first applies the
 * compact or default layout, then sizes the background and moves both right-hand labels to that
 * width. It then fills the labels, scales the current and increase bars against the maximum, and
 * shows an icon if its name resolves in an atlas. The default height and label Y positions are
 * captured on the first Refresh and reused, so compact mode can be switched off again.
 */
using PureGUI;
using UnityEngine;

public class LineScaleWidget : MonoBehaviour
{
    [HideInInspector]
    public bool SavingSpace = false;

    public PureFXFLabelWidget RightUpperLabelTextSprite;

    public PureFXFLabelWidget RightLowerCounterTextSprite;

    private float? _defaultHeight = null;
    private float? _rightUpperLabelTextSpriteDefaultY = null;
    private float? _rightLowerCounterTextSpriteDefaultY = null;
    
    public float SavingSpaceHeight;
    public float SavingSpaceRightUpperLabelTextSpriteY;
    public float SavingSpaceRightLowerCounterTextSpriteY;

    public PureSprite ScaleIcon;

    public PureSprite ScaleBackgroundSprite;
    public PureSprite ScaleCounterSprite;
    public PureSprite ScaleCounterIncreaseSprite;
    public float ScaleCountersFromWidgetWidthCoefLong;
    public float ScaleCountersFromWidgetWidthCoefShort;

    [HideInInspector]
    public bool busy = false;

    private float _maxScaleCountersWidth;

    private PureWidget _widget = null;

    public PureWidget Widget
    {
        get
        {
            if (_widget == null)
            {
                // Looked up on first access and cached.
                _widget = gameObject.GetComponent<PureWidget>();
            }
            return _widget;
        }
    }

    public void Refresh(LineScaleInfoData data, bool info)
    {
        ControlDefaultValuesAndSavingSpace(data);

        int globalWidth = GlobalConstants.LineScaleWidgetConstants.WidthTypes[data.Width];
        // The bars may fill only a fraction of the width, e.g. width 300 with coefficient 0.8
        // gives a 240-unit maximum.
        _maxScaleCountersWidth = (data.Width == LineScaleWidgetWidths.long_width ? ScaleCountersFromWidgetWidthCoefLong : ScaleCountersFromWidgetWidthCoefShort) * globalWidth;
        
        ScaleBackgroundSprite.Transform.Width = globalWidth;
        RightUpperLabelTextSprite.Transform.X = globalWidth;
        RightLowerCounterTextSprite.Transform.X = globalWidth;

        ScaleBackgroundSprite.Transform.UpdateTransform();
        RightUpperLabelTextSprite.Transform.UpdateTransform();
        RightLowerCounterTextSprite.Transform.UpdateTransform();

        RightUpperLabelTextSprite.TextWithColor = data.GetName();
        RightLowerCounterTextSprite.TextWithColor = data.CounterTextValue;

        SetupScalesCounters(data, info);
        SetupIcon(data);
    }

    /// <summary>
    /// The nullable fields record the untouched layout once. Later calls restore from them when
    /// SavingSpace is off, rather than reading transforms that compact mode has already changed.
    /// </summary>
    private void ControlDefaultValuesAndSavingSpace(LineScaleInfoData data)
    {
        _defaultHeight = !_defaultHeight.HasValue ? Widget.Transform.Height : _defaultHeight.Value;
        _rightUpperLabelTextSpriteDefaultY = !_rightUpperLabelTextSpriteDefaultY.HasValue 
            ? RightUpperLabelTextSprite.Transform.Y 
            : _rightUpperLabelTextSpriteDefaultY.Value;
        _rightLowerCounterTextSpriteDefaultY = !_rightLowerCounterTextSpriteDefaultY.HasValue
            ? RightLowerCounterTextSprite.Transform.Y
            : _rightLowerCounterTextSpriteDefaultY.Value;
        
        Widget.Transform.Height = data.SavingSpace ? SavingSpaceHeight : _defaultHeight.Value;
        RightUpperLabelTextSprite.Transform.Y = data.SavingSpace
            ? SavingSpaceRightUpperLabelTextSpriteY
            : _rightUpperLabelTextSpriteDefaultY.Value;

        RightLowerCounterTextSprite.Transform.Y = data.SavingSpace
            ? SavingSpaceRightLowerCounterTextSpriteY
            : _rightLowerCounterTextSpriteDefaultY.Value;
    }

    private void SetupScalesCounters(LineScaleInfoData data, bool info)
    {
        // Each bar is scaled as value * maxWidth / max, e.g. 30 of 120 with a 240 maximum gives
        // 60. A zero maximum gives an empty bar instead of a division by zero.
        ScaleCounterSprite.Transform.Width = data.MaxCounterValue == 0 
            ? 0
            : data.CounterValue * _maxScaleCountersWidth / data.MaxCounterValue;

        // The increase bar is hidden in info mode, but its width is still computed.
        ScaleCounterIncreaseSprite.Active = !info;
        ScaleCounterIncreaseSprite.Transform.Width = data.MaxCounterValue == 0
            ? 0
            : data.CounterNextValue * _maxScaleCountersWidth / data.MaxCounterValue;

        ScaleCounterSprite.Transform.UpdateTransform();
        ScaleCounterIncreaseSprite.Transform.UpdateTransform();

        ScaleCounterSprite.Color = data.CounterValueColor;
        ScaleCounterIncreaseSprite.Color = data.CounterIncreaseValueColor;
        
    }

    private void SetupIcon(LineScaleInfoData data)
    {
        // The icon stays hidden unless it has a mapping and resolves in an atlas, so a missing
        // icon leaves nothing showing.
        ScaleIcon.Active = false;
        if (!GlobalConstants.LineScaleWidgetConstants.IconsMapping.ContainsKey(data.Icon))
        {
            return;
        }

        var iconName = GlobalConstants.LineScaleWidgetConstants.IconsMapping[data.Icon];
        exAtlas atlas;
        int spriteIndex;
        if (MonoSingleton<App>.instance.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(iconName, out atlas, out spriteIndex))
        {
            ScaleIcon.NormalState.Sprite.SetSprite(atlas, spriteIndex, false);
            ScaleIcon.Active = true;
        }
    }
}

/*
 * Holds the data for one tile of an available-technology list and draws it. The item keeps a count
 * parsed from Text and, for remove mode, a pending removal amount clamped to that count. The
 * widget shows the icon, the level stars, the count or a "new" label, and an info button. In
 * remove mode it also shows the amount marked for removal and enables or greys the remove button
 * by how much is left.
 */
using UnityEngine;
using PureGUI;

public class AvailableTechnologyItem : IScrollItemData
{
    public int class_id;
    public int code;
    public int level;
    public int ItemsCount;

    private int _itemsToRemoveCount;
    /// <summary>
    /// Clamped to 0..ItemsCount only when set, so Text must be set first. Example: with Text "7",
    /// setting 10 stores 7; lowering Text afterwards does not clamp this value again.
    /// </summary>
    public int ItemsToRemoveCount
    {
        get
        {
            return _itemsToRemoveCount;
        }
        set
        {
            _itemsToRemoveCount = Mathf.Clamp(value, 0, ItemsCount);
        }
    }

    private string _text;
    /// <summary>
    /// Setting Text parses it into ItemsCount: "12" gives 12, while empty or non-numeric text gives
    /// 0.
    /// </summary>
    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            _text = value;
            SetupItemsCount(_text);
        }
    }

    private void SetupItemsCount(string val)
    {
        this.ItemsCount = 0;
        if(string.IsNullOrEmpty(val))
        {
            return;
        }
        int result;
        if(int.TryParse(val, out result))
        {
            this.ItemsCount = result;
        }
    }

    public bool isNew;
    public bool isBuilding;
    public bool RemoveMode;

    /// <summary>
    /// Defaults mark an unset item: level -1 shows no stars, and the empty Text makes ItemsCount 0,
    /// so the removal count is 0.
    /// </summary>
    public AvailableTechnologyItem()
    {
        level = -1;
        class_id = -1;
        code = 0;
        Text = string.Empty;
        ItemsToRemoveCount = 0;
    }
}

[System.Serializable, AddComponentMenu("PureGUI/Widgets/AvailableTechnologyWidget")]
public class AvailableTechnologyWidget : PureScrollItem
{
    public PureWidget CounterGroup;
    public PureFXFLabelWidget Counter;
    public PureFXFLabelWidget TextNew;
    public PureSprite Icon;
    public PureWidget StarsGroup;
    public PureAutoButton RemoveButton;
    public PureButton InfoButton;

    public exSpriteFontStyle NormalCounterFontStyle;
    public exSpriteFontStyle RemoveModeCounterFontStyle;

    bool _starsArrayInited;
    public PureSprite[] Stars;

    protected override void OnEnable()
    {
        base.OnEnable();

        TextNew.Text = GlobalConstants.DialogStrings.NewUnit;
    }

    /// <summary>
    /// Shows the first level stars, capped at the array length; a level of 0 or less leaves them
    /// all off.
    /// </summary>
    void ResetStars(AvailableTechnologyItem itemData)
    {
        for(int i = 0; i < Stars.Length; i++)
        {
            Stars[i].Active = false;
        }
        for(int i = 0, len = System.Math.Min(Stars.Length, itemData.level); i < len; i++)
        {
            Stars[i].Active = true;
        }
    }

    public override void Refresh(IScrollItemData data)
    {
        var itemData = data as AvailableTechnologyItem;

        StarsGroup.Active = !itemData.isBuilding;
        // Info is offered only outside remove mode, for an item with a positive code that is not a
        // building.
        InfoButton.Active = !itemData.RemoveMode && itemData.code > 0 && !itemData.isBuilding;

        if(!itemData.isBuilding)
        {
            ResetStars(itemData);
        }

        if(itemData.isNew)
        {
            CounterGroup.Active = false;
            TextNew.Active = true;
        }
        else
        {
            CounterGroup.Active = true;
            TextNew.Active = false;
        }

        TextNew.Text = GlobalConstants.DialogStrings.NewUnit;
        // The count text and font are reset here because SetupRemoveParameters appends to the text
        // and may change the font.
        Counter.Text = itemData.Text;
        Counter.FontStyle = NormalCounterFontStyle;
        FormUtility.SetIcon(ref Icon, itemData.class_id, "PureGUI_Clipping", true);

        SetupRemoveParameters(itemData);
    }

    /// <summary>
    /// Expects Counter.Text to hold the plain count, as set by Refresh, since it appends the
    /// pending removal: 3 marked items add " (-3)" and switch to the remove font. The button shows
    /// only when items exist, remove mode is on and the config enables removal.
    /// </summary>
    public void SetupRemoveParameters(AvailableTechnologyItem item)
    {
        RemoveButton.Active = (item.ItemsCount > 0) && item.RemoveMode && ConfigConstants.remove_units_enable > 0;
        if(!item.RemoveMode)
        {
            return;
        }
        
        ControlRemoveButtonEnableValue(item);
        string removedValue = item.ItemsToRemoveCount > 0 ? string.Format(" (-{0})", PureGUI.PureTextHelper.ToDigitNumber(item.ItemsToRemoveCount)) : string.Empty;
        Counter.Text += removedValue;
        Counter.FontStyle = item.ItemsToRemoveCount > 0 ? RemoveModeCounterFontStyle : NormalCounterFontStyle;
    }

    /// <summary>
    /// The remove button is disabled and greyed once every item is marked: with ItemsCount 3 and 3
    /// to remove, 3 &lt; 3 is false.
    /// </summary>
    public void ControlRemoveButtonEnableValue(AvailableTechnologyItem item)
    {
        RemoveButton.Enabled = item.ItemsToRemoveCount < item.ItemsCount;
        RemoveButton.SetGrayscalesValueForStates(!RemoveButton.Enabled);
    }
}

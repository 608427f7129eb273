/*
 * Shows one entry of the base editor list: its level, object count, icon and a background for
 * normal or selected state. Icons are GameObjects pooled in EditObjectData.IconsPool, a shared
 * dictionary of queues keyed by icon path or class id. When an item's icon key changes, its old
 * icon is deactivated and queued back under the old key. A new icon is then dequeued, or created
 * through FormUtility.SetIcon if the queue is empty, and remembered. On every refresh the held
 * icon is laid out to match the IconSettings sprite and activated.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

[System.Serializable]
public class EditBaseItemWidget : PureScrollItem
{
    public PureFXFLabelWidget LevelText;
    public PureFXFLabelWidget CountText;
    public PureSprite         IconSettings;
    public PureWidget         NormalStateBack;
    public PureWidget         SelectedStateBack;

    /// <summary>
    /// The State setter turns on NormalStateBack for Normal and SelectedStateBack for Selected. Any
    /// other value hides both.
    /// </summary>
    [SerializeField]
    private EditWidgetState state;
    
    public EditWidgetState State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
            NormalStateBack.Active = (state == EditWidgetState.Normal);
            SelectedStateBack.Active = (state == EditWidgetState.Selected);
        }
    }

    /// <summary>
    /// These track the icon this item currently holds, so it can go back to the right queue when
    /// the key changes.
    /// </summary>
    private string     _lastIconKey;
    private GameObject _lastIcon;

    public override void Refresh(IScrollItemData data)
    {
        var objData = data as EditObjectData;
        LevelText.TextWithColor = string.Format(GlobalConstants.FormBaseEditorConstants.LevShot, objData.Level);
        // The level label is hidden for a level of 0 or below.
        LevelText.Active = objData.Level > 0;
        CountText.TextWithColor = string.Format(GlobalConstants.DialogStrings.XCountFormat, PureTextHelper.ToDigitNumber(objData.Objects.Count));
        SetupIcon(objData);
        State = objData.State;
    }

    private void SetupIcon(EditObjectData objData)
    {
        // IconPath is used when set; otherwise the class id as text is the key.
        var iconKey = string.IsNullOrEmpty(objData.IconPath) ? objData.ClassId.ToString() : objData.IconPath;

        // An unchanged key keeps the current icon without a round trip through the pool.
        if (!string.IsNullOrEmpty(iconKey) && iconKey != _lastIconKey)
        {
            ReturnToIconsPoolBeforeIconSet();
            var icon = ControlIconSetupByPool(objData, iconKey);
            RememberLastIconSet(iconKey, icon);
        }

        if (_lastIcon != null)
        {
            SetSettingsToIcon(_lastIcon, IconSettings);
            _lastIcon.SetActive(true);
        }
    }

    /// <summary>
    /// When no icon was obtained, both fields are cleared, so the next Refresh does not skip the
    /// lookup as unchanged.
    /// </summary>
    private void RememberLastIconSet(string iconKey, GameObject iconObj)
    {
        if (!string.IsNullOrEmpty(iconKey) && iconObj != null)
        {
            _lastIconKey = iconKey;
            _lastIcon    = iconObj;
        }
        else
        {
            _lastIconKey = null;
            _lastIcon    = null;
        }
    }

    private void ReturnToIconsPoolBeforeIconSet()
    {
        // An icon goes back to a queue only when its key already has one. GetIconFromPool creates
        // the queue the first time a key is requested.
        if (string.IsNullOrEmpty(_lastIconKey) || _lastIcon == null || !EditObjectData.IconsPool.ContainsKey(_lastIconKey))
        {
            return;
        }

        var disabledIcon = _lastIcon;
        disabledIcon.SetActive(false);
        var iconPool = EditObjectData.IconsPool[_lastIconKey];
        iconPool.Enqueue(disabledIcon);
    }

    private GameObject ControlIconSetupByPool(EditObjectData editItem, string iconKey)
    {
        var setIcon = GetIconFromPool(iconKey);
        // When the queue is empty, a fresh icon is created on the layer of IconSettings.
        var iconInst = setIcon == null ? FormUtility.SetIcon(iconKey, IconSettings.gameObject.layer) : setIcon;
        return iconInst;
    }

    /// <summary>
    /// Copies parent, position, size, depth and alignment from the settings sprite. Without a
    /// PureSprite component it returns false and leaves the icon unplaced.
    /// </summary>
    private bool SetSettingsToIcon(GameObject icon, PureSprite settings)
    {
        var sprite = icon.GetComponent<PureSprite>();

        if (sprite == null)
        {
            return false;
        }

        sprite.Transform.Parent = settings.Transform.Parent;
        sprite.Transform.X = settings.Transform.X;
        sprite.Transform.Y = settings.Transform.Y;
        sprite.Transform.Width = settings.Transform.Width;
        sprite.Transform.Height = settings.Transform.Height;
        sprite.Transform.Depth = settings.Transform.Depth;
        sprite.Transform.Align = settings.Transform.Align;
        sprite.Transform.ResizeContent = true;
        sprite.Transform.UpdateTransform();
        return true;
    }
    
    private GameObject GetIconFromPool(string iconKey)
    {
        // The first request for a key only registers an empty queue, so the caller creates the
        // icon.
        if (!EditObjectData.IconsPool.ContainsKey(iconKey))
        {
            EditObjectData.IconsPool.Add(iconKey, new Queue<GameObject>());
            return null;
        }

        return EditObjectData.IconsPool[iconKey].Count > 0 ? EditObjectData.IconsPool[iconKey].Dequeue() : null;
    }
}

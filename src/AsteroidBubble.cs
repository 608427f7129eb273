/*
 * Shows one of three info bubbles (player, resource or avatar) above an asteroid, filled from a
 * key/value dictionary. ApplyParams first hides every widget through Reset. GetBubbleType then
 * picks the bubble kind from which keys carry non-empty values, and assigning BubbleType switches
 * on the matching group. Each recognised key then enables and fills its own widget, whatever kind
 * was chosen, and unknown keys are ignored. The resource icon goes through the ResourceIconType
 * setter, which maps known resource types to the configured sprite ids, and selection highlighting
 * follows the current BubbleType.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class AsteroidBubble : MonoBehaviour {
    /// <summary>
    /// Bubble kinds; PlayerBubble is the default value of a fresh component until ApplyParams
    /// assigns one.
    /// </summary>
    public enum AsteroidBubbleType
    {
        PlayerBubble,
        ResourceBubble,
        AvatarBubble
    }

    private AsteroidBubbleType _bubbleType;
    /// <summary>
    /// Setting the kind always runs SwitchGroups, so exactly one of the three groups is active
    /// afterwards; it is assigned only from ApplyParams.
    /// </summary>
    public AsteroidBubbleType BubbleType {
        get { return _bubbleType; }
        private set 
        {
            _bubbleType = value;
            SwitchGroups(_bubbleType);
        }
    }

    /// <summary>
    /// Invoked by AvatarButtonClicked_PureMessage; it may stay null, and clicks then do nothing.
    /// </summary>
    public Callback AvatarButtonClicked;
    public PureWidget PlayerBubbleGroup;
    public PureWidget ResourceBubbleGroup;
    public PureWidget AvatarBubbleGroup;
    public PureSprite SelectionPlayerSprite;
    public PureSprite SelectionResourceSprite;
    public PureSprite SelectionAvatarSprite;

    public PureSprite ResourceSubIconSprite;
    public PureSprite ResourceSubIconBackSprite;
    public PureFXFLabelWidget ResourceIconSubText;
    public PureFXFLabelWidget ResourceIconExtraText;
    public PureSprite ResourceIconExtraTextBackSprite;
    /// <summary>
    /// Padding added to the measured extra-text width to size its back sprite; see the
    /// resource_icon.extra_text case.
    /// </summary>
    public float ResourceIconExtraTextBackSpritOverWidth;
    private ResourceType _resourceIconType;
    /// <summary>
    /// Assigning this runs SetupResourceIcon, and ApplyParams assigns it only when resource_icon
    /// parses as a ResourceType.
    /// </summary>
    public ResourceType ResourceIconType 
    { 
        get { return _resourceIconType; }
        private set 
        {
            _resourceIconType = value;
            SetupResourceIcon(_resourceIconType);
        }
    }
    public PureSprite ResourceSprite;
    public PureSprite ResourceBackSprite;

    public PureFXFLabelWidget AvatarIconNameText;
    public PureFXFLabelWidget AvatarIconHeaderText;
    public PureFXFLabelWidget AvatarIconMsgText;
    public PureFXFLabelWidget AvatarButtonText;

    public PureFXFLabelWidget PlayerNameText;
    public PureFXFLabelWidget PlayerLevelText;

    public PureFXFLabelWidget StatusText;

    /// <summary>
    /// Atlas sprite ids that SetupResourceIcon uses for uranium, minerals and gold ore; an empty id
    /// leaves the sprite unchanged.
    /// </summary>
    public string UraniumIconId;
    public string MineralsIconId;
    public string GoldOreIconId;

    private bool _selected;
    /// <summary>
    /// Turns on only the selection sprite that matches the current BubbleType. ApplyParams switches
    /// all selection sprites off through Reset but keeps the stored flag, so Selected must be set
    /// again after ApplyParams to show the highlight. Setting it before any ApplyParams uses the
    /// default PlayerBubble kind.
    /// </summary>
    public bool Selected 
    { 
        get { return _selected; }
        set 
        {
            _selected = value;
            SelectionPlayerSprite.Active = _selected && BubbleType == AsteroidBubbleType.PlayerBubble;
            SelectionResourceSprite.Active = _selected && BubbleType == AsteroidBubbleType.ResourceBubble;
            SelectionAvatarSprite.Active = _selected && BubbleType == AsteroidBubbleType.AvatarBubble;
        }
    }

    /// <summary>
    /// Chooses the kind by priority: any non-empty resource or status key makes a resource bubble,
    /// otherwise any avatar key makes an avatar bubble, otherwise a player key makes a player
    /// bubble. Missing keys default to an empty string, so a key with an empty value counts as
    /// absent. Example: data with player_name and status_text.text gives ResourceBubble. Returns
    /// null for null or empty data, or when no listed key has a value.
    /// </summary>
    private AsteroidBubbleType? GetBubbleType(Dictionary<string, object> data)
    {
        if (data == null || data.Count == 0)
        {
            return null;
        }

        AsteroidBubbleType? bubbleType = null;
        if(!string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.color", string.Empty).ToString()) ||
           !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.sub_icon", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.sub_text", string.Empty).ToString()) ||
           !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.extra_text", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "status_text.text", string.Empty).ToString()) ||
           !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "status_text.color", string.Empty).ToString()))
        {
            bubbleType = AsteroidBubbleType.ResourceBubble;
        }
        else if (!string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "avatar_icon.name", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "avatar_icon.color", string.Empty).ToString()) ||
                !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "avatar_icon.header_text", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "avatar_icon.msg_text", string.Empty).ToString()) ||
                !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "avatar_icon.btn_text", string.Empty).ToString()) )
        {
            bubbleType = AsteroidBubbleType.AvatarBubble;
        }
        else if (!string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "player_name", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "player_name.level", string.Empty).ToString()))
        {
            bubbleType = AsteroidBubbleType.PlayerBubble;
        }

        return bubbleType;
    }

    public void ApplyParams(Dictionary<string, object> data)
    {
        // Hides every widget first so nothing from a previous call stays visible, even when the
        // new data is empty or matches no kind.
        Reset();

        if (data == null || data.Count == 0)
        {
            return;
        }

        AsteroidBubbleType? bubbleType = GetBubbleType(data);

        if(!bubbleType.HasValue)
        {
            return;
        }

        // The property setter runs SwitchGroups to show the chosen group.
        BubbleType = bubbleType.Value;
        // Picks the resource back sprite from the whole dictionary before the loop, since it
        // depends on which rows will be filled.
        SetupResourceBubbleBack(data, bubbleType.Value);

        // The switch does not check the chosen kind, so a key belonging to another kind still
        // enables and fills its widget.
        foreach (KeyValuePair<string, object> kv in data)
        {
            switch (kv.Key)
            {
                case "resource_icon":
                    ResourceSprite.Active = true;
                    ResourceType resource;

                    // A value that parses as a ResourceType goes through the ResourceIconType
                    // setter and the configured sprite ids; any other value is used directly as an
                    // atlas sprite name.
                    if(EnumUtils.TryParse<ResourceType>(kv.Value.ToString(), out resource))
                    {
                        ResourceIconType = resource;
                    }
                    else
                    {
                        FormUtility.SetImageFromAtlas(ResourceSprite.NormalState.Sprite, kv.Value.ToString());
                    }
                    break;
                case "resource_icon.color":
                    Color resourceIconColor = Color.blue; //mock
                    SetupResourceIconColor(resourceIconColor);
                    break;
                case "resource_icon.sub_icon":
                    ResourceSubIconSprite.Active = true;
                    FormUtility.SetImageFromAtlas(ResourceSubIconSprite.NormalState.Sprite, kv.Value.ToString());
                    break;
                case "resource_icon.sub_text":
                    ResourceIconSubText.Active = true;
                    ResourceIconSubText.Text = kv.Value.ToString();
                    break;
                case "resource_icon.extra_text":
                    ResourceIconExtraText.Active = true;
                    ResourceIconExtraText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    ResourceIconExtraTextBackSprite.Active = true;
                    // The text is set first so GetTextWidth measures the new string; the back
                    // plate is the text width plus padding, e.g. 80 plus 20 gives 100, and
                    // UpdateTransform then applies it.
                    ResourceIconExtraTextBackSprite.Transform.Width = ResourceIconExtraText.GetTextWidth() + ResourceIconExtraTextBackSpritOverWidth;
                    ResourceIconExtraTextBackSprite.Transform.UpdateTransform();
                    break;
                case "avatar_icon.color":
                    Color avatarIconColor = Color.blue; //mock
                    SetupAvatarIconColor(avatarIconColor);
                    break;
                case "avatar_icon.name":
                    AvatarIconNameText.Active = true;
                    AvatarIconNameText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    break;
                case "avatar_icon.header_text":
                    AvatarIconHeaderText.Active = true;
                    AvatarIconHeaderText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    break;
                case "avatar_icon.msg_text":
                    AvatarIconMsgText.Active = true;
                    AvatarIconMsgText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    break;
                case "avatar_icon.btn_text":
                    AvatarButtonText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    break;
                case "status_text.text":
                    StatusText.Active = true;
                    StatusText.Text = L10N.GetLocalizedL10NInfo(kv.Value.ToString(), false);
                    break;
                case "status_text.color":
                    Color statusColor = Color.blue;//mock
                    SetupStatusTextColor(statusColor);
                    break;
                case "player_name":
                    PlayerNameText.Active = true;
                    // An empty value falls back to the current user name through GetUserName; this
                    // is possible when another key decided the kind.
                    PlayerNameText.Text = string.IsNullOrEmpty(kv.Value.ToString()) ? GetUserName() : kv.Value.ToString();
                    break;
                case "player_name.level":
                    PlayerLevelText.Active = true;
                    PlayerLevelText.Text = kv.Value.ToString();
                    break;
                default:
                    break;
            }
        }
    }

    private string GetUserName()
    {
        // Uses NoNameText when the user has no name.
        return string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName) ? GlobalConstants.GuiButtons.NoNameText : MonoSingleton<UserInfo>.get.userName;
    }

    /// <summary>
    /// Only for resource bubbles: shows the plain back sprite when there is neither a sub-icon nor
    /// a sub-text, and the sub-icon back otherwise, so exactly one of the two is on.
    /// </summary>
    private void SetupResourceBubbleBack(Dictionary<string, object> data, AsteroidBubbleType bubbleType)
    {
        if (bubbleType != AsteroidBubbleType.ResourceBubble)
        {
            return;
        }
        bool haveSubIconDealRow = !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.sub_icon", string.Empty).ToString()) || !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.sub_text", string.Empty).ToString());
        bool haveExtraRow = !string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(data, "resource_icon.extra_text", string.Empty).ToString());

        ResourceBackSprite.Active = !haveSubIconDealRow;
        ResourceSubIconBackSprite.Active = haveSubIconDealRow;
    }

    /// <summary>
    /// Deactivates groups, selection sprites and every optional widget; ApplyParams reactivates
    /// only those its keys name.
    /// </summary>
    private void Reset()
    {
        PlayerBubbleGroup.Active = false;
        ResourceBubbleGroup.Active = false;
        AvatarBubbleGroup.Active = false;
        SelectionPlayerSprite.Active = false;
        SelectionResourceSprite.Active = false;
        SelectionAvatarSprite.Active = false;

        ResourceSprite.Active = false;
        ResourceBackSprite.Active = false;
        ResourceSubIconSprite.Active = false;
        ResourceSubIconBackSprite.Active = false;
        ResourceIconSubText.Active = false;
        ResourceIconExtraText.Active = false;
        ResourceIconExtraTextBackSprite.Active = false;

        AvatarIconNameText.Active = false;
        AvatarIconHeaderText.Active = false;
        AvatarIconMsgText.Active = false;

        PlayerNameText.Active = false;
        PlayerLevelText.Active = false;
        //NOT RESTORE BUTTON TEXT. IT DID NOT TURN ON. SEE ApplyParams

        StatusText.Active = false;
    }

    private void SetupResourceIconColor(Color color)
    {

    }

    private void SetupAvatarIconColor(Color color)
    {

    }

    private void SetupStatusTextColor(Color color)
    {

    }

    /// <summary>
    /// Maps the three known resource types to their sprite ids; other types, or an empty configured
    /// id, leave the current sprite as it is.
    /// </summary>
    private void SetupResourceIcon(ResourceType resource)
    {
        string spriteId = string.Empty;

        switch (resource)
        {
            case ResourceType.uranium:
                spriteId = UraniumIconId;
                break;
            case ResourceType.minerals:
                spriteId = MineralsIconId;
                break;
            case ResourceType.gold_ore:
                spriteId = GoldOreIconId;
                break;
            default:
                break;
        }

        if (!string.IsNullOrEmpty(spriteId))
        {
            FormUtility.SetImageFromAtlas(ResourceSprite.NormalState.Sprite, spriteId);
        }
    }

    /// <summary>
    /// Clears all three groups before enabling one, so switching from another kind never leaves two
    /// groups on.
    /// </summary>
    private void SwitchGroups(AsteroidBubbleType type)
    {
        PlayerBubbleGroup.Active = false;
        ResourceBubbleGroup.Active = false;
        AvatarBubbleGroup.Active = false;

        switch (type)
        {
            case AsteroidBubbleType.PlayerBubble:
                PlayerBubbleGroup.Active = true;
                break;
            case AsteroidBubbleType.ResourceBubble:
                ResourceBubbleGroup.Active = true;
                break;
            case AsteroidBubbleType.AvatarBubble:
                AvatarBubbleGroup.Active = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Forwards to AvatarButtonClicked only when a handler is attached.
    /// </summary>
    private void AvatarButtonClicked_PureMessage(object sender)
    {
        if (AvatarButtonClicked != null)
        {
            AvatarButtonClicked();
        }
    }
}

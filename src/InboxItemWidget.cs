/*
 * Renders one inbox message as a scroll-list row. Refresh ignores non-message data, builds the
 * shared color-to-button-sprite table once, redoes the reflection layout pass when the message
 * type changes, then fills the button, title and message, and finally the picture. The layout pass
 * walks the public PureWidget fields: per-type TransformSettings override position and size, and
 * Invisibile hides a widget for listed types unless ManualActiveSet leaves its visibility to other
 * code. Pictures come from a resource URI, a pooled or downloaded URL, an atlas sprite, or, for
 * squad invites, the friend picture loader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PureGUI;



[Serializable]
[AddComponentMenu("PureGUI/Widgets/InboxItemWidget")]
public class InboxItemWidget : PureScrollItem
{
    /// <summary>
    /// Marker read by the reflection layout pass: a marked field still gets its per-type transform
    /// override but is left out of the automatic Active switching, because other code such as the
    /// Selected setter or SetupButton toggles it.
    /// </summary>
    public class ManualActiveSet : Attribute
    {
        public ManualActiveSet()
        {

        }
    }

    /// <summary>
    /// Lists message types for which the marked widget field is hidden; for every other type the
    /// layout pass activates it.
    /// </summary>
    public class Invisibile : Attribute
    {
        private List<SyncData.InboxMessage.Type> _typeFilter;

        public Invisibile(params SyncData.InboxMessage.Type[] invisible)
        {
            _typeFilter = new List<SyncData.InboxMessage.Type>();
            // Copies the params array, so an attribute given no types hides its widget for no type
            // at all.
            _typeFilter.AddRange(invisible);
        }

        public bool IsInvisible(SyncData.InboxMessage.Type member)
        {
            return _typeFilter.Contains(member);
        }
    }

    public class TransformChangable : Attribute
    {
        public TransformChangable()
        {

        }
    }

    public class FXFWidgetAlignment : Attribute
    {
        public FXFWidgetAlignment()
        {

        }
    }

    /// <summary>
    /// One override for one widget under one message type. The rect values go to its transform, and
    /// the two alignments apply only when the widget is exactly a PureFXFLabelWidget that has an
    /// FXF text object.
    /// </summary>
    [Serializable]
    public class TransformSettings
    {
        [SerializeField]
        public SyncData.InboxMessage.Type Type;
        [SerializeField]
        public float X;
        [SerializeField]
        public float Y;
        [SerializeField]
        public float Width;
        [SerializeField]
        public float Height;
        [SerializeField]
        public HORIZONTAL_ALIGMENT_ENUM FxfWidgetHorizontalAlignment;
        [SerializeField]
        public VERTICAL_ALIGMENT_ENUM FxfWidgetVerticalAlignment;
    }

    /// <summary>
    /// Binds one widget to its per-type overrides; lookups take the first entry whose Type matches,
    /// so a later duplicate of a type is ignored.
    /// </summary>
    [Serializable]
    public class TransformSettingsSetup
    {
        [SerializeField]
        public PureWidget Widget;
        [SerializeField]
        public List<TransformSettings> Settings = new List<TransformSettings>();
    }

    /// <summary>
    /// Serialized override table; a widget with no setup here, or with no entry for the current
    /// type, keeps its current transform.
    /// </summary>
    public List<TransformSettingsSetup> TransformChangableWidgetsSettingsList = new List<TransformSettingsSetup>();

    /// <summary>
    /// Prefix that marks image_id as a resource URI; it is stripped before the rest goes to the
    /// resource sprite, e.g. "r:icons/x" loads "icons/x".
    /// </summary>
    const string ResourceUriPref = "r:";

    private string _title = string.Empty;
    public string Title
    {
        get 
        { 
            return _title; 
        }
        // Setting the title also pushes it into the label, which the vertical alignment step
        // measures afterwards.
        private set 
        { 
            _title = value;
            TitleTextSprite.Text = _title;
        }
    }

    /// <summary>
    /// Message type the current layout was built for; Refresh compares it with each new message to
    /// decide whether to rerun the layout pass.
    /// </summary>
    public SyncData.InboxMessage.Type Type;

    public PureWidget BackgroundsGroup;
	[ManualActiveSet]
    public PureWidget SelectedBackground;
	[ManualActiveSet]
    public PureWidget UnselectedBackground;

    private bool _selected;
    public bool Selected
    {
        get
        {
            return _selected;
        }
        // Only the selected background is toggled here; ManualActiveSet keeps a layout rebuild
        // from overriding it.
        set
        {
            _selected = value;
            SelectedBackground.Active = value;
        }
    }


	/// <summary>
	/// Hidden for default messages and shown for every other type during the layout pass.
	/// </summary>
	[Invisibile(SyncData.InboxMessage.Type.DefaultMessage)]
    public PureWidget FriendsPhotoGroup;
    public PureSprite FriendsBorder;
    public exSprite FriendsPhoto;
    public exSprite DefaultFriendIcon;

	/// <summary>
	/// Hidden for squad invites, whose sender photo is shown through
	/// ControlInviteToSquadFriendsFhoto instead.
	/// </summary>
	[Invisibile(SyncData.InboxMessage.Type.InviteToSquadMessage)]
    public PureWidget ImageGroup;
    public PureSprite ImageBorder;
    public exSprite Image;
    public PureResourceSprite ImageFromResourcesSprite;

    public PureFXFLabelWidget TitleTextSprite;
    
    private string _message = string.Empty;
    public string Message
    {
        get
        {
            return _message;
        }
        private set
        {
            _message = value;
            MessageTextSprite.TextWithColor = _message;
        }
    }
    public PureFXFLabelWidget MessageTextSprite;

    /// <summary>
    /// Shown or hidden per message by SetupButton, so the layout pass leaves its Active flag alone.
    /// </summary>
    [ManualActiveSet]
    public PureWidget ButtonsGroup;
    [ManualActiveSet]
    public PureButton Button;
    public PureFXFLabelWidget ButtonText;
    public exSpriteFontStyle RedButtonFontStyle;
    public exSpriteFontStyle GreenButtonFontStyle;
    public exSpriteFontStyle BlueButtonFontStyle;
    public exSpriteFontStyle GrayButtonFontStyle;

    /// <summary>
    /// Shared by all rows and filled once. Each color maps to exactly two resolved sprites, with
    /// index 0 for the normal state and index 1 for the pressed state.
    /// </summary>
    private static Dictionary<ColorsValues, AtlasSpriteIndex[]> _buttonInAtlasColoredSpriteNames;
    /// <summary>
    /// False until the first layout pass, so the first message is laid out even when its type
    /// equals the serialized Type value.
    /// </summary>
    private bool _inited;
    /// <summary>
    /// Sender uid of the latest photo request; picture callbacks carrying any other uid are
    /// dropped.
    /// </summary>
    private string _friendPhotoUid;

    public override void Refresh(IScrollItemData data)
    {
        
        SyncData.InboxMessage msg = data as SyncData.InboxMessage;
        // Data that is not an inbox message is ignored, and the row keeps whatever it showed
        // before.
        if (msg == null)
        {
            return;
        }

        // Builds the shared button sprite table on first use; every later call returns at once,
        // whatever argument is passed.
        InitializeButtonColoredSprite(GlobalConstants.LeaveButtonInAtlasColoredSpriteNames);

        // Layout depends only on the message type, so a recycled row showing the same type skips
        // the reflection walk.
        if (!_inited || msg.type != Type)
        {
            Type = msg.type;
            ControlPureWidgetVisibilityAndPosition(Type);
            _inited = true;
        }

        SetupButton(msg);

        if (msg.empty_timer_strings)
        {
            MessageTextSprite.SetEmptyTimerStrings();
        }
        else
        {
            MessageTextSprite.SetupTimeStrings();
        }


        // An empty title gives an empty label. Without parameters the key is localized or used as
        // it is; with parameters the localized pattern is pluralized with them. The message text
        // follows the same rule.
        Title = string.IsNullOrEmpty(msg.title)
            ? string.Empty
            : msg.title_params == null || msg.title_params.Length == 0
                ? L10N.GetLocalizedOrInputValue(msg.title)
                : L10N.GetPluralized(L10N.GetLocalizedOrInputValue(msg.title), msg.title_params);
        Message = string.IsNullOrEmpty(msg.text)
            ? string.Empty
            : msg.text_params == null || msg.text_params.Length == 0
                ? L10N.GetLocalizedOrInputValue(msg.text)
                : L10N.GetPluralized(L10N.GetLocalizedOrInputValue(msg.text), msg.text_params);

        // Must come after the Title and Message setters, because it measures the label text those
        // setters have just put in place.
        AlignTitleAndMessageByVerticalCenter();
        
        // A squad invite without a sender uid falls through to the ordinary image path.
        if (msg.type == SyncData.InboxMessage.Type.InviteToSquadMessage && msg.sender_uid != null)
        {
            ControlInviteToSquadFriendsFhoto(msg);
        }
        else
        {
            SetupImage(msg);
        }
    }

    
    /// <summary>
    /// Shows the default icon until the picture arrives. The row's current sender uid drops a late
    /// callback for another sender, leaving the row's own picture or default icon.
    /// </summary>
    private void ControlInviteToSquadFriendsFhoto(SyncData.InboxMessage msg)
    {
        // The default icon shows first, so no previous sender's photo is visible while the request
        // is pending.
        DefaultFriendIcon.gameObject.SetActive(true);
        FriendsPhoto.gameObject.SetActive(false);

        // Stored before the request is issued, so a callback that fires during UpdateFriendPic
        // still matches.
        _friendPhotoUid = msg.sender_uid;
        MonoSingleton<SocialAPI_FriendPictureLoader>.instance.UpdateFriendPic(
            msg.sender_uid,
            (int)FriendsPhoto.Size.x,
            (int)FriendsPhoto.Size.y,
            (Texture2D res, string friendUid) =>
            {
                if (friendUid != _friendPhotoUid)
                {
                    return;
                }
                SetupFriendPhoto(res);
            });
    }

    /// <summary>
    /// Stacks the title above the message with a 10-unit gap and centers the pair around Y zero.
    /// With title height 20 and message height 40, the texts height is 20+40+10 = 70, the title Y
    /// is -35+10 = -25 and the message Y is -25+10+10+20 = 15. The title then spans -35..-15 and
    /// the message -5..35. The term H/2 - (H - messageHeight)/2 reduces to messageHeight/2 for any
    /// transform height H. When either text is empty or inactive, the other sits at Y zero.
    /// </summary>
    private void AlignTitleAndMessageByVerticalCenter()
    {
        FXF_Text titleText = TitleTextSprite.GetFXFText();
        FXF_Text messageText = MessageTextSprite.GetFXFText();

        // Without both text objects nothing can be measured, so both positions stay as they were.
        if (titleText == null || messageText == null)
        {
            return;
        }

        float titleHeight = titleText.GetTextDimension(false).y;
        float messageHeight = messageText.GetTextDimension(false).y;

        float placeHoldersHeight =
            (string.IsNullOrEmpty(TitleTextSprite.Text) || !TitleTextSprite.Active ? 0 : titleHeight) +
            (string.IsNullOrEmpty(MessageTextSprite.Text) || !MessageTextSprite.Active ? 0 : messageHeight);

        // The gap is added only when something is visible; with both texts hidden the height stays
        // 0.
        float textsHeight = placeHoldersHeight == 0 ? 0 : placeHoldersHeight + (10f);

        TitleTextSprite.Transform.Y =
            string.IsNullOrEmpty(MessageTextSprite.Text) || !MessageTextSprite.Active 
                ? 0 
                : -(textsHeight/2f) + titleHeight/2f; 
        // Reads the title's freshly assigned Y, so the title has to be placed first.
        MessageTextSprite.Transform.Y =
            string.IsNullOrEmpty(TitleTextSprite.Text) || !TitleTextSprite.Active 
                ? 0 
                : TitleTextSprite.Transform.Y + titleHeight / 2f + (10f) + MessageTextSprite.Transform.Height/2f - (MessageTextSprite.Transform.Height - messageHeight)/2f;

        TitleTextSprite.Transform.UpdateTransform();
        MessageTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// Picks one of three sources from the form of image_id. A resource prefix anywhere in the
    /// string wins; otherwise an http or https URL is downloaded; anything else is looked up as an
    /// atlas sprite name.
    /// </summary>
    private void SetupImage(SyncData.InboxMessage msg)
    {
        if (string.IsNullOrEmpty(msg.image_id))
        {
            return;
        }
        // switch off all images
        Image.gameObject.SetActive(false);
        ImageFromResourcesSprite.Active = false;

        bool isHttp = msg.image_id.IndexOf("http://") != -1 || msg.image_id.IndexOf("https://") != -1;
        bool isResources = msg.image_id.IndexOf(ResourceUriPref) != -1;

        // turn on active exSprite for url, atlas
        if (isResources)
        {
            ImageFromResourcesSprite.Active = true;
            ImageFromResourcesSprite.ResourceUri = msg.image_id.Remove(0, ResourceUriPref.Length);
            ImageFromResourcesSprite.ReloadTexture();
        }
        else
        {
            Image.gameObject.SetActive(true);
            if (isHttp)
            {
                Image.gameObject.SetActive(true);
                DownloadImage(msg.image_id, Image);
            }
            else
            {
                exAtlas atlas;
                int spriteIndex;
                if (MonoSingleton<App>.instance.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(msg.image_id, out atlas, out spriteIndex))
                {
                    Image.SetSprite(atlas, spriteIndex, false);
                }
            }
        }
    }

    /// <summary>
    /// Applies a texture from the download pool at once when it is already cached. Otherwise it
    /// requests the texture at the sprite's current size and applies the result only if the
    /// callback's URL equals the one requested.
    /// </summary>
    private static void DownloadImage(string imageUrl, exSprite target)
    {
        if (string.IsNullOrEmpty(imageUrl))
        {
            return;
        }

        var maybeAvatar = MonoSingleton<TextureDownloadManager>.instance.GetFromPool(imageUrl);

        if (maybeAvatar != null)
        {
            SetTextureAndCommit(target, maybeAvatar);
            return;
        }

        string url = imageUrl;
        MonoSingleton<TextureDownloadManager>.instance.Load(
            url,
            (int)target.Size.x,
            (int)target.Size.y,
            true,
            (Texture2D texture, string tUrl) =>
            {
                if (url == tUrl)
                {
                    SetTextureAndCommit(target, texture);
                }
            });
    }

    /// <summary>
    /// Shared by the pool, download and friend-photo paths, so each one sets and commits the
    /// texture the same way.
    /// </summary>
    private static void SetTextureAndCommit(exSprite target, Texture2D text)
    {
        target.SetTexture(text);
        target.Commit();
    }

    /// <summary>
    /// A null picture keeps the default icon visible and the photo hidden; a real picture swaps
    /// them and applies the texture.
    /// </summary>
    private void SetupFriendPhoto(Texture2D photo)
    {
        DefaultFriendIcon.gameObject.SetActive(photo == null);
        FriendsPhoto.gameObject.SetActive(photo != null);
        
        if (photo == null)
        {
            return;
        }
        SetTextureAndCommit(FriendsPhoto, photo);
    }

    /// <summary>
    /// Resolved location of one button sprite: its atlas and its index inside that atlas.
    /// </summary>
    public class AtlasSpriteIndex
    {
        public exAtlas Atlas;
        public int SpriteIndex;
    }

    /// <summary>
    /// Resolves each color's sprite names through the app's atlas list and skips names that are not
    /// found. A color is kept only when exactly two names resolved, e.g. names [normal, missing]
    /// yield one entry, so that color is left out and SetupButton later changes no sprites for it.
    /// </summary>
    private static void InitializeButtonColoredSprite(Dictionary<ColorsValues, string[]> spriteNamesByColors)
    {
        if(_buttonInAtlasColoredSpriteNames != null)
        {
            return;
        }

        _buttonInAtlasColoredSpriteNames = new Dictionary<ColorsValues, AtlasSpriteIndex[]>();

        foreach(var pair in spriteNamesByColors)
        {
            var spritesList = new List<AtlasSpriteIndex>();
            for(int i = 0; i < pair.Value.Length; ++i)
            {
                var spriteName = pair.Value[i];

                exAtlas atlas;
                int spriteIndex;
                if (!MonoSingleton<App>.instance.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(spriteName, out atlas, out spriteIndex))
                {
                    continue;
                }

                var index = new AtlasSpriteIndex
                {
                    Atlas = atlas,
                    SpriteIndex = spriteIndex
                };

                spritesList.Add(index);
            }

            if (spritesList.Count != 2)
            {
                continue;
            }

            _buttonInAtlasColoredSpriteNames.Add(pair.Key, spritesList.ToArray());
        }
    }

    /// <summary>
    /// Hides the button group first, so a row whose message has no button shows none. When the
    /// button is shown, its text is localized; the sprites and font style change only if the color
    /// is in the shared table.
    /// </summary>
    private void SetupButton(SyncData.InboxMessage msg)
    {
        ButtonsGroup.Active = false;
        if (!msg.show_button)
        {
            return;
        }

        ButtonsGroup.Active = true;

        ButtonText.Text = L10N.GetLocalizedOrInputValue(msg.button_text);

        if(!_buttonInAtlasColoredSpriteNames.ContainsKey(msg.button_color))
        {
            return;
        }

        var pairedSpriteNamesIndex = _buttonInAtlasColoredSpriteNames[msg.button_color];
        if (pairedSpriteNamesIndex.Length != 2)
        {
            return;
        }

        var normalStateSpriteIndex = pairedSpriteNamesIndex[0];
        var pressedStateSpriteIndex = pairedSpriteNamesIndex[1];

        // Index 0 goes to the normal state and index 1 to the pressed (active) state, in the order
        // of each color's two names.
        Button.NormalState.gameObject.GetComponent<exSprite>()
            .SetSprite(normalStateSpriteIndex.Atlas, normalStateSpriteIndex.SpriteIndex, false);
        Button.ActiveState.gameObject.GetComponent<exSprite>()
            .SetSprite(pressedStateSpriteIndex.Atlas, pressedStateSpriteIndex.SpriteIndex, false);


        switch (msg.button_color)
        {
            case ColorsValues.Red:
                ButtonText.FontStyle = RedButtonFontStyle;
                break;
            case ColorsValues.Green:
                ButtonText.FontStyle = GreenButtonFontStyle;
                break;
            case ColorsValues.Blue:
                ButtonText.FontStyle = BlueButtonFontStyle;
                break;
            case ColorsValues.Gray:
                ButtonText.FontStyle = GrayButtonFontStyle;
                break;
            // Colors other than the four named ones get the green text style.
            default:
                ButtonText.FontStyle = GreenButtonFontStyle;
                break;
        }
    }



    /// <summary>
    /// Walks every public field of this class by reflection and acts only on those holding a
    /// PureWidget. Each widget first gets its per-type transform override. Then, unless it is
    /// marked ManualActiveSet, its Active flag is set from its Invisibile attribute and its
    /// transform is updated. The row's own transform is updated last.
    /// </summary>
    public void ControlPureWidgetVisibilityAndPosition(SyncData.InboxMessage.Type widgetType)
    {
        foreach (FieldInfo field in typeof(InboxItemWidget).GetFields())
        {
            Invisibile[] attributes = field.GetCustomAttributes(typeof(Invisibile), false) as Invisibile[];
            ManualActiveSet[] manualsAttributes = field.GetCustomAttributes(typeof(ManualActiveSet), false) as ManualActiveSet[];
            
            PureWidget pw = field.GetValue(this) as PureWidget;
            if (pw == null)
            {
                continue;
            }
            
            // Runs before the ManualActiveSet skip, so manually toggled widgets still get their
            // per-type position.
            ControlTransformChangableWidgets(pw, widgetType);
            
            if (manualsAttributes != null && manualsAttributes.Length > 0)
            {
                continue;
            }

            ControlWidgetVisibilityByAttributes(pw, attributes, widgetType);

            pw.Transform.UpdateTransform();
        }

        Transform.UpdateTransform();
    }

    /// <summary>
    /// A widget with no Invisibile attribute is activated; otherwise it is hidden as soon as one
    /// attribute lists the type.
    /// </summary>
    private void ControlWidgetVisibilityByAttributes(PureWidget pw, Invisibile[] attributes, SyncData.InboxMessage.Type widgetType)
    {
        if (attributes == null || attributes.Length == 0)
        {
            pw.Active = true;
            return;
        }

        foreach (Invisibile attr in attributes)
        {
            pw.Active = !attr.IsInvisible(widgetType);

            if (!pw.Active)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Finds the setup whose Widget is this exact instance, then the first setting for the type;
    /// when either is missing, the widget is left unchanged.
    /// </summary>
    private void ControlTransformChangableWidgets(PureWidget pw, SyncData.InboxMessage.Type widgetType)
    {
        TransformSettingsSetup matchingWidgetSetup = TransformChangableWidgetsSettingsList.Find(el => el.Widget == pw);

        if (matchingWidgetSetup == null )
        {
            return;
        }

        TransformSettings TypeMatchingTransformSetings = null;

        TypeMatchingTransformSetings = matchingWidgetSetup.Settings.Find(el => el.Type == widgetType);
        
        if (TypeMatchingTransformSetings == null)
        {
            return;
        }
        
        // Exact type check: only a plain PureFXFLabelWidget, not a subclass, gets the text
        // alignments.
        if (pw.GetType() == typeof(PureFXFLabelWidget))
        {
            FXF_Text widgetText = (pw as PureFXFLabelWidget).GetFXFText();
            
            // Without an FXF text object only the rect is applied.
            if (widgetText == null)
            {
                SetupWidgetTransformSettings(pw, TypeMatchingTransformSetings);
                pw.Transform.UpdateTransform();
                return;
            }

            SetupWidgetTransformSettings(pw, TypeMatchingTransformSetings);

            widgetText.VerticalAligment = TypeMatchingTransformSetings.FxfWidgetVerticalAlignment;
            widgetText.HorizontalAligment = TypeMatchingTransformSetings.FxfWidgetHorizontalAlignment;
        }
        else
        {
            SetupWidgetTransformSettings(pw, TypeMatchingTransformSetings);
        }
        pw.Transform.UpdateTransform();
    }

    /// <summary>
    /// Copies the override rect onto the transform; callers run UpdateTransform afterwards.
    /// </summary>
    private void SetupWidgetTransformSettings(PureWidget pw, TransformSettings settings)
    {
        pw.Transform.X = settings.X;
        pw.Transform.Width = settings.Width;

        pw.Transform.Y = settings.Y;
        pw.Transform.Height = settings.Height;
    }

}

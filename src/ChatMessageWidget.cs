/*
 * Acts as one scroll-list item for a chat entry and switches its visible groups by message mode:
 * plain, global, yes/no, donate, share-replay or room message. Refresh sets MessageMode from the
 * data, which shows the matching groups through SetupContent, and then calls a per-mode fill
 * method that sets sender, time and message text. Assigning Message or DonateMessageThankYou
 * re-measures every label in TextWidgetsCanChangeHeight and sets Height from the mode's minimum
 * plus those text heights. Height drives both TopWidget and Background, and the Background's
 * ChatHeightControllableWidget reports the change. OnEnable must have built the star list before a
 * share-replay message is filled.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ChatMessageWidget : PureGUI.PureScrollItem
{
    public PureGUI.PureFXFLabelWidget SquadSprite;
    public PureGUI.PureWidget PlayerInfoGroup;

    public PureGUI.PureButton DonateBtn;
    public PureGUI.PureButton MenuBtn;
    
    public BadgeWidget Badge;
    public BadgeWidget ReplayBadgePlayer1;
    public BadgeWidget ReplayBadgePlayer2;
    public PureGUI.PureButton ReplayButton;
    public PureGUI.PureFXFLabelWidget ReplayButtonText;
    public PureGUI.PureFXFLabelWidget ReplayPlayer1Name;
    public PureGUI.PureFXFLabelWidget ReplayPlayer2Name;
    public PureGUI.PureWidget ShareReplayDamageGroup;
    public SmoothTextCounter ShareReplayDamageCounter;
    
    public PureGUI.PureWidget Star1;
    public PureGUI.PureWidget Star2;
    public PureGUI.PureWidget Star3;
    public PureGUI.PureWidget Star4;
    public PureGUI.PureWidget Star5;
    private List<PureGUI.PureWidget> _starsList;

    public PureGUI.PureFXFLabelWidget PlayerLevelTextSprite;
    public PureGUI.PureFXFLabelWidget PlayerNameTextSprite;
    public PureGUI.PureFXFLabelWidget PlayerRoleTextSprite;
    public ChatWidgetOffsetManager MessageOffsetManager;

    public PureGUI.PureWidget TopWidget;
    public PureGUI.PureWidget Background;
    public PureGUI.PureWidget YesNoButtonsGroup;
    public PureGUI.PureWidget ServerMessageGroup;
    public PureGUI.PureWidget SliderGroup;
    public PureGUI.PureWidget ShareReplayGroup;
    public PureGUI.PureWidget TimeTextGroup;
    

    public PureGUI.PureFXFLabelWidget TimeTextSprite;
    public PureGUI.PureFXFLabelWidget DonateProgressTextSprite;
    public PureGUI.PureSprite ScaleSprite;
    public PureGUI.PureFXFLabelWidget YesButtonTextSprite;
    public PureGUI.PureFXFLabelWidget NoButtonTextSprite;
    public PureGUI.PureFXFLabelWidget DonateButtonTextSprite;
    public PureGUI.PureFXFLabelWidget DonateMessageThankYouLbl;

    public PureGUI.PureFXFLabelWidget MessageLbl;

    public exSpriteFontStyle CommanderRoleFontStyle;
    public exSpriteFontStyle SergeantRoleFontStyle;
    public PureGUI.PureFXFLabelWidget[] TextWidgetsCanChangeHeight;

    private bool m_childGroupInit = false;

	/// <summary>
	/// Message and GlobalChatMessage share the message-mode minimum, and any mode outside the
	/// switch falls back to it as well.
	/// </summary>
	public float MinWidgetHeight
	{
		get
		{
			switch (MessageMode)
			{	
				case ChatMessageMode.Message:
                    return MinWidgetHeightMessageMode;
                case ChatMessageMode.GlobalChatMessage:
                    return MinWidgetHeightMessageMode;
				case ChatMessageMode.YesNoMessage:
					return MinWidgetHeightYesNoMessage;
				case ChatMessageMode.DonateMessage:
					return MinWidgetHeightDonateMessage;
                case ChatMessageMode.MessageToRoom:
                    return MinWidgetHeightMessageToRoom;
                case ChatMessageMode.ShareReplayMessage:
                    return MinWidgetHeightShareReplay;
			}
	
			return MinWidgetHeightMessageMode;
		}
	}
    public float MinWidgetHeightMessageMode;
    public float MinWidgetHeightYesNoMessage;
    public float MinWidgetHeightDonateMessage;
    public float MinWidgetHeightMessageToRoom;
    public float MinWidgetHeightShareReplay;
    public int MessageToRoomTypeMessageGroupUppOffset;
    public int MessageGroupUppOffset;
    public int MessageGroupShareReplayOffset;
    public float NoSquadPlayerNameAlignment = 110f;
    public float InSquadPlayerNameAlignment = 150f;

    public float SenderWithRoleNameY;
    public float SenderWithoutRoleNameY;

    public float HeightOffset;


	private ChatMessageMode _messageMode;
	public ChatMessageMode MessageMode
	{
		get
		{
			return _messageMode;
		}
		set
		{			
			// SetupContent runs before the field is updated, so comparing with the old mode means
			// content is cleared only when the mode really changes.
			SetupContent(value, _messageMode != value);
			_messageMode = value;
		}
	}

	public SyncData.ChatMessage ChatMessage;

	private string _message = string .Empty;
	public string Message
	{
		get { return _message; }
		set
		{
			_message = value;

            SetMessageAndControlWidgetHeight(_message, MessageLbl);
		}
	}

    private string _donateMessageThankYou = string.Empty;
    public string DonateMessageThankYou
    {
        get { return _donateMessageThankYou; }
        set
        {
            _donateMessageThankYou = value;

            SetMessageAndControlWidgetHeight(_donateMessageThankYou, DonateMessageThankYouLbl);
        }
    }
	
	/// <summary>
	/// Reads the Background height, but the setter also sets TopWidget to that value plus
	/// HeightOffset. The setter is private, so only the measuring code changes the height.
	/// </summary>
	public float Height
	{
		get
		{
			return Background.Transform.Height;
		}
		
		private set
		{
			TopWidget.Transform.Height = value + HeightOffset;
            Background.gameObject.GetComponent<ChatHeightControllableWidget>().SetHeight(value);
		}
	}

    protected override void OnEnable()
    {
        base.OnEnable();

        // Localize game text
        YesButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.ChatYesButtonText;
        NoButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.ChatNoButtonText;
        DonateButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.ChatDonateButtonText;

        // The list is built once, in the order Star1 to Star5, and later enables reuse it.
        if (_starsList == null || _starsList.Count == 0)
        {
            _starsList = new List<PureGUI.PureWidget>(){ Star1, Star2, Star3, Star4, Star5};
        }
    }

	public void Clear() // intended, will be called few times when item gets recreated
	{
		if (MessageLbl == null) return;

		var text = MessageLbl.GetFXFText();
		if (text == null) return;

		text.Text = string.Empty;
		
		MessageLbl.Transform.UpdateTransform();

		// Returns early, leaving Height unchanged, if the label or its FXF text is missing.
		Height = MinWidgetHeight;
	}

    /// <summary>
    /// Skips all work when the label already shows the text, unless ignoreTextEquals forces a new
    /// measurement. The new height is the mode minimum plus the text heights, so with a minimum of
    /// 80 and labels 30 and 20 high, Height becomes 130.
    /// </summary>
    public void SetMessageAndControlWidgetHeight(string text, PureGUI.PureFXFLabelWidget target, bool ignoreTextEquals = false)
    {
        var textLabel = target;
        if (textLabel == null) return;
		if (textLabel.Text == text && !ignoreTextEquals) return;
		
		textLabel.TextWithColor = text;

		// need update to not take old height into account
		textLabel.Transform.UpdateTransform();

		var height = MinWidgetHeight;
        height = CalculateHeightWithAdditionsOfTextSpritesTextHeights(height);

		if (height < MinWidgetHeight)
		{
		    Height = MinWidgetHeight;
		    return;
		}
		else if (Height != height)
		{
			Height = height;
		}

		TopWidget.Transform.UpdateTransform();
    }

    private float CalculateHeightWithAdditionsOfTextSpritesTextHeights(float height)
    {
        // Every listed widget has its transform height reset to 0, including ones skipped below.
        // Only active widgets with non-empty text and an FXF text add their measured text height.
        for (int i = 0; i < TextWidgetsCanChangeHeight.Length; i++)
        {
            var widget = TextWidgetsCanChangeHeight[i];
            widget.Transform.Height = 0;
            if (string.IsNullOrEmpty(widget.Text)) continue;
            if (!widget.Active) continue;

            var text = widget.GetFXFText();
            if (text == null) continue;

            height += text.GetTextDimension().y;
        }

        return height;
    }

    /// <summary>
    /// Every group is hidden and the top offset reset first, so only the current mode's groups
    /// remain visible after a mode change.
    /// </summary>
    public void SetupContent(ChatMessageMode mode, bool clearContent = false)
    {
        PlayerInfoGroup.Active = false;
        ServerMessageGroup.Active = false;
        YesNoButtonsGroup.Active = false;
        SliderGroup.Active = false;
        MenuBtn.Active = false;
        ShareReplayGroup.Active = false;
        DonateMessageThankYouLbl.Active = false;
        MessageOffsetManager.TopOffset = MessageGroupUppOffset;

		switch (mode)
		{	
            case ChatMessageMode.MessageToRoom:
                ServerMessageGroup.Active = true;
                MessageOffsetManager.TopOffset = MessageToRoomTypeMessageGroupUppOffset;
                break;
            case ChatMessageMode.Message:
                PlayerInfoGroup.Active = true;
                break;
            case ChatMessageMode.GlobalChatMessage:
                PlayerInfoGroup.Active = true;
                MenuBtn.Active = true;
                break;
            case ChatMessageMode.YesNoMessage:
                PlayerInfoGroup.Active = true;
                YesNoButtonsGroup.Active = true;
                break;
            case ChatMessageMode.ShareReplayMessage:
                PlayerInfoGroup.Active = true;
                ShareReplayGroup.Active = true;
                break;
            case ChatMessageMode.DonateMessage:
                PlayerInfoGroup.Active = true;
                SliderGroup.Active = true;
                DonateMessageThankYouLbl.Active = true;
                break;
            default:
                    PlayerInfoGroup.Active = true;
                break;
		}

        // intended, must not be cleared because of important for widget work methods in refresh: SetupContent, Clear
        if (clearContent)
        {
            Clear();
        }

        TopWidget.Transform.UpdateTransform();
	}

	public override void Refresh(PureGUI.IScrollItemData data)
	{
        // The offset helpers must be set up before any mode switch toggles the groups.
        InitOffsetManagers();

		var message = data as SyncData.ChatMessage;

		// Data that is not a chat message switches the item to plain message mode and fills no
		// text.
		if (message == null)
        {
            MessageMode = ChatMessageMode.Message;
            return;
        }
		
		MessageMode = message.type;

        switch (MessageMode)
        {
            case ChatMessageMode.Message: RefreshMessage_Message(message); break;
            case ChatMessageMode.YesNoMessage: RefreshMessage_YesNoMessage(message); break;
            case ChatMessageMode.DonateMessage: RefreshMessage_DonateMessage(message); break;
            case ChatMessageMode.ShareReplayMessage: RefreshMessage_ShareReplayMessage(message); break;
            case ChatMessageMode.GlobalChatMessage: RefreshMessage_GlobalChatMessage(message); break;
			case ChatMessageMode.MessageToRoom: RefreshMessage_MessageToRoom(message); break;
            default: RefreshMessage_Message(message); break;
        }
	}

    private void InitOffsetManagers()
    {
        // The flag limits the helper setup to the first Refresh of this item.
        if (!m_childGroupInit)
        {
            m_childGroupInit = true;
            ChatWidgetOffsetManager.InitDataHelper(PlayerInfoGroup);
            ChatWidgetOffsetManager.InitDataHelper(ServerMessageGroup);
            ChatWidgetOffsetManager.InitDataHelper(YesNoButtonsGroup);
            ChatWidgetOffsetManager.InitDataHelper(SliderGroup);
            ChatWidgetOffsetManager.InitDataHelper(MenuBtn);
            ChatWidgetOffsetManager.InitDataHelper(ShareReplayGroup);
            ChatWidgetOffsetManager.InitDataHelper(DonateMessageThankYouLbl);
            ChatWidgetOffsetManager.InitDataHelper(MessageOffsetManager);
            ChatWidgetOffsetManager.InitDataHelper(TimeTextGroup);
        }
    }

    private void RefreshMessage_Message(SyncData.ChatMessage message)
    {
        // Each fill method checks the mode, so it only writes into the groups that SetupContent
        // showed for that mode.
        if (MessageMode != ChatMessageMode.Message) return;
        ControlSenderLevelAndName(message);
		ControlSenderSquadRole(message);
        ControlMessageTime(message);

        Message = message.message;
    }

	private void RefreshMessage_MessageToRoom(SyncData.ChatMessage message)
	{
        if(MessageMode != ChatMessageMode.MessageToRoom) return;
        // When our squad's basic info is known, the squad name and badge are shown; otherwise the
        // sender name is shown and the badge is hidden.
        SquadSprite.TextWithColor = ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null ? ClassSingleton<LibModel>.instance.OurSquadBasicInfo.name : message.sender_name;

        Badge.Active = ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null;
        if (ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null)
        {
            Badge.InitWithBadge(ClassSingleton<LibModel>.instance.OurSquadBasicInfo.badge);
            Badge.SetScale(ConfigConstants.badge_scroll_scale);
        }

        ControlMessageTime(message);

		Message = message.GetLocalizedMessage();
	}

    private void RefreshMessage_GlobalChatMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.GlobalChatMessage) return;
        ControlSenderLevelAndName(message);
        ControlSenderSquadName(message);
        ControlMessageTime(message);
        Message = message.message;

        // The menu button appears only on messages from other users, judged by comparing
        // sender_uid with this user's identifier.
        MenuBtn.Active = message.sender_uid != MonoSingleton<UserInfo>.instance.uniqueIdentifier;
	}

    private void RefreshMessage_YesNoMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.YesNoMessage) return;
        ControlSenderLevelAndName(message);
        ControlSenderSquadRole(message);
        ControlMessageTime(message);

        Message = message.message;

    }

    private void RefreshMessage_ShareReplayMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.ShareReplayMessage) return;
        ControlSenderSquadRole(message);
        ControlSenderLevelAndName(message);
        FillShareReplayModeWidgetWithData(message);
        ControlMessageTime(message);

        string wonDescriptionText = message.is_attack ? GlobalConstants.ShareStrings.ReplayAttackAgainst : GlobalConstants.ShareStrings.ReplayDefenceAgainst;
        // A negative trophy count uses the loss format and any other count uses the win format,
        // and the count is passed unchanged in both cases.
        string trophiesWonString = message.trophy_count < 0 ? string.Format(GlobalConstants.FormSquadControlConstants.ShareReplayFameCounterLossFormat, message.trophy_count)
														   : string.Format(GlobalConstants.FormSquadControlConstants.ShareReplayFameCounterWinFormat, message.trophy_count);

		Message = string.Format("{0} {1}", wonDescriptionText, trophiesWonString);
    }

    private void RefreshMessage_DonateMessage(SyncData.ChatMessage message)
    {
        if (MessageMode != ChatMessageMode.DonateMessage) return;
        ControlSenderLevelAndName(message);
        ControlSenderSquadRole(message);
        SetProgressAndDonateButtonVisibility(message);
        ControlMessageTime(message);

        ControlThankYouWithExperienceMessage(message);
        Message = message.message;
    }

    private void ControlSenderLevelAndName(SyncData.ChatMessage message)
    {
        PlayerNameTextSprite.Text = message.sender_name;
        PlayerLevelTextSprite.Text = message.sender_level.ToString();
    }

    private void ControlSenderSquadRole(SyncData.ChatMessage message)
    {
		var role = (SquadMemberRole) message.sender_squad_role;
		PlayerRoleTextSprite.Text = L10N.GetLocalizedEnumTypeValueSquadMemberRole(role);

		ControlPlayerRoleStyleParameters(role);
    }

    private void ControlMessageTime(SyncData.ChatMessage message)
    {
        // The age is server time minus the message timestamp. When the formatter returns empty
        // text, the label shows the just-now string instead of an age.
        var secondsAgo = FormUtility.FormatSecondsTwoMaxNoZeros(MonoSingleton<SyncQueue>.instance.serverTimeSec - message.timestamp, false,false);
        if (string.IsNullOrEmpty(secondsAgo))
        {
            TimeTextSprite.Text = GlobalConstants.FormSquadControlConstants.JustNow;
        }
        else
        {
            TimeTextSprite.Text = string.Format("{0} " + GlobalConstants.FormUtilityConstants.ago, secondsAgo);
        }
    }

    private void ControlMessageToRoomMessageModeBadgeAndMessage(SyncData.ChatMessage message)
    {
        SquadSprite.TextWithColor = ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null ? ClassSingleton<LibModel>.instance.OurSquadBasicInfo.name : message.sender_name;

        Badge.Active = ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null;
        if (ClassSingleton<LibModel>.instance.OurSquadBasicInfo != null)
        {
            Badge.InitWithBadge(ClassSingleton<LibModel>.instance.OurSquadBasicInfo.badge);
            Badge.SetScale(ConfigConstants.badge_scroll_scale);
        }
    }

    private void FillShareReplayModeWidgetWithData(SyncData.ChatMessage message)
    {
        ChatMessage = message;
        // Player 1's name always sits at the no-squad position. Player 2's name moves to the squad
        // position only when an attacker squad badge is shown beside it.
        ReplayPlayer1Name.Transform.X = NoSquadPlayerNameAlignment;

        if (message.attacker_squad_badge == null)
        {
            ReplayBadgePlayer2.Active = false;
            ReplayPlayer2Name.Transform.X = NoSquadPlayerNameAlignment;
        }
        else
        {
            ReplayBadgePlayer2.Active = true;
            ReplayPlayer2Name.Transform.X = InSquadPlayerNameAlignment;
            ReplayBadgePlayer2.InitWithBadge(message.attacker_squad_badge);
            ReplayBadgePlayer2.SetScale(ConfigConstants.badge_scroll_scale);
        }

		// All five stars are hidden first, then the first message.stars are shown, so the count
		// must stay within the five entries of _starsList.
		foreach(var star in _starsList) star.Active = false;
		for (int i = 0; i < message.stars; ++i) _starsList[i].Active = true;

		// The second name is the opponent: the defender when the message is an attack, otherwise
		// the attacker.
		ReplayPlayer2Name.Text = message.is_attack ? message.defender_name : message.attacker_name;
		ReplayButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
		ReplayButton.SetGrayscalesValueForStates(message.ai_version < 12);
        ControlShareReplayDamagePercentsData(message);
    }

    private void ControlShareReplayDamagePercentsData(SyncData.ChatMessage message)
    {
        // A negative damage_percent hides the damage group and leaves the counter untouched.
        var isShowDamage = message.damage_percent >= 0;
        ShareReplayDamageGroup.Active = isShowDamage;
        if (isShowDamage)
        {
	        ShareReplayDamageCounter.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
	        ShareReplayDamageCounter.CounterValue = message.damage_percent;
        }
    }

    private void SetProgressAndDonateButtonVisibility(SyncData.ChatMessage message)
    {
        // The donate button shows only when the request still accepts donations and the message
        // belongs to someone else.
        DonateBtn.Active = message.CanDonate() && !message.IsItOurs();

        // The first width seen is kept as the full-bar width, so later resizes scale from it
        // rather than from the last shrunken width.
        if (_maxProgressScaleWidth == -1) _maxProgressScaleWidth = ScaleSprite.Transform.Width;
        // For example, squad_size 10 with 4 left from MinLimitLeftWithAllRequests gives "6/10" and
        // a bar 0.6 of full width. If nothing is filled, the width is set to 0.
        var filledSlots = message.squad_size - message.MinLimitLeftWithAllRequests();
        DonateProgressTextSprite.Text = string.Format("{0}/{1}", filledSlots, message.squad_size);
        if (filledSlots > 0) ScaleSprite.Transform.Width = filledSlots/((float) message.squad_size)*_maxProgressScaleWidth;
        else ScaleSprite.Transform.Width = 0;
        ScaleSprite.Transform.UpdateTransform();
    }

    private float _maxProgressScaleWidth = -1;

    /// <summary>
    /// Commander and sergeant show the role label and raise the name to SenderWithRoleNameY.
    /// Recruit and apprentice hide the label and use SenderWithoutRoleNameY. Other roles change
    /// nothing, but both transforms are still updated.
    /// </summary>
    private void ControlPlayerRoleStyleParameters(SquadMemberRole role)
    {
		switch (role)
		{
            case SquadMemberRole.commander:
		            PlayerRoleTextSprite.FontStyle = CommanderRoleFontStyle;
		            PlayerRoleTextSprite.Active = true;
		            PlayerNameTextSprite.Transform.Y = SenderWithRoleNameY;
		            break;
            case SquadMemberRole.sergeant:
		            PlayerRoleTextSprite.FontStyle = SergeantRoleFontStyle;
		            PlayerRoleTextSprite.Active = true;
		            PlayerNameTextSprite.Transform.Y = SenderWithRoleNameY;
		            break;
            case SquadMemberRole.recruit:
		            PlayerRoleTextSprite.FontStyle = SergeantRoleFontStyle;
		            PlayerRoleTextSprite.Active = false;
		            PlayerNameTextSprite.Transform.Y = SenderWithoutRoleNameY;
		            break;
            case SquadMemberRole.apprentice:
		            PlayerRoleTextSprite.FontStyle = SergeantRoleFontStyle;
		            PlayerRoleTextSprite.Active = false;
		            PlayerNameTextSprite.Transform.Y = SenderWithoutRoleNameY;
		            break;
		}
		PlayerRoleTextSprite.Transform.UpdateTransform();
		PlayerNameTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// In global chat the role label shows the sender's squad name, and it is hidden with the name
    /// moved down when that name is empty.
    /// </summary>
    private void ControlSenderSquadName(SyncData.ChatMessage message)
    {
        var empty = string.IsNullOrEmpty(message.sender_squad_name);
        PlayerRoleTextSprite.Text = !empty ? message.sender_squad_name : string.Empty;
        PlayerRoleTextSprite.Active = !empty;
        PlayerNameTextSprite.Transform.Y = !empty ? SenderWithRoleNameY : SenderWithoutRoleNameY;
        PlayerRoleTextSprite.Transform.UpdateTransform();
        PlayerNameTextSprite.Transform.UpdateTransform();
    }

    private void ControlThankYouWithExperienceMessage(SyncData.ChatMessage message)
    {
        // The thank-you text appears only once the request no longer accepts donations, belongs to
        // someone else, and received at least one donation. Otherwise it is set to empty, which
        // also re-measures the height.
        if (message.CanDonate() || message.IsItOurs() || !message.DonatedAtLeastOne())
        {
            DonateMessageThankYou = string.Empty;
            return;
        }
        DonateMessageThankYou = GlobalConstants.FormSquadControlConstants.DonateThankYou;
    }
}

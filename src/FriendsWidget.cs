/*
 * Shows two friends side by side in one scroll row from a SocialAPI.PairOfFriends, hiding the
 * second slot when Friend2 is null. Refresh clears both photos, shows the no-photo placeholders
 * and stores the current friends. It then fills each slot's name, squad group, level and fame and
 * asks SocialAPI_FriendPictureLoader for the picture. The loader's callback goes through SetPic,
 * which matches the friend ident against the friends currently stored. A picture arriving for a
 * friend no longer in this row is therefore ignored.
 */
using PureGUI;
using UnityEngine;
using System;

[System.Serializable]
[AddComponentMenu("PureGUI/Widgets/FriendsWidget")]
public class FriendsWidget : PureScrollItem
{
	//===========================================================================
	#region INSPECTOR_VARIABLES
	//===========================================================================
    public PureWidget           Friend1Group;
    public PureWidget           Friend2Group;

    public PureWidget           Friend1NameWidthBadgeGroup;

    public PureWidget           Friend2NameWidthBadgeGroup;

    /// <summary>
    /// X positions for the name-and-squad group, one without a squad badge and one with it.
    /// </summary>
    public float                Friend1GroupWithoutBadgeX;
    public float                Friend1GroupWithBadgeX;
    public float                Friend2GroupWithoutBadgeX;
    public float                Friend2GroupWithBadgeX;

    public exSprite             FriendPhoto1;
    public exSprite             NoPhotoPic1;
    public PureFXFLabelWidget   FriendName1;
    public PureFXFLabelWidget   FriendName1TextBadgeGroup;
    public PureFXFLabelWidget	FriendSquad1;
    public BadgeWidget	        Badge1;
    public PureFXFLabelWidget   Level1;
    public PureFXFLabelWidget   Fame1;

    private string              _friend1Name;
    /// <summary>
    /// The setter writes both name labels, so the plain and squad-group variants always show the
    /// same name.
    /// </summary>
    public string               Friend1Name
    {
        get
        {
            return _friend1Name;
        }
        private set
        {
            _friend1Name = value;
            FriendName1.Text = _friend1Name; 
            FriendName1TextBadgeGroup.Text = _friend1Name;
        }
    }


	public exSprite             FriendPhoto2;
	public exSprite             NoPhotoPic2;
	public PureFXFLabelWidget   FriendName2;
	public PureFXFLabelWidget   FriendName2TextBadgeGroup;
	public PureFXFLabelWidget	FriendSquad2;
	public BadgeWidget	        Badge2;
	public PureFXFLabelWidget   Level2;
	public PureFXFLabelWidget   Fame2;

    public PureSprite           MenuButton1;
    public PureSprite           MenuButton2;

	/// <summary>
	/// These are replaced on every Refresh with valid pair data. SetPic relies on them to route
	/// late pictures.
	/// </summary>
	public SocialAPI.Friend	    current_friend1;
	public SocialAPI.Friend     current_friend2;

	private string _friend2Name;
	private static int AVATAR_WIDTH = 200;
	private static int AVATAR_HEIGHT = 200;
	private static int NUMBER_OF_CACHED_USER_PICS = 50;
	public string Friend2Name
	{
		get
		{
			return _friend2Name;
		}
		private set
		{
			_friend2Name = value;
			FriendName2.Text = _friend2Name;
			FriendName2TextBadgeGroup.Text = _friend2Name;
		}
	}

	#endregion //INSPECTOR_VARIABLES
	//===========================================================================

	
	//===========================================================================
	#region PureScrollItem_API
	//===========================================================================

	public override void Refresh(IScrollItemData data)
	{
		// Photos are cleared before the data is checked, so the previous friend's picture never
		// stays while a new one loads, even if the data is not a pair.
		if(FriendPhoto1 != null)
		{
			FriendPhoto1.Clear();
			FriendPhoto1.Commit();
		}
		if(FriendPhoto2 != null)
		{
			FriendPhoto2.Clear();
			FriendPhoto2.Commit();
		}

		var pair = data as SocialAPI.PairOfFriends;

		// For data that is not a PairOfFriends, only the photo clearing happens. Names and the
		// other fields are left as they were.
		if(pair == null)
		{
			return;
		}

		if (pair.Friend2 == null)
		{
			Friend2Group.Active = false;
		}
		else
		{
			Friend2Group.Active = true;
		}

		// The placeholders stay visible until SetPic receives a non-null texture for that slot.
		NoPhotoPic1.gameObject.SetActive(true);
		NoPhotoPic2.gameObject.SetActive(true);
		current_friend1 = pair.Friend1;
		current_friend2 = pair.Friend2;

        UpdateFriend1(pair.Friend1);
        UpdateFriend2(pair.Friend2);
    }

	#endregion //PureScrollItem_API
	//===========================================================================
	

	//===========================================================================
	#region FUNCTIONAL
	//===========================================================================

	private void UpdateFriendPic(SocialAPI.Friend friend, exSprite photo_placeholder)
	{
		// The uid is captured so the callback can compare it with the uid it reports. A mismatch
		// passes a null texture, which keeps the placeholder.
		var uid = friend.uid;
		MonoSingleton<SocialAPI_FriendPictureLoader>.Get.UpdateFriendPic(
			friend.uid, 
			(int)photo_placeholder.Size.x, 
			(int)photo_placeholder.Size.y,
			(res, friendUid) => 
		{
			if (friendUid != uid)
			{
				res = null;
			}
			// Routing is by ident, not uid, so SetPic decides which slot, if any, still shows this
			// friend.
			SetPic(friend.ident, res);
		});
	}

    private void UpdateFriend1(SocialAPI.Friend friend)
    {
        if (friend == null)
            return;

        Friend1Name = friend.name;

        // A nonzero squad_id switches to the squad group. It starts at the no-badge X and moves to
        // the badge X only when a badge exists.
        if (friend.squad_id != 0)
        {
            Friend1NameWidthBadgeGroup.Active = true;
            FriendName1.Active = false;
            FriendSquad1.Text = friend.squad_name;
            Friend1NameWidthBadgeGroup.Transform.X = Friend1GroupWithoutBadgeX;
            Badge1.gameObject.SetActive(friend.squad_badge != null);
            
            if (friend.squad_badge != null)
            {
                Badge1.InitWithBadge(friend.squad_badge);
                Badge1.SetScale(ConfigConstants.badge_scroll_scale);
                Friend1NameWidthBadgeGroup.Transform.X = Friend1GroupWithBadgeX;
            }

            Friend1NameWidthBadgeGroup.Transform.UpdateTransform();
        }
        else
        {
            // Without a squad, the plain name label is shown. The squad text and badge in the
            // hidden group keep their old values.
            Friend1NameWidthBadgeGroup.Active = false;
            FriendName1.Active = true;
        }

        // Level is turned into a string before digit formatting.
        Level1.Text = PureTextHelper.ToDigitNumber(friend.level.ToString());
		Fame1.Text = PureTextHelper.ToDigitNumber(friend.fame);

		UpdateFriendPic(friend, FriendPhoto1);
    }

    private void UpdateFriend2(SocialAPI.Friend friend)
    {
        if (friend == null)
            return;

        Friend2Name = friend.name;
       
        if (friend.squad_id != 0)
        {
            Friend2NameWidthBadgeGroup.Active = true;
            FriendName2.Active = false;
            FriendSquad2.Text = friend.squad_name;
            Friend2NameWidthBadgeGroup.Transform.X = Friend2GroupWithoutBadgeX;
            Badge2.gameObject.SetActive(friend.squad_badge != null);

            if (friend.squad_badge != null)
            {
                Badge2.InitWithBadge(friend.squad_badge);
                Badge2.SetScale(ConfigConstants.badge_scroll_scale);
                Friend2NameWidthBadgeGroup.Transform.X = Friend2GroupWithBadgeX;
            }
            Friend2NameWidthBadgeGroup.Transform.UpdateTransform();
        }
        else
        {
            Friend2NameWidthBadgeGroup.Active = false;
            FriendName2.Active = true;
        }

        Level2.Text = PureTextHelper.ToDigitNumber(friend.level.ToString());
		Fame2.Text = PureTextHelper.ToDigitNumber(friend.fame);

		UpdateFriendPic(friend, FriendPhoto2);
    }

	/// <summary>
	/// True when the ident belongs to either friend currently shown.
	/// </summary>
	private bool CheckIdent(string ident)
	{
		if (current_friend1 != null && current_friend1.ident == ident)
			return true;
		
		if (current_friend2 != null && current_friend2.ident == ident)
			return true;

		return false;
	}

	/// <summary>
	/// Slot 1 is checked first, so if both friends share an ident only slot 1 gets the picture. A
	/// null texture shows the placeholder and clears the photo.
	/// </summary>
	private void SetPic(string ident, Texture2D texture)
	{
		if (current_friend1 == null && current_friend2 == null)
		{
			return;
		}

		if (current_friend1 != null && current_friend1.ident == ident )
		{
			if (FriendPhoto1 != null)
			{
				NoPhotoPic1.gameObject.SetActive(texture == null);
				FriendPhoto1.SetTexture(texture);
				FriendPhoto1.Commit();
			}
		}
		else
		{
			if (current_friend2 != null && current_friend2.ident == ident)
			{
				if (FriendPhoto2 != null)
				{
					NoPhotoPic2.gameObject.SetActive(texture == null);
					FriendPhoto2.SetTexture(texture);
					FriendPhoto2.Commit();
				}
			}
		}
    }

	#endregion //FUNCTIONAL
	//===========================================================================

} // end FriendsWidget

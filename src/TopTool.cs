/*
 * Runs a leaderboard screen with three sheets: top players, top squads and friends. When the
 * form's sheet changes, CurrentSheetHandler asks TopHelper (or SocialAPI for friends) for data,
 * and the callback turns the server records into TopPlayersItem or SquadInfo rows, sorts and ranks
 * them and pushes them to FormTop. The player's own row is refreshed from UserInfo and LibModel,
 * so it shows live name, fame, level and squad instead of the server snapshot. AddForm subscribes
 * the form callbacks and RemoveAllForms unsubscribes the same set, just as Initialize and
 * UnsubscribeToEvents pair the SocialAPI, SyncQueue and builder timer subscriptions. The builder
 * timer drives the squad challenge countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PureGUI;
using UnityEngine;

public class TopTool : ToolBase
{
	/// <summary>
	/// Set once by CloseHandler. While it is set, further close clicks are ignored and
	/// OnChildRemoved no longer re-shows the top form.
	/// </summary>
	public bool CloseClicked = false;
	/// <summary>
	/// Guards only the blur and Destroy steps in OnAttack. ExecuteAction still runs before the flag
	/// is checked.
	/// </summary>
	private bool _attackClicked = false;
	private bool _visitClicked = false;

	public TopTool( MapView view )
		: base( view, true )
	{
	}

	/// <summary>
	/// The same two form types that AddAllForms adds by name.
	/// </summary>
	public static Type[] ToolForms = new Type[] { typeof( FormTop ), typeof( FormMessageBox ) };

	/// <summary>
	/// Runs when a child tool such as the squad info tool opened by ViewSquadHandler goes away, and
	/// brings the top form back. It does nothing while the view is being destroyed or after the
	/// user closed this tool. The cast assumes View is a BuilderMapView.
	/// </summary>
	protected override void OnChildRemoved()
	{
		var buildView = View as BuilderMapView;
		if( buildView.Destroying || CloseClicked )
		{
			return;
		}

		var form = FindForm<FormTop>();

		if( form != null )
		{ 
			ShowForm( form );
			form.UpdateWidgets();
		}
	}

	/// <summary>
	/// Players and squads load asynchronously through TopHelper and fill the form in their
	/// callbacks. Friends go through SocialAPI in FillFriendsTop. Any other sheet value does
	/// nothing.
	/// </summary>
	private void CurrentSheetHandler()
	{
		var form = FindForm<FormTop>();

		if( form != null )
		{
			if( form.CurrentSheet == FormTop.SheetType.TopPlayers )
			{
				MonoSingleton<TopHelper>.get.GetTop( FillTopPlayersForm );
				return;
			}

			if( form.CurrentSheet == FormTop.SheetType.TopSquads )
			{
				MonoSingleton<TopHelper>.get.GetSquadsTop( FillTopSquads );
				return;
			}

			if( form.CurrentSheet == FormTop.SheetType.TopFriends )
			{
				FillFriendsTop( form );
			}
		}
	}

	/// <summary>
	/// Adds the player to SocialAPI's friend list before binding so the player gets a place in the
	/// friends ranking. The callback removes that entry again by uid once the scroll data has been
	/// built.
	/// </summary>
	public void FillFriendsTop( FormTop form )
	{
		AddMeToSocialApiFriends();

		form.TopFriendsLoadingText.Active = true;
		MonoSingleton<SocialAPI>.get.bindFriends( () =>
			{
				List<SocialAPI.Friend> friendsList = FriendsListExtensions.Unique( MonoSingleton<SocialAPI>.get.friends );
				List<TopPlayersItem> preparedData = ConvertFriendsToTopPlayerItemDataType( friendsList );

				form.UpdateTopFriendsScrollData( preparedData );

				MonoSingleton<SocialAPI>.get.RemoveFriendByUid( MonoSingleton<UserInfo>.get.uniqueIdentifier );
			} );
	}

	/// <summary>
	/// Builds a friend record from UserInfo. old_fame is copied from top100 only when the player is
	/// in it, otherwise it keeps its default, and the sort uses that value as previous fame. With
	/// no squad, id, badge and name fall back to 0, null and empty.
	/// </summary>
	private void AddMeToSocialApiFriends()
	{
		SocialAPI.Friend me = new SocialAPI.Friend();
		me.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
		me.name = MonoSingleton<UserInfo>.get.userName;
		me.level = MonoSingleton<UserInfo>.get.level;
		me.fame = MonoSingleton<UserInfo>.get.fame;
		int index = InTop();
		if( index != -1 )
		{
			TopHelper.TopResponse.TopData topData = MonoSingleton<TopHelper>.get.TopPlayers.top100[ index ];
			me.old_fame = topData.old_fame;
		}
		me.fb_id = MonoSingleton<UserInfo>.get.fb_id;
		me.gc_id = MonoSingleton<UserInfo>.get.gc_id;

		me.squad_id = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.id : 0;
		me.squad_badge = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge : null;
		me.squad_name = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.name : string.Empty;
		MonoSingleton<SocialAPI>.get.AddFriend( me );
	}

	/// <summary>
	/// Returns an empty list for null or empty input. The player's row is refreshed with live data,
	/// and sorting with start rank 0 numbers the rows from 1.
	/// </summary>
	private List<TopPlayersItem> ConvertFriendsToTopPlayerItemDataType( List<SocialAPI.Friend> friends )
	{
		List<TopPlayersItem> newItemsSourceForDataScroll = new List<TopPlayersItem>();

		if( friends == null || friends.Count == 0 )
		{
			return newItemsSourceForDataScroll;
		}

		const int iFriendsSecondPriority = 0;
		for( int i = 0; i < friends.Count; i++ )
		{
			SocialAPI.Friend friend = friends[ i ];

			TopPlayersItem tpiet = new TopPlayersItem();
			tpiet.Uid = friend.uid;
			tpiet.PlayerName = friend.name;
			tpiet.Fame = friend.fame;
			tpiet.OldFame = friend.old_fame;
			tpiet.Level = friend.level;
			tpiet.SquadId = friend.squad_id;
			tpiet.Badge = friend.squad_badge;
			tpiet.CorpName = friend.squad_name;

			if( tpiet.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier )
			{
				FillMeWithLastActualData( tpiet );
			}

			newItemsSourceForDataScroll.Add( tpiet );
		}

		// The sort helper works on an array, so the list is rebuilt from the sorted array.
		TopPlayersItem[] top = newItemsSourceForDataScroll.ToArray();
		SortTopPlayersItemsByFameAndGetMyIndex( top, iFriendsSecondPriority );
		newItemsSourceForDataScroll.Clear();
		newItemsSourceForDataScroll.AddRange( top );

		return newItemsSourceForDataScroll;
	}

	/// <summary>
	/// Overwrites name, fame, level and squad fields with live values but keeps OldFame, so the
	/// computed position change reflects fame gained since the snapshot.
	/// </summary>
	private void FillMeWithLastActualData( TopPlayersItem me )
	{
		me.PlayerName = MonoSingleton<UserInfo>.get.userName;
		me.Fame = MonoSingleton<UserInfo>.get.fame;
		me.Level = MonoSingleton<UserInfo>.get.level;
		me.CorpName = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.name : string.Empty;
		me.Badge = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge : null;
		me.SquadId = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.id : 0;
	}

	/// <summary>
	/// Works in two passes over the same array. The first sorts by OldFame (highest first, ties by
	/// lowercase name) and records OldPosition. The second sorts by Fame the same way and sets Rank
	/// and PositionChange = OldPosition - Rank. Example: A(old 100, now 50) and B(old 80, now 120)
	/// give OldPosition A=1, B=2, then B gets rank 1 with +1 and A rank 2 with -1. Returns the
	/// player's array index, or -1 for a null array or no match.
	/// </summary>
	public static int SortTopPlayersItemsByFameAndGetMyIndex( TopPlayersItem[] listForSort, int startRank = 0 )
	{
		int result = -1;

		if( listForSort == null )
		{
			return result;
		}

		Array.Sort( listForSort, ( TopPlayersItem p1, TopPlayersItem p2 ) =>
		{
			return ( p1.OldFame == p2.OldFame ) ? p1.PlayerName.ToLower().CompareTo( p2.PlayerName.ToLower() ) : ( p1.OldFame < p2.OldFame ) ? 1 : -1;
		} );

		for( int i = 0; i < listForSort.Length; i++ )
		{
			// A startRank of 0 and of 1 both give one-based numbering. Any other value becomes the
			// first rank, so 57 gives 57, 58 and so on.
			listForSort[ i ].OldPosition = ( startRank == 0 ) ? i + 1 : i + startRank;
		}

		Array.Sort( listForSort, ( TopPlayersItem p1, TopPlayersItem p2 ) =>
		{
			return ( p1.Fame == p2.Fame )? p1.PlayerName.ToLower().CompareTo( p2.PlayerName.ToLower() ) : ( p1.Fame < p2.Fame ) ? 1 : -1;
		} );

		for( int i = 0; i < listForSort.Length; i++ )
		{
			TopPlayersItem tpiet = listForSort[ i ];

			tpiet.Rank = ( startRank == 0 ) ? i + 1 : i + startRank;
			tpiet.PositionChange = tpiet.OldPosition - tpiet.Rank;

			if( tpiet.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier )
			{
				result = i;
			}
		}

		return result;
	}

	/// <summary>
	/// Callback of GetSquadsTop. With squad data, it pushes the rows and calls TimerHandler at once
	/// so the countdown appears without waiting for the next timer tick. Without data, it shows the
	/// coming-soon label instead.
	/// </summary>
	private void FillTopSquads()
	{
		var form = FindForm<FormTop>();

		if( form != null )
		{
			if( MonoSingleton<TopHelper>.get.TopSquads != null && MonoSingleton<TopHelper>.get.TopSquads.top500 != null && MonoSingleton<TopHelper>.get.TopSquads.top500.Length > 0 )
			{
				SyncData.SquadInfo[] preparedData = ConvertTopSquadsResponseDataToSquadInfoDataType( MonoSingleton<TopHelper>.get.TopSquads );

				form.UpdateSquadInfoData( preparedData );
				TimerHandler();
			}
			else
			{
				form.TopSquadsLoadingText.Active = true;
				form.TopSquadsLoadingText.Text = GlobalConstants.FormTopConstants.SquadAreComingSoonLabel;
			}
		}
	}

	/// <summary>
	/// Picks the layout. A plain top list is used when there is no excerpt or the player's fame
	/// reaches the last top100 entry. Otherwise the top list is followed by a separator and the
	/// excerpt around the player.
	/// </summary>
	private void FillTopPlayersForm()
	{
		if( MonoSingleton<TopHelper>.get.TopPlayers == null )
		{
			UpdatePlayersScrollWithEmpty();
			return;
		}

		var form = FindForm<FormTop>();

		if( form != null )
		{
			if( MonoSingleton<TopHelper>.get.TopPlayers.top_excerpt == null || IsMyFameBiggerOrEqualThanLastTop100PlayersFame() )
			{
				GenerateTopPlayersListAndUpdateTopPlayersScroll( form );
			}
			else
			{
				GenerateTopPlayersListWithExcerptSection( form );
			}
		}
	}

	private void UpdatePlayersScrollWithEmpty()
	{
		var form = FindForm<FormTop>();

		if( form != null )
		{
			form.UpdateTopPlayersData( null );
		}
	}

	/// <summary>
	/// The array's last entry serves as the threshold, and equal fame counts as reaching it. A
	/// missing or empty top100 returns false.
	/// </summary>
	private bool IsMyFameBiggerOrEqualThanLastTop100PlayersFame()
	{
		if( MonoSingleton<TopHelper>.get.TopPlayers == null || MonoSingleton<TopHelper>.get.TopPlayers.top100 == null || MonoSingleton<TopHelper>.get.TopPlayers.top100.Length == 0 )
		{
			return false;
		}

		TopHelper.TopResponse.TopData last = MonoSingleton<TopHelper>.get.TopPlayers.top100[ MonoSingleton<TopHelper>.get.TopPlayers.top100.Length - 1 ];
		return last.fame <= MonoSingleton<UserInfo>.get.fame;
	}

	/// <summary>
	/// Handles three cases. If the player is in top100, that entry is refreshed in place, which
	/// changes TopHelper's cached array. If the player is outside it but has more fame than its
	/// last entry, a synthetic entry is appended and its rank change is cleared after sorting.
	/// Otherwise a separator and an estimated row for the player follow the list.
	/// </summary>
	private void GenerateTopPlayersListAndUpdateTopPlayersScroll( FormTop form )
	{
		List<TopPlayersItem> newItemsSourceForDataScroll = new List<TopPlayersItem>();

		if( MonoSingleton<TopHelper>.get.TopPlayers == null || MonoSingleton<TopHelper>.get.TopPlayers.top100 == null || MonoSingleton<TopHelper>.get.TopPlayers.top100.Length == 0 )
		{
			UpdatePlayersScrollWithEmpty();
			return;
		}

		TopHelper.TopResponse.TopData[] top100 = MonoSingleton<TopHelper>.get.TopPlayers.top100;
		TopHelper.TopResponse.TopData me = null;

		bool isValueFill = false;
		bool neadClearRankChange = false;

		int index = InTop();

		if( index != -1 )
		{
			// Writes live values into the cached TopData element itself, so the change stays in
			// TopHelper for later calls.
			FillMeWithLastActualData( top100[ index ] );
		}
		else
		{
			TopHelper.TopResponse.TopData tm = top100[ top100.Length - 1 ];

			// The comparison is strict, so a player whose fame equals the last entry gets the
			// separator and estimated row instead.
			if( tm.fame < MonoSingleton<UserInfo>.get.fame )
			{
				me = new TopHelper.TopResponse.TopData();
				FillMeWithLastActualData( me );
				// Both sort passes then use the same key for this row, but other rows can still
				// shift its OldPosition, which is why the change is zeroed below.
				me.old_fame = me.fame;
				neadClearRankChange = true;
			}
			else
			{
				isValueFill = true;
			}
		}

		TopPlayersItem[] listForSort = ConvertTop100ToTopPlayersItemList( MonoSingleton<TopHelper>.get.TopPlayers, MonoSingleton<TopHelper>.get.TopPlayers.top100, me );

		const int iFirstPriority = 0;
		// index now refers to the sorted array rather than to top100.
		index = SortTopPlayersItemsByFameAndGetMyIndex( listForSort, iFirstPriority );
		newItemsSourceForDataScroll.AddRange( listForSort );

		if( neadClearRankChange && index != -1 )
		{
			TopPlayersItem tpiet = newItemsSourceForDataScroll[ index ];
			tpiet.OldPosition = tpiet.Rank;
			tpiet.PositionChange = 0;
		}

		// The estimated row goes after the separator, and index is pointed at it so the form
		// focuses that row.
		if( isValueFill )
		{
			TopPlayersItem stub = GetStub();
			newItemsSourceForDataScroll.Add( stub );
			stub.Index = newItemsSourceForDataScroll.Count - 1;

			TopPlayersItem meFake = GetMeFake();
			newItemsSourceForDataScroll.Add( meFake );
			meFake.Index = newItemsSourceForDataScroll.Count - 1;
			index = meFake.Index;
		}

		form.MyIndex = index;
		if( index != -1 )
		{
			FillMySquadInfoDataByLastActualData( newItemsSourceForDataScroll[ index ] );
		}

		form.UpdateTopPlayersData( newItemsSourceForDataScroll );
	}

	/// <summary>
	/// Sorts top100 from rank 1, appends a separator and then the excerpt. The player's excerpt
	/// entry gets live data, and the excerpt is re-sorted only when the player's live fame differs
	/// from the server's value. MyIndex is found by uid across the whole combined list.
	/// </summary>
	private void GenerateTopPlayersListWithExcerptSection( FormTop form )
	{
		if( MonoSingleton<TopHelper>.get.TopPlayers == null || MonoSingleton<TopHelper>.get.TopPlayers.top100 == null || MonoSingleton<TopHelper>.get.TopPlayers.top100.Length == 0 || MonoSingleton<TopHelper>.get.TopPlayers.top_excerpt == null )
		{
			UpdatePlayersScrollWithEmpty();
			return;
		}

		TopHelper.TopResponse.TopData[] top100 = MonoSingleton<TopHelper>.get.TopPlayers.top100;
		TopPlayersItem[] listForSort = ConvertTop100ToTopPlayersItemList( MonoSingleton<TopHelper>.get.TopPlayers, MonoSingleton<TopHelper>.get.TopPlayers.top100, null );

		const int iFirstPriority = 0;
		SortTopPlayersItemsByFameAndGetMyIndex( listForSort, iFirstPriority );

		List<TopPlayersItem> newItemsSourceForDataScroll = new List<TopPlayersItem>();
		newItemsSourceForDataScroll.AddRange( listForSort );

		TopPlayersItem stub = GetStub();
		newItemsSourceForDataScroll.Add( stub );
		stub.Index = newItemsSourceForDataScroll.Count - 1;

		int index = InTop( true );

		bool neadRankChange = false;
		if( index != -1 )
		{
			TopHelper.TopResponse.TopData itemInTop = MonoSingleton<TopHelper>.get.TopPlayers.top_excerpt[ index ];
			// Must be computed before FillMeWithLastActualData overwrites the entry's fame, or it
			// would always be false.
			neadRankChange = itemInTop.fame != MonoSingleton<UserInfo>.get.fame;
			FillMeWithLastActualData( itemInTop );
		}

		TopPlayersItem[] listForSortInExcerpt = ConvertTop100ToTopPlayersItemList( MonoSingleton<TopHelper>.get.TopPlayers, MonoSingleton<TopHelper>.get.TopPlayers.top_excerpt, null );
		// Read before any re-sort, from the server place of the first excerpt row. Example: places
		// 250 to 260 keep ranks 250 to 260 after re-sorting.
		int firstPlayerRank = GetFirstPlayerRankValue( listForSortInExcerpt );

		if( neadRankChange )
		{
			SortTopPlayersItemsByFameAndGetMyIndex( listForSortInExcerpt, firstPlayerRank );
		}

		// Numbering continues after the top rows and separator. Excerpt rows are numbered after
		// the optional sort so Index follows display order.
		SetupIndexesInTopList( listForSortInExcerpt, newItemsSourceForDataScroll.Count );
		newItemsSourceForDataScroll.AddRange( listForSortInExcerpt );

		// Returns the first match or -1, so a uid present in both sections resolves to the top
		// section.
		index = newItemsSourceForDataScroll.FindIndex( ( TopPlayersItem el ) =>
		{
			return el.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier;
		} );

		form.MyIndex = index;

		form.UpdateTopPlayersData( newItemsSourceForDataScroll );
	}

	/// <summary>
	/// Returns 0 for a null or empty array, which the sort helper treats as starting at 1.
	/// </summary>
	private static int GetFirstPlayerRankValue( TopPlayersItem[] top )
	{
		int result = 0;

		if( top != null && top.Length > 0 )
		{
			result = top[ 0 ].Rank;
		}

		return result;
	}

	/// <summary>
	/// Example: 100 top rows plus the separator give a start of 101, so excerpt rows get 101, 102
	/// and so on.
	/// </summary>
	private static void SetupIndexesInTopList( TopPlayersItem[] data, int indexInTopList )
	{
		foreach( TopPlayersItem el in data )
		{
			el.Index = indexInTopList;
			indexInTopList++;
		}
	}

	/// <summary>
	/// Only the squad fields are refreshed. Name and fame keep whatever the row already holds.
	/// </summary>
	private void FillMySquadInfoDataByLastActualData( TopPlayersItem me )
	{
		me.CorpName = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.name : string.Empty;
		me.Badge = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge : null;
		me.SquadId = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.id : 0;
	}

	/// <summary>
	/// Searches top_excerpt when asked, otherwise top100, and returns -1 when TopPlayers or the
	/// chosen array is null.
	/// </summary>
	private int InTop( bool inExcerptSection = false )
	{
		if( MonoSingleton<TopHelper>.get.TopPlayers == null )
		{
			return -1;
		}

		TopHelper.TopResponse.TopData[] top = ( inExcerptSection ) ? MonoSingleton<TopHelper>.get.TopPlayers.top_excerpt : MonoSingleton<TopHelper>.get.TopPlayers.top100;

		if( top == null )
		{
			return -1;
		}

		return FindMyIndexInTop( top );
	}

	/// <summary>
	/// Linear scan by uid that returns the first matching index.
	/// </summary>
	private static int FindMyIndexInTop( TopHelper.TopResponse.TopData[] top )
	{
		TopHelper.TopResponse.TopData data = null;
		for( int i = 0; i < top.Length; ++i )
		{
			data = top[ i ];
			if( MonoSingleton<UserInfo>.get.uniqueIdentifier == data.uid )
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Also converts the excerpt. An extra synthetic entry takes the last slot and is converted
	/// without the squads dictionary, so its badge and name stay unset until
	/// FillMySquadInfoDataByLastActualData runs.
	/// </summary>
	private TopPlayersItem[] ConvertTop100ToTopPlayersItemList( TopHelper.TopResponse topResponse, TopHelper.TopResponse.TopData[] top, TopHelper.TopResponse.TopData me )
	{
		int extCount = me == null ? top.Length : top.Length + 1;

		TopPlayersItem[] newItemsSourceForDataScroll = new TopPlayersItem[ extCount ];

		for( int i = 0; i < top.Length; ++i )
		{
			TopPlayersItem converted = ConvertTopDataItemToTopPlayersItem( top[ i ], topResponse.squads );
			newItemsSourceForDataScroll[ i ] = converted;
		}

		if( me != null )
		{
			newItemsSourceForDataScroll[ newItemsSourceForDataScroll.Length - 1 ] = ConvertTopDataItemToTopPlayersItem( me );
		}

		return newItemsSourceForDataScroll;
	}

	/// <summary>
	/// Builds a row for a player outside the list. Zero fame gives rank -1, and any other fame gets
	/// a rank estimated by TopHelper's curve. OldPosition equals Rank, so the row shows no change.
	/// </summary>
	private TopPlayersItem GetMeFake()
	{
		TopPlayersItem meFake = new TopPlayersItem();
		meFake.Uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;

		const int lowFameValue = 0;
		if( MonoSingleton<UserInfo>.get.fame == lowFameValue )
		{
			meFake.Rank = -1;
		}
		else
		{
			meFake.Rank = MonoSingleton<TopHelper>.get.EvaluatePlaceOnTopCurve( MonoSingleton<UserInfo>.get.fame );
		}

		meFake.PlayerName = MonoSingleton<UserInfo>.get.userName;
		meFake.Fame = MonoSingleton<UserInfo>.get.fame;
		meFake.Level = MonoSingleton<UserInfo>.get.level;
		meFake.CorpName = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.name : string.Empty;
		meFake.Badge = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge : null;
		meFake.SquadId = ( ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ) ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.id : 0;
		meFake.OldPosition = meFake.Rank;
		meFake.PositionChange = 0;

		return meFake;
	}

	/// <summary>
	/// A row flagged as a separator with no player data.
	/// </summary>
	private TopPlayersItem GetStub()
	{
		TopPlayersItem stub = new TopPlayersItem();
		stub.IsSeparator = true;

		return stub;
	}

	/// <summary>
	/// Overwrites uid, name, fame and level only. old_fame and squad data keep their server values.
	/// </summary>
	private void FillMeWithLastActualData( TopHelper.TopResponse.TopData me )
	{
		me.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
		me.name = MonoSingleton<UserInfo>.get.userName;
		me.fame = MonoSingleton<UserInfo>.get.fame;
		me.lvl = MonoSingleton<UserInfo>.get.level;
	}

	/// <summary>
	/// Returns null rather than an empty array when there is no data. Places are copied from the
	/// server without re-sorting. Names and badges come from the squads dictionary, keyed by the id
	/// as a string, and stay unset when there is no entry.
	/// </summary>
	public SyncData.SquadInfo[] ConvertTopSquadsResponseDataToSquadInfoDataType( TopHelper.TopSquadsResponse topSquads )
	{
		if( topSquads == null || topSquads.top500 == null || topSquads.top500.Length == 0 )
		{
			return null;
		}

		List<SyncData.SquadInfo> newItemsSourceForDataScroll = new List<SyncData.SquadInfo>();

		for( int i = 0; i < topSquads.top500.Length; ++i )
		{
			TopHelper.TopSquadsResponse.TopData td = topSquads.top500[ i ];

			SyncData.SquadInfo squadInfo = new SyncData.SquadInfo();
			squadInfo.id = td.squad_id;
			squadInfo.members_count = td.members_count;
			squadInfo.total_fame = td.total_fame;
			squadInfo.place = td.place;
			squadInfo.old_place = td.old_place;

			TopHelper.SquadInfo sq = ( topSquads.squads == null ) ? null : DictionaryUtils.GetValueOrDefault<string, TopHelper.SquadInfo>( topSquads.squads, td.squad_id.ToString(), null );
			if( sq != null )
			{
				squadInfo.badge = sq.badge;
				squadInfo.name = sq.name;
			}

			newItemsSourceForDataScroll.Add( squadInfo );
		}

		return newItemsSourceForDataScroll.ToArray();
	}

	/// <summary>
	/// PositionChange uses the same sign as the sort helper: old place 12 and place 9 give +3.
	/// Without a squads dictionary, Badge and CorpName are left unset.
	/// </summary>
	public TopPlayersItem ConvertTopDataItemToTopPlayersItem( TopHelper.TopResponse.TopData item, Dictionary<string, TopHelper.SquadInfo> squadsData = null )
	{
		TopPlayersItem tpiet = new TopPlayersItem();
		tpiet.Uid = item.uid;
		tpiet.PlayerName = item.name;
		tpiet.Fame = item.fame;
		tpiet.OldFame = item.old_fame;
		tpiet.Level = item.lvl;
		tpiet.Rank = item.place;
		tpiet.OldPosition = item.old_place;
		tpiet.PositionChange = item.old_place - item.place;
		tpiet.SquadId = item.squad_id;

		TopHelper.SquadInfo sq = ( squadsData == null ) ? null : DictionaryUtils.GetValueOrDefault<string, TopHelper.SquadInfo>( squadsData, item.squad_id.ToString(), null );
		if( sq != null )
		{
			tpiet.Badge = sq.badge;
			tpiet.CorpName = sq.name;
		}

		return tpiet;
	}

	/// <summary>
	/// Forms are matched by type name. The top form is registered, given the player's top100 index,
	/// subscribed to nine callbacks and shown. The message box is registered and subscribed but not
	/// shown here. The subscriptions must match the ones RemoveAllForms takes off.
	/// </summary>
	public override void AddForm( string type )
	{
		if( type == typeof( FormTop ).Name )
		{
			FormTop form = MonoSingleton<GUIBehaviour>.get.FindForm<FormTop>();
			Forms.Add( form );

			form.MyIndex = InTop();
			form.OnCloseCallback += CloseHandler;
			form.OnVisitCallback += OnVisit;
			form.OnAttackCallback += OnAttack;
			form.OnViewSquadCallback += ViewSquadHandler;
			form.InviteToSquadCallback += InviteToSquadHandler;
			form.LeaderBoardCallback += LeaderBoardHandler;
			form.CurrentSheetChanged += CurrentSheetHandler;
			form.NotInSquadMessageCallback += NotInSquadMessage;
			form.NotInTopSquadsMessageCallback += NotInTopSquadsMessage;

			ShowForm( form );
			form.UpdateWidgets();
		}

		if( type == typeof( FormMessageBox ).Name )
		{
			FormMessageBox messageBox = MonoSingleton<GUIBehaviour>.get.FindForm<FormMessageBox>();

			messageBox.OnClose += CloseMessageBoxHandler;
			messageBox.OnOk += CloseMessageBoxHandler;

			Forms.Add( messageBox );
		}
	}

	public override void AddAllForms()
	{
		AddForm( typeof( FormTop ).Name );
		AddForm( typeof( FormMessageBox ).Name );
	}

	/// <summary>
	/// Takes off exactly the handlers AddForm added, and skips forms that are not found.
	/// </summary>
	public override void RemoveAllForms()
	{
		FormTop form = FindForm<FormTop>();

		if( form != null )
		{
			form.OnCloseCallback -= CloseHandler;
			form.OnVisitCallback -= OnVisit;
			form.OnAttackCallback -= OnAttack;
			form.OnViewSquadCallback -= ViewSquadHandler;
			form.InviteToSquadCallback -= InviteToSquadHandler;
			form.LeaderBoardCallback -= LeaderBoardHandler;
			form.CurrentSheetChanged -= CurrentSheetHandler;
			form.NotInSquadMessageCallback -= NotInSquadMessage;
			form.NotInTopSquadsMessageCallback -= NotInTopSquadsMessage;
		}

		FormMessageBox messageBox = FindForm<FormMessageBox>();

		if( messageBox != null )
		{
			messageBox.OnOk -= CloseMessageBoxHandler;
			messageBox.OnClose -= CloseMessageBoxHandler;
		}
	}

	private void NotInSquadMessage()
	{
		ShowMessage( L10N.GetLocalizedL10NInfo( "squad_not_in_squad_msg", false ), MessageDetailsType.Critical );
	}

	private void NotInTopSquadsMessage()
	{
		ShowMessage( GlobalConstants.DialogStrings.YourSquadIsNotInTop, MessageDetailsType.Critical );
	}

	/// <summary>
	/// Google sign-in events are subscribed only when SocialAPI already exists. The builder timer
	/// drives TimerHandler for the squad challenge countdown.
	/// </summary>
	protected override void Initialize()
	{
		if( MonoSingleton<SocialAPI>.isInstantinated )
		{
			SocialAPI.gcFailEvent += GoogleFailedHandler;
			SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
		}

		MonoSingleton<SyncQueue>.get.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;

		( View as BuilderMapView ).BuilderTimer += TimerHandler;
	}

	/// <summary>
	/// Each singleton is touched only when it already exists, so teardown does not depend on it
	/// being present.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		if( MonoSingleton<SyncQueue>.isInstantinated )
		{
			MonoSingleton<SyncQueue>.get.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
		}

		if( MonoSingleton<SocialAPI>.isInstantinated )
		{
			SocialAPI.gcFailEvent -= GoogleFailedHandler;
			SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
		}

		( View as BuilderMapView ).BuilderTimer -= TimerHandler;
	}

	/// <summary>
	/// The elapsed value is the difference between server time and started_at divided by 1000, and
	/// it is written back into TopHelper's shared TopSquads object. Example: a difference of 600000
	/// with a total of 3600 gives 600, progress 0.1667 and 3000 remaining.
	/// </summary>
	private void TimerHandler()
	{
		if( MonoSingleton<TopHelper>.get.TopSquads == null )
		{
			return;
		}

		MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_current_time = ( int )( ( MonoSingleton<SyncQueue>.get.serverTime - MonoSingleton<TopHelper>.get.TopSquads.started_at ) / 1000L );
		float progress = Mathf.Clamp01(MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_current_time / ( float )MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_total_time );
		FormTop form = FindForm<FormTop>();

		if( form != null )
		{
			form.SetProgress( Mathf.Clamp( MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_total_time - MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_current_time, 0, MonoSingleton<TopHelper>.get.TopSquads.squad_challenge_total_time ), progress );
		}
	}

	/// <summary>
	/// The invite action is executed only when the helper allows it and the view has a squad. In
	/// every other case the message box is shown instead.
	/// </summary>
	void InviteToSquadHandler( string uid )
	{
		if( InviteToSquadHelper.CanSendInvitation( uid ) && View.Squad != null )
		{
			SquadInviteFriend action = new SquadInviteFriend( View.Squad.Code, View.Squad.State, View.Squad.ObjectId, uid );
			ExecuteAction( action );

			return;
		}

		ShowMessage( GlobalConstants.FormFriendsStrings.InvitationHasBeenSent, MessageDetailsType.Normal );
	}

	private void HideNextChallengeTimer()
	{
		FormTop form = FindForm<FormTop>();

		if( form != null )
		{
			form.HideNextChallangeTimerProgress();
		}
	}

	private void ShowNextChallengeTimer()
	{
		FormTop form = FindForm<FormTop>();

		if( form != null )
		{
			form.ShowNextChallangeTimerProgress();
		}
	}

	/// <summary>
	/// Any error notification from the sync queue closes the message box.
	/// </summary>
	void NotifyOnlyErrorsHandler()
	{
		CloseMessageBoxHandler( null );
	}

	/// <summary>
	/// Success also closes the message box, while failure only refreshes the widgets.
	/// </summary>
	void GoogleInitializedHandler( SocialAPI.User obj )
	{
		CloseMessageBoxHandler( null );
		UpdateGoogleState();
	}

	void GoogleFailedHandler( string obj )
	{
		UpdateGoogleState();
	}

	void UpdateGoogleState()
	{
		var form = FindForm<FormTop>();

		if( form != null )
		{
			form.UpdateWidgets();
		}
	}

	/// <summary>
	/// Forces the scan onto the chosen player. Only on success is the screen blurred and this tool
	/// destroyed, and only once.
	/// </summary>
	void OnAttack( string playerUid )
	{
		var action = new ScanAction( 1, null, 1 );
		action.SetForceOpponentUID( playerUid );

		if( ExecuteAction( action ) )
		{
			if( _attackClicked )
			{
				return;
			}

			_attackClicked = true;

			MonoSingleton<App>.get.SetBlurScreen( GlobalConstants.LoadingTextStrings.Loading, false, true, false );
			Destroy( false );
		}

	}

	/// <summary>
	/// On success, removes the active tool's child instead of destroying this tool directly. The
	/// flag keeps the blur from repeating.
	/// </summary>
	void OnVisit( string playerUid )
	{
		var action = new VisitAction( playerUid );
		if( ExecuteAction( action, false ) )
		{
			if( _visitClicked )
			{
				return;
			}

			_visitClicked = true;

			MonoSingleton<App>.get.SetBlurScreen( GlobalConstants.LoadingTextStrings.Loading, true, true, false );
			View.ActiveTool.RemoveChildTool( false );
		}

	}

	/// <summary>
	/// Shows the leaderboard when the connection check passes and otherwise drops the chosen
	/// account flag. The connection dialog check runs in both cases.
	/// </summary>
	void LeaderBoardHandler()
	{
		if( MonoSingleton<SocialConnectionHelper>.get.CheckConnection( SocialType.gc ) )
		{
			MonoSingleton<SocialAPI>.get.showLeaderboardGUI();
		}
		else
		{
			MonoSingleton<SocialAPI>.get.DropChosenAccountFlag();
		}

		MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
	}

	/// <summary>
	/// Does nothing while a child tool is open.
	/// </summary>
	void CloseMessageBoxHandler( object obj )
	{
		if( ChildTool != null )
		{
			return;
		}

		var form = FindForm<FormMessageBox>();
		CloseForm( form );
	}

	/// <summary>
	/// A null squad means the player's own squad from the form, and id 0 means none, so nothing
	/// happens. Forms are closed and any child removed before the squad tool opens, and it opens
	/// only through a MainBuilderTool whose login check passes. When that child is later removed,
	/// OnChildRemoved shows the top form again.
	/// </summary>
	void ViewSquadHandler( SyncData.SquadInfo squad )
	{
		var topForm = FindForm<FormTop>();

		if( topForm == null )
		{
			return;
		}

		int squadId;
		if( squad == null )
		{
			if( topForm.PlayerSquadId == 0 )
			{
				return;
			}

			squadId = topForm.PlayerSquadId;
		}
		else
		{
			squadId = squad.id;
		}

		CloseForms();
		RemoveChildTool( false );

		if( View.ActiveTool != null && View.ActiveTool is MainBuilderTool && ( View.ActiveTool as MainBuilderTool ).OpenLoginCheck() )
		{
			var tool = new SquadInfoTool( View, null, squadId, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members );
			tool.SetupTool();

			AddChildTool( tool );
		}
	}

	private void NoHandler()
	{
		CloseForm( FindForm<FormMessageBoxYesNo>() );
	}

	/// <summary>
	/// The flag is set before Destroy, so repeated clicks return early and OnChildRemoved stops
	/// re-showing the form.
	/// </summary>
	void CloseHandler()
	{
		if( CloseClicked )
		{
			return;
		}

		CloseClicked = true;
		Destroy( false );
	}
}

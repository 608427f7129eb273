/*
 * Holds the data for one quest or achievement entry shown in a scroll list, filled through public
 * properties and fields. Reward amounts are kept by resource name in the reward dictionary, and
 * GetRewardString and GetRewardSound read it with the same priority: spice first, then minerals,
 * else an empty string. ToString prints a fixed subset of the fields as text.
 */
using System.Collections.Generic;
using System;
using PureGUI;

public class QuestDetails : IScrollItemData
{
	public int Id { get; set; }
	public string Name { get; set; }
	public QuestStatus Status { get; set; }
	public bool Seen { get; set; }
	public QuestType Type { get; set; }
	public bool Rewarded { get; set; }
	public bool Repeatable { get; set; }
	public bool IsRecommended { get; set; }
	public int Mission { get; set; }
	public int MissionIdx { get; set; }
	public int MaxStars { get; set; }
	public int PreviousStars { get; set; }
	public int AchievementsCount { get; set; }
	public int Stars { get; set; }
	public int RecommendedId { get; set; }
	public int SortId { get; set; }
	public string Title { get; set; }
	public string Description { get; set; }
	public bool countdown = false;
	public int value_progress { get; set; }
	public int value_target { get; set; }
	public CrystalType available_loot_crystal = CrystalType.none;
	public int available_loot_minerals { get; set; }
	public int available_loot_uranium { get; set; }
	public bool offer_challenge { get; set; }
	public int StartAfter { get; set; }

	public string  button_name = null;
	public bool    always_visible = false;
	public string  optional_btn_check_method { get; set; }
	public bool optional_step = false;
	public bool has_progress = false;
	public string reward_res_if_no_changes = null;
	public bool no_changes_reward = false;
	public bool last_item = false;
	public bool first_not_recommended_achievement = false;
	public bool last_finished_item = false;
	/// <summary>
	/// Keys are ResourceType names from ToString, e.g. "spice"; the dictionary starts empty, so a
	/// new quest has no reward text or sound.
	/// </summary>
	public Dictionary<string, int> reward = new Dictionary <string, int>();
	
	public QuestDetails()
	{
	}
	
	/// <summary>
	/// Only Id is set; everything else keeps its default.
	/// </summary>
	public QuestDetails(int id)
	{
		Id = id;
	}
	
	public override string ToString()
	{
		return string.Format("[QuestDetails: Id={0}, Name={1}, Status={2}, Seen={3}, Type={4}, Rewarded={5}, Mission={6}, Stars={7}, RecommendedId={8}, Title={9}, Description={10}, Repeatable={11}, Countdown={12}, ValueTarget={13}, ValueProgress={14}]",
							 Id, Name, Status, Seen, Type, Rewarded, Mission, Stars, RecommendedId, Title, Description, Repeatable, countdown, value_target, value_progress);
	}

	public string GetRewardString()
	{
		// With rewards {spice: 500, minerals: 20} only the spice amount is formatted; minerals are
		// used only when spice is absent.
		if (reward.ContainsKey(ResourceType.spice.ToString()))
		{
			return FormUtility.FormatedDigitsToSeparatoredText(reward[ResourceType.spice.ToString()]);
		}
		else if (reward.ContainsKey(ResourceType.minerals.ToString()))
		{
			return FormUtility.FormatedDigitsToSeparatoredText(reward[ResourceType.minerals.ToString()]);
		}
		return String.Empty;
	}

	public string GetRewardSound()
	{
		// The sound name is built as "category.name", choosing the spice sound over the minerals
		// sound when both rewards exist.
		if (reward.ContainsKey(ResourceType.spice.ToString()))
		{
			return string.Format("{0}.{1}", "gui", "buy_rubin");
		}
		else if (reward.ContainsKey(ResourceType.minerals.ToString()))
		{
			return string.Format("{0}.{1}", 30300.ToString(), "collect");
		}
		return string.Empty;
	}
}

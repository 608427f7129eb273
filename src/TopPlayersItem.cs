/*
 * Plain row data for a player leaderboard scroll list. Numeric fields default to -1 where unset,
 * and ToString prints a short debug summary.
 */
using System;

public class TopPlayersItem : PureGUI.IScrollItemData
{
	public int Rank;

	public int Level;

	public int Fame;

	public int OldFame;

	public string PlayerName;

	public string CorpName;

	public string Uid;

	public SyncData.Badge Badge;

	public int OldPosition;

	public int SquadId;

	public int PositionChange;

	public int Index;

	public bool IsSeparator;

	public int widget_using_type;

	public int widget_visual_type;

	public TopPlayersItem()
	{
		// -1 marks index, rank, level, fame and old position as not yet set; OldFame and SquadId
		// keep the int default 0.
		this.Index = -1;
		this.Rank = -1;
		this.Level = -1;
		this.Fame = -1;
		this.OldPosition = -1;
		this.PlayerName = string.Empty;
		this.CorpName = string.Empty;
		this.Uid = string.Empty;
		this.PositionChange = 0;
		this.IsSeparator = false;
	}

	public override string ToString()
	{
		object[] rank = new object[] { this.Rank, this.Level, this.Fame, this.Index, this.IsSeparator };
		// IsSeparator is printed under the label IsFake.
		return string.Format("[TopPlayersItem Rank={0}, Level={1}, Fame={2}, Index={3}, IsFake={4}]", rank);
	}
}

/*
 * Drops a series of strikes near the deploy point. When Rnd is set, OnPerkDeployed schedules
 * AttacksBeforeDie strikes, each with a random offset around Position and a time spaced by
 * AttackSpeed. PerformAttack acts only when its time exactly matches a scheduled one. It then hits
 * the matching building and the defenders at that strike's coordinate.
 */
using System.Collections.Generic;

public class AirStrikePerk : Perk
{
	public List<AtCoordPair> TimePairCoords = new List<AtCoordPair>();

	/// <summary>
	/// Counts the strikes already performed. It is added to UnitIndex so each strike gets its own
	/// index: with UnitIndex 10, the third strike uses 12.
	/// </summary>
	private int _strikeNumber;

	public AirStrikePerk()
	{
	}

	protected override void PerformAttack(long time)
	{
		// The match is exact, so a call whose time equals no scheduled At gets -1 and does
		// nothing.
		int strikeIndex = this.TimePairCoords.FindIndex((AtCoordPair c) => c.At == time);
		// Without Rnd, OnPerkDeployed scheduled nothing, so the list is empty anyway.
		if (this.Rnd != null && strikeIndex != -1)
		{
			foreach (MapObject obj in this.BuildingsTargets.Values)
			{
				if (obj is SentryCannon && !(obj as SentryCannon).Triggered)
				{
					continue;
				}
				MapObjectType objectType = obj.GetObjectType();
				if (objectType == MapObjectType.Bomb || objectType == MapObjectType.Decor || objectType == MapObjectType.Statue || objectType == MapObjectType.Obstacle)
				{
					continue;
				}
				// This uses the same building filter as a single spot attack, but it tests the
				// strike's own coordinate instead of Position.
				if (obj.CoordIsInsideObject(this.TimePairCoords[strikeIndex].Coord, true))
				{
					this.Target = obj;
					break;
				}
			}
			base.AttackCurrentTarget(time, this.UnitIndex + this._strikeNumber, this.TimePairCoords[strikeIndex].Coord);
			this.Target = null;
			if (ConfigConstants.splash_air_strike == 1 && this.SplashRadius > 0)
			{
				base.DealSplashDamageForDefenders(time, this.TimePairCoords[strikeIndex].Coord);
			}
			else
			{
				base.AttackDefendersAtPosition(time, this.TimePairCoords[strikeIndex].Coord);
			}
			this._strikeNumber++;
			this.Target = null;
		}
	}

	protected override void OnPerkDeployed()
	{
		if (this.Rnd != null)
		{
			// Next's upper bound is exclusive. With RandomRadius 5, halfRadius is 2 and radiusRemainder is 1, so
			// offsets run from -2 to 2 (5 values). With RandomRadius 4 they run from -2 to 1.
			int halfRadius = this.RandomRadius / 2;
			int radiusRemainder = this.RandomRadius % 2;
			for (int i = 0; i < this.AttacksBeforeDie; i++)
			{
				int x = this.Rnd.Next(-halfRadius, halfRadius + radiusRemainder);
				int y = this.Rnd.Next(-halfRadius, halfRadius + radiusRemainder);
				Int2 coord = new Int2(this.Position.x + x, this.Position.y + y);
				// With LastActionAt 1000, ActivationTime 500 and AttackSpeed 200, three strikes
				// are scheduled at 1700, 1900 and 2100.
				this.TimePairCoords.Add(new AtCoordPair
				{
					At = this.LastActionAt + this.ActivationTime + this.AttackSpeed * (i + 1),
					Coord = coord
				});
			}
		}
		// The schedule is filled before the base deploy logic runs.
		base.OnPerkDeployed();
	}
}

/*
 * A wall piece that moves aside while units pass through it. ClearPathForUnit sets a shifted
 * target and counts passing units. UnitWentAway decrements that count and floors it at zero. MoveY
 * restores the wall once no units remain, the wall is not selected, and more than three seconds of
 * real time have passed since it was last shifted.
 */
using UnityEngine;

public class WallMapObject : BattleMapObject
{
	private const float WAITING_INTERVAL = 3f;

	private float _timeWaitingStarted;

	private int UnitMoving;

	private Vector3 _lastDestination;

	private Vector3 _offset = new Vector3(0f, 0.2f, 0f);

	protected override void DefaultSelectedSound()
	{
		if (this.Selected)
		{
			base.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_wall"));
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Wall;
	}

	protected override void MoveY()
	{
		base.MoveY();
		// The literal 3f matches WAITING_INTERVAL.
		if (this.UnitMoving == 0 && !this.Selected && Time.realtimeSinceStartup - this._timeWaitingStarted > 3f)
		{
			this.MoveTransformsBack();
		}
	}

	public void ClearPathForUnit()
	{
		// A selected wall keeps its position but still counts the passing unit.
		if (!this.Selected)
		{
			this._timeWaitingStarted = Time.realtimeSinceStartup;
			// The target is the negated BubbleOffset shifted by _offset and is remembered, so
			// MoveTransformsBack can check it.
			this._lastDestination = -this.BubbleOffset + this._offset;
			this.DestinationY = this._lastDestination;
		}
		this.UnitMoving++;
	}

	public void UnitWentAway()
	{
		this.UnitMoving--;
		if (this.UnitMoving < 0)
		{
			this.UnitMoving = 0;
		}
	}

	public void MoveTransformsBack()
	{
		// Resets only when the destination is still the one set here, so any other destination
		// assigned in the meantime is not overwritten.
		if (this.DestinationY == this._lastDestination)
		{
			this.DestinationY = Vector3.zero;
		}
	}

	public override bool ReleaseEvenBeforeFinishLastAction()
	{
		return true;
	}

	public override bool IgnoreHighlight()
	{
		return true;
	}
}

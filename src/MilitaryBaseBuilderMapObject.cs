/*
 * Builder-mode military base that keeps a list of unit objects and hides or shows their
 * GameObjects as the base's renderer becomes invisible or visible. It subscribes the handler in
 * GameObjectChanged and removes it in BeforeGameObjectChanged and Clear. Its lights take the
 * linked factory's indicator colour. The hint bubble reads "full" when the factory's unit total
 * reaches its limit, or "repair" when a dry run of a repair action passes; the repair result is
 * cached until RepairActionChecked is cleared. It also pushes coordinate updates to its units and
 * places the upgrade bubble.
 */
using UnityEngine;

public class MilitaryBaseBuilderMapObject : BuilderMapObject
{
	/// <summary>
	/// Units whose GameObject is null are skipped when toggling, and entries that are not Unit are
	/// skipped when coordinates are updated.
	/// </summary>
	public System.Collections.Generic.List<MapObject> Units = new System.Collections.Generic.List<MapObject>();

	/// <summary>
	/// SetLights does nothing while this is null, so the colour only appears once a factory is
	/// linked and SetLights runs again.
	/// </summary>
	public FactoryBuilderMapObject Factory;

	/// <summary>
	/// Once this is true, CheckRepairActionAvailability returns the cached _repairAvailable, and
	/// clearing it from outside forces a fresh check.
	/// </summary>
	public bool RepairActionChecked;

	private bool _repairAvailable;

	/// <summary>
	/// The handler is attached to the new GameObject's observer before the base runs, and the
	/// lights are then set on that same GameObject.
	/// </summary>
	protected override void GameObjectChanged()
	{
		if (this.GameObject != null)
		{
			RendererVisibilityObserver x = this.GameObject.GetComponentInChildren<RendererVisibilityObserver>();
			if (x != null)
			{
				x.VisibleChanged += this.VisibilityChangedHanler;
			}
		}
		base.GameObjectChanged();
		this.SetLights();
	}

	public void SetLights()
	{
		if (this.GameObject != null && this.Factory != null)
		{
			SpacePortViewController component = this.GameObject.GetComponent<SpacePortViewController>();
			if (component != null)
			{
				component.LightColor = this.Factory.GetIndicatorColor();
			}
		}
	}

	/// <summary>
	/// This mirrors the subscription in GameObjectChanged, so the outgoing GameObject's observer
	/// stops calling into this base.
	/// </summary>
	protected override void BeforeGameObjectChanged()
	{
		if (this.GameObject != null)
		{
			RendererVisibilityObserver x = this.GameObject.GetComponentInChildren<RendererVisibilityObserver>();
			if (x != null)
			{
				x.VisibleChanged -= this.VisibilityChangedHanler;
			}
		}
	}

	public void VisibilityChangedHanler(bool visible)
	{
		if (visible)
		{
			this.EnableUnits();
		}
		else
		{
			this.DisableUnits();
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.MilitaryBase;
	}

	public void DisableUnits()
	{
		this.ChangeEnabledUnits(false);
	}

	public void EnableUnits()
	{
		this.ChangeEnabledUnits(true);
	}

	/// <summary>
	/// Toggles each unit's GameObject with SetActive, so hidden units stay in the list and reappear
	/// unchanged.
	/// </summary>
	private void ChangeEnabledUnits(bool enabled)
	{
		foreach (MapObject mapObject in this.Units)
		{
			if (mapObject.GameObject != null)
			{
				mapObject.GameObject.SetActive(enabled);
			}
		}
	}

	public override void Clear()
	{
		// The order is to unsubscribe, then re-enable, then empty the list, so no unit is left
		// inactive after the base lets go of it.
		this.BeforeGameObjectChanged();
		this.EnableUnits();
		this.Units.Clear();
		base.Clear();
	}

	public override void UpdateHintBubble()
	{
		// Class 60100 uses the full check and class 60200 uses the repair check; in both cases the
		// base must be unselected, in NormalState or WaitForNormalState, in Builder mode and with
		// a transform. Otherwise any existing bubble goes back to the pool.
		if (((this.Full() && this.ClassId == 60100) || (this.CheckRepairActionAvailability() && this.ClassId == 60200))
			&& !this.Selected && ((this.ObjState is NormalState) || this.ObjState is WaitForNormalState)
			&& MonoSingleton<App>.get.AppState == AppState.Builder && this.ObjectTransform != null)
		{
			if (this._hintBubble == null)
			{
				this._hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", this.GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
			}
			// The pool request can return null, and then the method stops without setting up a
			// bubble.
			if (this._hintBubble == null)
			{
				return;
			}
			base.SetBubbleRotationScript(this._hintBubble, this.BubbleOffset, true, null);
			HintBubble component = this._hintBubble.GetComponent<HintBubble>();
			if (this.ClassId == 60200)
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Repair, string.Empty);
			}
			else
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
			}
		}
		else if (this._hintBubble != null)
		{
			base.ReturnHintBubbleToPool();
		}
	}

	/// <summary>
	/// Runs a RepairAction for this object with the UpgradeTo property, which defaults to 0. An
	/// empty result counts as available, and so does any first error other than the two listed
	/// messages. Classes other than 60200 return false without caching anything.
	/// </summary>
	private bool CheckRepairActionAvailability()
	{
		if (this.RepairActionChecked)
		{
			return this._repairAvailable;
		}
		if (this.ClassId != 60200)
		{
			return false;
		}
		RepairAction repairAction = new RepairAction(this.Code, this.State, this.ObjectId, (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "UpgradeTo", 0));
		string text = repairAction.Execute(true, true, true, true);
		string value = repairAction.ErrorCode(repairAction.GetFirstError());
		if (string.IsNullOrEmpty(text) || (value != "limit has been reached" && value != string.Format("Action {0} is not allowed now", repairAction.ActionName)))
		{
			this._repairAvailable = true;
		}
		else
		{
			this._repairAvailable = false;
		}
		this.RepairActionChecked = true;
		return this._repairAvailable;
	}

	/// <summary>
	/// Looks up this object's factory id, then that factory's limit and unit total; for example, a
	/// limit of 20 and a total of 20 gives true.
	/// </summary>
	private bool Full()
	{
		int factoryId = ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "factory_id");
		int unitLimit = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "limit");
		int unitTotal = ClassSingleton<LibModel>.get.Get("factory_units", factoryId.ToString(), "total");
		return unitTotal >= unitLimit;
	}

	public void UpdateAllUnitsCoords()
	{
		if (this.Units == null)
		{
			return;
		}
		for (int i = 0; i < this.Units.Count; i++)
		{
			Unit unit = this.Units[i] as Unit;
			if (unit == null)
			{
				continue;
			}
			unit.UpdateMilitaryBaseCoords();
		}
	}

	protected override Vector3 GetUpgradeBubblePosition()
	{
		float width = this.Width;
		float height = this.Height;
		float z = 0f;
		if (this.GameObject != null)
		{
			SpaceportHeight component = this.GameObject.GetComponent<SpaceportHeight>();
			if (component != null)
			{
				height = component.Height;
				z = component.OffsetY;
			}
		}
		// The bubble is centred over the width; a SpaceportHeight component changes height and z,
		// but neither is used in the position.
		Vector3 fixedPosition = MapObject.GetFixedPosition(this.Position, this.Width, this.Height);
		// Shifts x by half the width less half a cell, so a width of 4 adds 1.5; y is the fixed
		// bubble height.
		fixedPosition.x += width / 2f - 0.5f;
		fixedPosition.y = MapObject.UPGRADE_BUBBLE_HEIGHT;
		fixedPosition.z += this.BubbleOffset.z;
		return fixedPosition;
	}

	public override void UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
	{
		rallyPosition.y -= this.Height / 2 + this.Height % 2 - 3;
		rallyPosition.x += this.Width / 2 + this.Width % 2;
	}
}

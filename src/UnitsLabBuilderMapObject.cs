/*
 * Builder-mode behavior for a units lab that is linked to a factory: a fixed build-site scale and
 * offset, rally position shifts, the list of producible units, and upgrade state. The view
 * controller is looked up lazily and cached. AfterInstantiate and ResetViewController clear that
 * cache so the next SetWorkState fetches it from the current GameObject. AfterInstantiate also
 * asks the linked Factory to push its work state. CanBeUpgraded caches its result until
 * ResetCanBeUpgraded is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitsLabBuilderMapObject : BuilderMapObject
{
	public static readonly Vector3 UNITS_LAB_BS_LOCAL_SCALE = new Vector3(1.2f, 2f, 1f);

	public FactoryBuilderMapObject Factory;

	/// <summary>
	/// True once a lookup has found a controller; cleared whenever the GameObject may have changed.
	/// </summary>
	private bool m_viewControllerInited;

	private UnitsLabViewController m_viewController;

	private bool? _canBeUpgraded;

	protected override Vector3 GetBSLocalScale()
	{
		return UnitsLabBuilderMapObject.GetBSLocalScaleStatic();
	}

	public static Vector3 GetBSLocalScaleStatic()
	{
		return UnitsLabBuilderMapObject.UNITS_LAB_BS_LOCAL_SCALE;
	}

	public override bool ShouldSkipDeployingBuildsite()
	{
		return true;
	}

	protected override Vector3 GetUpgradeBubblePosition()
	{
		Vector3 upgradeBubblePosition = base.GetUpgradeBubblePosition();
		upgradeBubblePosition.x += 2f;
		return upgradeBubblePosition;
	}

	private void TryInitViewController()
	{
		if (this.m_viewControllerInited)
		{
			return;
		}
		// The flag is set first and then kept only if a controller was found, so a failed lookup
		// is retried on a later call.
		this.m_viewControllerInited = true;
		if (this.GameObject != null)
		{
			this.m_viewController = this.GameObject.GetComponent<UnitsLabViewController>();
		}
		this.m_viewControllerInited = (this.m_viewController != null);
	}

	public override Vector3 DefaultBuildsiteOffset
	{
		get
		{
			return new Vector3(1f, 0f, 0f);
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.m_viewControllerInited = false;
		if (this.Factory != null)
		{
			this.Factory.SetWorkStateForUnitsLabBuilderMapObject();
		}
	}

	public void SetWorkState(bool in_isWork)
	{
		this.TryInitViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetWorkState(in_isWork);
		}
	}

	protected override void ResetViewController()
	{
		this.m_viewControllerInited = false;
		this.m_viewController = null;
	}

	public override void UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
	{
		// For example, Height 3 gives 3/2 + 1 - 2 = 0, so y is unchanged, while Height 5 lowers y
		// by 1. Width 3 moves x right by 2.
		rallyPosition.y -= this.Height / 2 + this.Height % 2 - 2;
		rallyPosition.x += this.Width / 2 + this.Width % 2;
		if (setWithinWalkableBorders)
		{
			MapView.SetPositionWithinWalkableBorders(rallyPosition);
		}
	}

	public string[] GetAvailableUnits()
	{
		if (this.ObjState is BuildingProcessState)
		{
			// While building, the list comes from the config of the UpgradeFrom code, which
			// defaults to this lab's own code. If that config is missing, the lab's own properties
			// are used.
			int code = (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "UpgradeFrom", this.Code);
			Dictionary<string, object> configItemByCode = LibProcessor.GetConfigItemByCode(code);
			if (configItemByCode != null)
			{
				return DictionaryUtils.GetValueOrDefault<string, object>(configItemByCode, "CanBuildClasses", null) as string[];
			}
		}
		// Yields null when CanBuildClasses is absent or is not a string array.
		return DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "CanBuildClasses", null) as string[];
	}

	public override void UpdateRallyPositionForDrone(Int2 rallyPosition)
	{
		// A fixed shift that does not depend on the lab's size.
		rallyPosition.x += 2;
		rallyPosition.y -= 3;
	}

	public bool CanBeUpgraded()
	{
		if (this._canBeUpgraded.HasValue)
		{
			return this._canBeUpgraded.Value;
		}
		// Only the command center upgrade level mismatch error counts as not upgradable; success
		// or any other error leaves the cached answer true.
		UpgradeAction upgradeAction = new UpgradeAction(this.Code, base.State, this.ObjectId);
		string first = upgradeAction.Execute(true, true, true, true);
		this._canBeUpgraded = new bool?(true);
		if (upgradeAction.ErrorCode(upgradeAction.GetFirstError()) == "command center upgrade level mismatch")
		{
			this._canBeUpgraded = new bool?(false);
		}
		return this._canBeUpgraded.Value;
	}

	public void ResetCanBeUpgraded()
	{
		this._canBeUpgraded = null;
	}

	public bool IsUpgraded()
	{
		// Visit mode reads the visited world, and every other mode reads the player's own world.
		Dictionary<string, object> dictionary = ClassSingleton<LibModel>.Get.our_world;
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
		{
			dictionary = ClassSingleton<LibModel>.Get.visit_world;
		}
		bool isUpgraded = false;
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(dictionary, delegate
		{
			// A stored not_upgraded value of 0 means the lab counts as upgraded.
			isUpgraded = (ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), "not_upgraded") == 0);
		});
		return isUpgraded;
	}

	internal override int GetCodeForRendererInfo()
	{
		if (this.IsUpgraded())
		{
			return this.Code;
		}
		// A lab that is not upgraded renders as its UpgradeTo code, or as its own code when
		// UpgradeTo is absent or 0.
		int upgradeTo = (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "UpgradeTo", 0);
		if (upgradeTo == 0)
		{
			return this.Code;
		}
		return upgradeTo;
	}
}

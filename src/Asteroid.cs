/*
 * Handles a map object whose prefab code and spawn position come from its Properties, and which
 * shows a pooled clickable bubble. UpdateAsteroidBubble requests the bubble once.
 * SetupAsteroidBubble then applies parameters from a cached GetAsteroidGUIParamsAction and
 * subscribes to the bubble's click, which is forwarded to OnAsteroidBubbleClickedCallback.
 * Returning the bubble to the pool unsubscribes first. GetAsteroidOnClickAction builds an action
 * from the parameters' "on_click" entry.
 */
using UnityEngine;

public class Asteroid : BuilderMapObject
{
	private bool _asteroidBubbleClickSubscribed;

	private GetAsteroidGUIParamsAction _guiParamsAction;

	public CallbackMapObject OnAsteroidBubbleClickedCallback;

	public Asteroid()
	{
	}

	public override string FindPrefabCode(bool buildingProcessPrefab = false)
	{
		// When "prefab_code" is missing, the code falls back to Code as a string.
		// buildingProcessPrefab is not used.
		return DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "prefab_code", base.Code.ToString()).ToString();
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Asteroid;
	}

	protected override Vector3 GetInstantiatePosition()
	{
		// A missing "coords" entry passes an empty string to ConvertStringToVector.
		string stringToParse = DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "coords", string.Empty).ToString();
		return ConfigConstants.ConvertStringToVector(stringToParse);
	}

	public override ObjectPrefabType GetPrefabType()
	{
		return ObjectPrefabType.Asteroid;
	}

	public override void UpdateNameLevelBubble()
	{
	}

	public override void UpdateProgressBubble()
	{
	}

	public override void UpdateAsteroidBubble()
	{
		// The bubble is requested only when none exists yet and a GameObject is present to
		// position it.
		if (this._asteroidBubble == null && this.GameObject != null)
		{
			Vector3 position = this.GameObject.transform.position;
			this._asteroidBubble = ObjectsPool.instance.request_obj_instance("800100", "1", position, Quaternion.identity, ObjectPrefabType.Bubble);
			if (this._asteroidBubble == null)
			{
				// If the pool returns nothing, setup is skipped and a later call retries.
				return;
			}
			base.SetBubbleRotationScript(this._asteroidBubble, this.BubbleOffset, true, this.GameObject.transform);
			this.SetupAsteroidBubble();
		}
	}

	protected override void ReturnAsteroidBubbleToPool()
	{
		// Unsubscribes while _asteroidBubble still refers to the bubble, so the pooled instance
		// keeps no handler for this asteroid.
		this.UnsubscribeToOnAsteroidBubbleClick();
		base.ReturnAsteroidBubbleToPool();
	}

	private void UnsubscribeToOnAsteroidBubbleClick()
	{
		if (this._asteroidBubble == null)
		{
			return;
		}
		AsteroidBubble component = this._asteroidBubble.GetComponent<AsteroidBubble>();
		if (component == null)
		{
			return;
		}
		component.AvatarButtonClicked -= this.OnAsteroidBubbleClicked;
		// Resetting the flag lets a later SetupAsteroidBubble subscribe again.
		this._asteroidBubbleClickSubscribed = false;
	}

	private void SubscribeToOnAsteroidBubbleClick()
	{
		// The flag stops the handler being added twice when SetupAsteroidBubble runs repeatedly.
		if (this._asteroidBubble == null || this._asteroidBubbleClickSubscribed)
		{
			return;
		}
		AsteroidBubble component = this._asteroidBubble.GetComponent<AsteroidBubble>();
		if (component == null)
		{
			return;
		}
		component.AvatarButtonClicked += this.OnAsteroidBubbleClicked;
		this._asteroidBubbleClickSubscribed = true;
	}

	public void SetupAsteroidBubble()
	{
		if (this._asteroidBubble == null)
		{
			return;
		}
		this.InitGuiParamsAction();
		AsteroidBubble component = this._asteroidBubble.GetComponent<AsteroidBubble>();
		if (component == null)
		{
			return;
		}
		component.ApplyParams(this._guiParamsAction.Parameters);
		this.SubscribeToOnAsteroidBubbleClick();
	}

	private void InitGuiParamsAction()
	{
		if (this._guiParamsAction == null)
		{
			// The action is created and executed only once, using Code, State and ObjectId as they
			// are at that moment. Later calls reuse its Parameters.
			this._guiParamsAction = new GetAsteroidGUIParamsAction(base.Code, this.State, this.ObjectId);
			this._guiParamsAction.Execute(true, true, true, true);
		}
	}

	protected override void OnSelectedChanged()
	{
		if (this._asteroidBubble == null)
		{
			return;
		}
		AsteroidBubble component = this._asteroidBubble.GetComponent<AsteroidBubble>();
		if (component == null)
		{
			return;
		}
		component.Selected = this.Selected;
	}

	private void OnAsteroidBubbleClicked()
	{
		if (this.OnAsteroidBubbleClickedCallback != null)
		{
			// Passes this asteroid so one callback can serve many asteroids.
			this.OnAsteroidBubbleClickedCallback(this);
		}
	}

	public ActionBase GetAsteroidOnClickAction()
	{
		this.InitGuiParamsAction();
		// An empty or missing "on_click" entry yields null, so callers must handle a null result.
		string onClick = DictionaryUtils.GetValueOrDefault<string, object>(this._guiParamsAction.Parameters, "on_click", string.Empty).ToString();
		if (string.IsNullOrEmpty(onClick))
		{
			return null;
		}
		return new BasicAction(base.Code, this.ObjectId, this.State, this._guiParamsAction.Parameters, onClick);
	}
}

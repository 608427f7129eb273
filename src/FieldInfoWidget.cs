/*
 * Shows a name, a counter value and an optional icon for a FieldInfoData. The icon appears only
 * when its id is in IconsMapping and the mapped sprite is found in the application's atlases.
 */
using UnityEngine;
using PureGUI;

public class FieldInfoWidget : MonoBehaviour
{
	public PureFXFLabelWidget Label;
	public PureFXFLabelWidget Counter;
	public PureSprite Icon;

	[HideInInspector]
	public bool busy;

	private PureWidget _widget;

	public PureWidget Widget
	{
		get
		{
			// The PureWidget on this object is looked up on first access and cached after that.
			if (_widget == null)
			{
				_widget = this.gameObject.GetComponent<PureWidget>();
			}
			return _widget;
		}
	}

	public void Refresh(FieldInfoData data)
	{
		Label.TextWithColor = data.GetName();
		Counter.TextWithColor = data.CounterValue;
		SetupIcon(data);
	}

	private void SetupIcon(FieldInfoData data)
	{
		// Hidden first, so a failed mapping or atlas lookup leaves no stale icon.
		Icon.Active = false;

		if (!GlobalConstants.FieldInfoConstants.IconsMapping.ContainsKey(data.Icon))
		{
			return;
		}

		exAtlas servicingAtlas;
		int spriteIndex;

		if (MonoSingleton<App>.Get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(GlobalConstants.FieldInfoConstants.IconsMapping[data.Icon], out servicingAtlas, out spriteIndex))
		{
			Icon.NormalState.Sprite.SetSprite(servicingAtlas, spriteIndex);
			Icon.Active = true;
		}
	}
}

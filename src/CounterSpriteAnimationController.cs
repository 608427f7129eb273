/*
 * Spawns a counter animation from a prefab at a given position, fills its elements with counter
 * text, a font style or an atlas icon, and starts it. When the animation reports completion,
 * whether it finished normally or was stopped, the spawned object is destroyed and the caller's
 * callback receives the userTokenData from that same call.
 */
using System;
using PureGUI;
using UnityEngine;

public class CounterSpriteAnimationController : MonoSingleton<CounterSpriteAnimationController>
{
	#region Editor

	private object[] _userTokenData;

	#endregion

	public void SetupAndStart(CounterSpriteAnimation prefab, Vector3 position, Action<object[]> cb = null, 
		string counterValue = null, string iconInAtlasId = null, exSpriteFontStyle fontStyle = null, object[] userTokenData = null)
	{
		if (prefab == null)
		{ return; }

		// The clone is created with the all-zero quaternion from new Quaternion(), and its widget
		// position is then set explicitly by SetPosition.
		GameObject effects = (GameObject)Instantiate(prefab.gameObject, position, new Quaternion());
		SetPosition(position, effects);
		
		CounterSpriteAnimation source = effects.GetComponent<CounterSpriteAnimation>();
		SetStylesAndData(source, counterValue, fontStyle, iconInAtlasId);

		// The latest data is also kept in a single field; each callback receives the data of its
		// own call.
		_userTokenData = userTokenData;

		source.StartAnimation((sender, res) =>
			{
				Destroy(sender.gameObject);

				if (cb != null)
				{
					cb(userTokenData);
				}
			});
	}

	private void SetPosition(Vector3 position, GameObject obj)
	{
		PureWidget pureWidget = obj.GetComponent<PureWidget>();
		pureWidget.Transform.X = position.x;
		// Y is negated. For example, a position of (100, 50) gives widget X = 100 and Y = -50.
		pureWidget.Transform.Y = -position.y;
		pureWidget.Transform.UpdateTransform();
	}

	private void SetStylesAndData(CounterSpriteAnimation source, string counterValue, exSpriteFontStyle fontStyle, string iconInAtlasId)
	{
		if (source == null || 
			source.Animations == null || source.Animations.Length == 0)
		{ return; }

		// When all three inputs are empty, nothing is applied and the prefab keeps its own
		// content.
		if (fontStyle == null && string.IsNullOrEmpty(iconInAtlasId) && string.IsNullOrEmpty(counterValue))
		{ return; }

		PureSprite text = null;
		PureFXFLabelWidget label = null;

		for (int i = 0; i < source.Animations.Length; ++i)
		{			
			AnimationCurves curve = source.Animations[i];
			// A PureSprite gets the counter text if it has a font, and otherwise gets the atlas
			// icon. A label is looked up only when there is no PureSprite.
			text = curve.GetComponent<PureSprite>();
			if (text == null)
			{ label = curve.GetComponent<PureFXFLabelWidget>(); }

			if (text != null)
			{
				if (text.Font != null)
				{
					text.Text = counterValue;
					if (fontStyle != null)
					{ text.Font.fontStyle = fontStyle; }
				}
				else if (!string.IsNullOrEmpty(iconInAtlasId) && text.NormalState != null && text.NormalState.Sprite != null)
				{
					FormUtility.SetImageFromAtlas(text.NormalState.Sprite, iconInAtlasId);
				}
			}
			else
			if (label != null)
			{
				label.TextWithColor = counterValue;
				// Unlike the sprite branch, the label takes fontStyle even when it is null.
				label.FontStyle = fontStyle;
			}
		}
	}
}

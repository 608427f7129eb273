/*
 * Shows a hero bubble with an icon and an arrow border tinted by hero type, then chains three
 * animation clips. Setup chooses an atlas icon by class id and a tint through
 * GlobalConstants.HeroClassToHeroType. Show activates the root and plays the pointer clip; its
 * completion callback plays the up-move clip, whose callback plays the idle clip. OnEnable always
 * sets up class 6000.
 */
using UnityEngine;
using PureGUI;
using System.Collections.Generic;

public class HeroControlBubble : MonoBehaviour
{
	public PureWidget Root;
	public string PointerAnimationId;
	public string UpMoveAnimationId;
	public string IddleAnimationId;
	public PureSprite HeroIcon;
	public PureSprite Border;
	public PureSprite LeftArrow;
	public PureSprite TopArrow;
	public PureSprite RightArrow;
	public PureSprite DownArrow;
	public PureSprite BigArrow;

	/// <summary>
	/// Only these two class ids have icon names. For any other id, SetImageFromAtlas is given
	/// whatever GetValueOrDefault returns, and the icon stays hidden if that call reports failure.
	/// </summary>
	private Dictionary<int, string> _heroIconIdList = new Dictionary<int, string>()
	{
		{ 6000, "icon_beacon_hero_atlas"} ,
		{ 6100, "icon_beacon_hero_raynor"} ,
	};

	private Dictionary<GlobalConstants.HeroType, Color> _heroColors = new Dictionary<GlobalConstants.HeroType, Color>()
	{
		{ GlobalConstants.HeroType.Tank,	 new Color(0.96f, 0.77f, 0.00f) }  ,
		{ GlobalConstants.HeroType.Damager,  new Color(0.00f, 0.72f, 0.96f) }  ,
	};

	void OnEnable()
	{
		Setup(6000);
		Show();
	}

	public void Setup(int classId)
	{
		// Hidden first so a failed atlas lookup leaves the icon off rather than showing a stale
		// sprite.
		HeroIcon.Active = false;
		if (FormUtility.SetImageFromAtlas(HeroIcon.NormalState.Sprite, _heroIconIdList.GetValueOrDefault(classId)))
		{
			HeroIcon.Active = true;
		}

		SetupColor(classId);
	}

	public void SetupAndShow(int classId)
	{
		Setup(classId);
		Show();
	}

	private void SetupColor(int classId)
	{
		Color c = GetColor(classId);
		SetupColorToSprite(Border, c);
		SetupColorToSprite(LeftArrow, c);
		SetupColorToSprite(TopArrow, c);
		SetupColorToSprite(RightArrow, c);
		SetupColorToSprite(DownArrow, c);
		SetupColorToSprite(BigArrow, c);
	}

	private Color GetColor(int classId)
	{
		// White is the fallback when the class has no hero type, or the type has no entry in
		// _heroColors (any type other than Tank or Damager).
		Color result = Color.white;

		if (!GlobalConstants.HeroClassToHeroType.ContainsKey(classId))
			return result;

		GlobalConstants.HeroType type = GlobalConstants.HeroClassToHeroType[classId];

		if (!_heroColors.ContainsKey(type))
			return result;

		return _heroColors[type];
	}

	private void SetupColorToSprite(PureSprite target, Color c)
	{
		if (target == null)
			return;

		// A sprite tile, when present, takes the color. The plain sprite is tinted only when there
		// is no tile.
		exSpriteTile spriteTile = target.NormalState.SpriteTile;
		if (spriteTile != null) 
		{
			spriteTile.color = c;
		}
		else
		{
			exSprite sprite = target.NormalState.Sprite;
			if (sprite != null)
			{
				sprite.color = c;
			}
		}
	}

	public void Show()
	{
		Root.Active = true;
		animation.Play(PointerAnimationId);
	}

	public void Hide()
	{
		// The animation is stopped before the root is deactivated, so no completion callback
		// chains into the next clip while the bubble is hidden.
		animation.Stop();
		Root.Active = false;
	}

	// animation callbacks
	public void PointerAnimationCompleted()
	{
		// Chains the clips: pointer, then up-move, then idle. The idle callback does nothing, so
		// the chain ends there.
		animation.Play(UpMoveAnimationId);
	}

	public void UpMoveAnimationCompleted()
	{
		animation.Play(IddleAnimationId);
	}

	public void IddleAnimationCompleted()
	{

	}
}

/*
 * Draws a health bar by scaling a sprite's width by the health fraction and colouring it. Heroes
 * (level above 0) use the gradient sprite and a level counter, with separate colours for the
 * player's own hero and others. Units fade from green through yellow to red as health falls. Other
 * bars keep the objects colour, and forceColor overrides every case. The class also attaches at
 * most one badge widget beside the bar.
 */
using UnityEngine;
using PureGUI;

public class HitpointsBubble : MonoBehaviour
{
	private const float YELLOW_PART = 0.5f;
	private const float RED_PART = 0.1f;
	private const float MAX_COLOR = 1f;

	public PureSprite ProgressSprite;
	public PureSprite ProgressSpriteGradient;
	public PureWidget HeroLevelGroup;
	public PureFXFLabelWidget HeroLevelCounter;
	private float? _progressSpriteInitialWidth = null;

	private Color color;

	private PureWidget m_badgeWidget;
	public Vector2 m_badgeOffset;

	public void UpdateProgress(float part, bool is_unit, int heroLevel = 0, bool myHero = false, Color? forceColor = null)
	{
		// The width is captured on the first call, so every later width is scaled from this
		// original width.
		if (_progressSpriteInitialWidth == null)
			_progressSpriteInitialWidth = ProgressSprite.Transform.Width;

		ProgressSprite.Active = false;
		ProgressSpriteGradient.Active = false;

		PureSprite sprite = heroLevel > 0 ? ProgressSpriteGradient : ProgressSprite;

		sprite.Active = true;

		sprite.Color = GlobalConstants.HitpointsBubbleColors.ObjectsSpriteColor;
		
		HeroLevelGroup.Active = heroLevel > 0;
		HeroLevelCounter.TextWithColor = heroLevel.ToString();


		if (forceColor.HasValue)
		{
			sprite.Color = forceColor.Value;
		}
		else
		if (heroLevel > 0)
		{
			sprite.Color = myHero ? GlobalConstants.HitpointsBubbleColors.MyHeroSpriteColor : GlobalConstants.HitpointsBubbleColors.NotMyHeroSpriteColor; 
		}
		else
		if (is_unit)
		{
			sprite.Color = GlobalConstants.HitpointsBubbleColors.UnitsSpriteColor;

			// Above half health, green stays full and red rises as part falls. For part 0.75:
			// toMax is 0.25, maxRelative is 0.5, and red is 0.5, a yellow-green.
			if (part > YELLOW_PART)
			{
				float toMax = part - YELLOW_PART;
				float maxRelative = toMax / YELLOW_PART;
				float mid = (1f - maxRelative);

				color.r = mid;
				color.g = MAX_COLOR;
				color.b = 0f;
				color.a = MAX_COLOR;

				sprite.Color = color;
			}
			else
				if (part > RED_PART)
				{
					float toZeroY = part - RED_PART;
					float toZeroRelative = toZeroY / (YELLOW_PART - RED_PART);

					color.r = MAX_COLOR;
					color.g = toZeroRelative;
					color.b = 0f;
					color.a = MAX_COLOR;

					sprite.Color = color;
				}
				else
				{
					// At or below 0.1 the bar is plain red.
					sprite.Color = Color.red;
				}
		}


		// part is not clamped here. With a 100 px initial width, part 0.3 gives a 30 px bar.
		sprite.Transform.Width = _progressSpriteInitialWidth.Value * part;
		sprite.Transform.UpdateTransform();
	}

	public void AddBadgeSubwidget(SyncData.Badge in_badge)
	{
		// Only one badge can exist; further calls are ignored until RemoveBadgeSubwidget clears
		// the field.
		if (m_badgeWidget != null)
		{
			return;
		}
		m_badgeWidget = BadgeWidgetHelper.GetRTTSpriteBageWidgetWithPlate(in_badge);
		m_badgeWidget.Transform.Parent = ProgressSprite.Transform.Parent;
		m_badgeWidget.Transform.PositionXY = m_badgeOffset;
	}
	
	public void RemoveBadgeSubwidget()
	{
		if (m_badgeWidget != null)
		{
			// Destroys the badge's GameObject and clears the reference, so AddBadgeSubwidget can
			// attach a new one.
			Destroy(m_badgeWidget.gameObject);
			m_badgeWidget = null;
		}
	}
}

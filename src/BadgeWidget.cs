/*
 * Draws a squad badge from two child sprites, a back plate and an image, each tinted with a colour
 * from the badge data and textured by name. InitWithBadge stores the badge and creates missing
 * sprites, so it has to run before the scaling and greyscale calls, which use those sprites and
 * the stored colours. SyncWithSprite lets the badge take the place of another sprite in the
 * hierarchy.
 */
using UnityEngine;

using PureGUI;

[System.Serializable, AddComponentMenu("PureGUI/Widgets/BadgeWidget")]
public class BadgeWidget : PureWidget
{

	public SyncData.Badge Badge;
	public PureSprite BackSprite;
	public PureSprite ImageSprite;

	/// <summary>
	/// Percent becomes a uniform scale: 150 gives 1.5 on both axes for both sprites, and Commit
	/// applies the change.
	/// </summary>
	public void SetScale(int percent)
	{
        float value = percent / 100.0f;
        var vectorScale = new Vector2(value, value);
BackSprite.Sprite.NormalState.Sprite.scale = vectorScale;
ImageSprite.Sprite.NormalState.Sprite.scale = vectorScale;

		BackSprite.Sprite.NormalState.Sprite.Commit ();
		ImageSprite.Sprite.NormalState.Sprite.Commit ();
	}

    /// <summary>
    /// Uses the first factor when the back plate is visible, meaning a two-sprite badge, and the
    /// second when only the image is shown.
    /// </summary>
    public void SetScale(int in_scaleFactorForDblSpriteBage, int in_scaleFactorForSingleSpriteBage)
    {
        if (BackSprite.Active)
        {
            SetScale(in_scaleFactorForDblSpriteBage);
        }
        else
        {
            SetScale(in_scaleFactorForSingleSpriteBage);
        }
    }

    /// <summary>
    /// Colours are recomputed from the stored badge on every call, so turning greyscale off brings
    /// back the original tints.
    /// </summary>
    public override void SetGrayscalesValueForStates(bool in_grayscaleEnable)
    {
        if (ImageSprite != null)
        {
            Color currentColor = BadgeGenerator.GetColorFromInt(Badge.image_color);
            if (in_grayscaleEnable)
            {
                currentColor = BadgeWidgetHelper.GetGreyscaleColorFromAnother(currentColor);
            }
            ImageSprite.Color = currentColor;
        }
        
        if (BackSprite != null)
        {
            Color currentColor = BadgeGenerator.GetColorFromInt(Badge.back_color);
            if (in_grayscaleEnable)
            {
                currentColor = BadgeWidgetHelper.GetGreyscaleColorFromAnother(currentColor);
            }
            BackSprite.Color = currentColor;
        }
    }
	
	/// <summary>
	/// A null badge hides both sprites and stops. Otherwise each sprite is shown only when its name
	/// is non-empty and its texture is found; only the back plate also gets the overlay material.
	/// </summary>
	public void InitWithBadge(SyncData.Badge badge)
	{
		this.Badge = badge;

		if (BackSprite == null) 
		{
			// Missing sprites are created as children at depths 0 and 20, so the two plates stack
			// in a fixed order.
			BackSprite = CreateChildSprite("BackSpritePlate", 0);
		}
		if (ImageSprite == null)
		{
            ImageSprite = CreateChildSprite("ImageSpritePlate", 20);
		}
		
		BackSprite.Active = badge == null ? false : true;
		ImageSprite.Active = badge == null ? false : true;

		if (badge == null)
		{
			return;
		}


        BackSprite.Active = !string.IsNullOrEmpty(badge.back);
        ImageSprite.Active = !string.IsNullOrEmpty(badge.image);

        if (!string.IsNullOrEmpty(badge.back))
        {
            var currentColor = BadgeGenerator.GetColorFromInt(badge.back_color);
            BackSprite.Sprite.NormalState.Color = currentColor;

            var texture = BadgeWidgetHelper.SafeGetTexture(badge.back, true);
            BackSprite.Active = (texture != null);
            BadgeWidgetHelper.SetCustomTextureToSpriteResize(BackSprite.Sprite.NormalState, texture, 1.0f);
            BadgeWidgetHelper.SetCustomOverlayMaterial(BackSprite.Sprite.NormalState);
        }

        if (!string.IsNullOrEmpty(badge.image))
        {
            ImageSprite.Sprite.NormalState.Color = BadgeGenerator.GetColorFromInt(badge.image_color);

            var texture = BadgeWidgetHelper.SafeGetTexture(badge.image, false);
            ImageSprite.Active = (texture != null);
            BadgeWidgetHelper.SetCustomTextureToSpriteResize(ImageSprite.Sprite.NormalState, texture, 1.0f);
        }
	}

	PureSprite CreateChildSprite (string in_name, int in_depth)
	{
		PureSprite childSprite = null;
		
		childSprite = (new GameObject (in_name)).AddComponent<PureSprite>();
		childSprite.transform.parent = transform;
		childSprite.transform.localPosition = Vector3.zero;
		childSprite.Transform.Depth = in_depth; 
		
		return childSprite;
	}

	/// <summary>
	/// Moves the badge under the given sprite's parent with the same depth and layer; a sprite
	/// without a parent leaves the badge unchanged.
	/// </summary>
	public void SyncWithSprite (PureSprite in_sprite)
	{
		if (in_sprite != null)
		{
			if (in_sprite.Transform.Parent != null)
			{
				Transform.Parent = in_sprite.Transform.Parent;
				Transform.Depth = in_sprite.Transform.Depth;
                FormUtility.SetLayer(in_sprite.gameObject.layer, this.gameObject);
			}
		}
	}

    /// <summary>
    /// Finds the scale that fits the combined size of the image and, when visible, the back plate
    /// inside the given size while keeping its aspect ratio. With sprites 100x50 and a 300x100
    /// target, ratio 2 &lt; 3, so 100 / 50 = 2; with a 120x120 target, 120 / 100 = 1.2.
    /// </summary>
    private float GetScaleFactorForDimansion(Vector2 in_dimension)
    {
        Vector2 summarySpritesDimansion = new Vector2(ImageSprite.NormalState.Sprite.width, ImageSprite.NormalState.Sprite.height);
        if (BackSprite.Active == true)
        {
            summarySpritesDimansion.x = Mathf.Max(summarySpritesDimansion.x, BackSprite.NormalState.Sprite.width);
            summarySpritesDimansion.y = Mathf.Max(summarySpritesDimansion.y, BackSprite.NormalState.Sprite.height);
        }

        float defaultSpriteDimansionPropotion = summarySpritesDimansion.x / summarySpritesDimansion.y;
        float inDimansionPropotion = in_dimension.x / in_dimension.y;
        float result = 1.0f;

        if (defaultSpriteDimansionPropotion < inDimansionPropotion)
        {
            result = in_dimension.y / summarySpritesDimansion.y;    
        }
        else
        {
            result = in_dimension.x / summarySpritesDimansion.x;
        }

        return (result);
    }
}

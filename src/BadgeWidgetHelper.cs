/*
 * Builds badge images for the GUI, using a texture-holder prefab component and an overlay shader
 * that are loaded together on first access and then kept in static fields.
 * GetRTTSpriteBageWidgetWithPlate renders a badge widget with a back plate into a texture once per
 * badge, keeps the RenderedToTextureObject in a static dictionary, and hands out a new sprite that
 * shows the cached texture. A lost-device restore handler stays subscribed while that dictionary
 * has entries and is removed when ClearRTTObject empties it. Other helpers look up badge textures
 * by name, build plain icon sprites and derive greyscale colours.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class BadgeWidgetHelper
{	
	const string BADGE_TEXTURE_HOLDER_PREFAB_NAME = "GUI_BadgeTextureHolder";
	static BadgeTextureHolder m_textureHolder;
	static Shader OverlayShader;

	static string BADGE_WIDGET_BACK_PLATE_NAME = 	"back_unit_perk";

	/// <summary>
	/// Sets the sprite's size to the texture's pixel size times in_scale, so a 128x64 texture at
	/// 0.75 becomes 96x48. Commit applies the change. The method does nothing when the state or the
	/// texture is null.
	/// </summary>
	public static void SetCustomTextureToSpriteResize(PureGUI.PureState state, Texture texture, float in_scale = 1.0f)
	{
		if (texture == null || state == null)
            return;

	    state.Sprite.SetTexture(texture);
        state.Sprite.Size = new Vector2(texture.width,texture.height)*in_scale;

	    state.SpriteBase.Commit();
	}

	/// <summary>
	/// Each badge passed to GetRTTSpriteBageWidgetWithPlate gets one render-to-texture object here,
	/// and it stays until ClearRTTObject removes it.
	/// </summary>
	static Dictionary<SyncData.Badge, RenderedToTextureObject> BadgeRTTDictionary = new Dictionary<SyncData.Badge, RenderedToTextureObject>();


	
	
	static bool m_firstSetupDone = false;

	static void TryFirstSetupForAllBadges()
	{
		if(!m_firstSetupDone)
		{
			// The flag is set before loading, so a missing prefab or shader is not looked up
			// again; the getters then keep returning null.
			m_firstSetupDone = true;
			GameObject prefabBadgeTextureHolder = ResourcesManager.FindPrefabForOtherObj(BADGE_TEXTURE_HOLDER_PREFAB_NAME);
			if(prefabBadgeTextureHolder)
			{
				m_textureHolder = prefabBadgeTextureHolder.GetComponent<BadgeTextureHolder>();
			}

			OverlayShader = Shader.Find("ex2D/Alpha_Blended_Overlay_FX_Games______");
		}
	}

	public static BadgeTextureHolder GetBadgeTextureHolder()
	{
		TryFirstSetupForAllBadges();

		return m_textureHolder;
	}

	public static Shader GetOverlayShader()
	{
		TryFirstSetupForAllBadges();

		return OverlayShader;
	}

	public static void SetCustomOverlayMaterial(PureGUI.PureState state)
	{
		if (state != null && state.renderer != null)
		{
			var material = state.renderer.material;
			if (material != null)
			{
				material.shader = GetOverlayShader();
			}
		}
	}

	/// <summary>
	/// Returns null when the holder is missing, when the chosen array is null or empty, or when no
	/// texture has that name. Array.Find returns the first texture whose name matches.
	/// </summary>
	public static Texture2D SafeGetTexture(string imageName, bool back)
	{
		var badgeTextureHolder = GetBadgeTextureHolder();
		if (badgeTextureHolder == null)
		{
			return null;
		}

		Texture2D[] textures = (back)
			? badgeTextureHolder.BackTextureArray
			: badgeTextureHolder.FrontTextureArray;

		Texture2D result = null;
		if (textures != null && textures.Length > 0)
		{
			result = System.Array.Find(textures, t => t.name == imageName);
		}
		
		return result;
	}

	/// <summary>
	/// Subscribed to RestoreAfterLostDevice while any badge is cached. Each cached object then
	/// rebuilds its image through the callback that was set when it was created.
	/// </summary>
	public static void RestoreRTTForAllBadges()
	{
		foreach (var rtt in BadgeRTTDictionary)
		{
			rtt.Value.RestoreRTTAndDestroyRenderedObject();
		}
	}


	/// <summary>
	/// Releases the texture before dropping the entry. Removing the last entry unsubscribes the
	/// restore handler, which mirrors the subscription made when the first entry is added.
	/// </summary>
	public static void ClearRTTObject(SyncData.Badge in_badge)
	{
		if(BadgeRTTDictionary.ContainsKey(in_badge))
		{
			RenderedToTextureObject rtt = BadgeRTTDictionary[in_badge];
			rtt.ReleaseRTT();
			BadgeRTTDictionary.Remove(in_badge);

			if(BadgeRTTDictionary.Count == 0)
			{
				SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice -= RestoreRTTForAllBadges;
			}
		}
	}

	public static PureGUI.PureWidget GetRTTSpriteBageWidgetWithPlate(SyncData.Badge in_badge)
	{
		Texture rtt = null;

		// получаем rtt
		if(BadgeRTTDictionary.ContainsKey(in_badge))
		{
			RenderedToTextureObject rttObject = BadgeRTTDictionary[in_badge];
			rtt = rttObject.GetRTT();
		}
		else  // создаем
		{
			// Subscribing only when the first entry is added keeps the handler registered once,
			// however many badges are cached.
			if(BadgeRTTDictionary.Count == 0)
			{
				SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice += RestoreRTTForAllBadges;
			}

			RenderedToTextureObject rttObject = new RenderedToTextureObject();
			BadgeRTTDictionary.Add(in_badge, rttObject);

			// The callback rebuilds the same widget, so the object can render its texture again
			// after a device loss.
			RestoreGameObjectCallback restoreCallback = delegate()
			{
				return CreateBageWidgetWithPlate(in_badge);
			};
			
			rttObject.SetRestoreCallback(restoreCallback);
			rttObject.SetRTT_POT_Type(RTT_POT_RENDER_TYPE.POT_TEXTURE_OBJECT_PERFECT_PIXEL);

			// The widget exists only to be rendered; it is destroyed once the texture is captured,
			// and the texture stays with rttObject.
			GameObject gobj = CreateBageWidgetWithPlate(in_badge);
			rttObject.RenderGameObjectToTexture(gobj);
			rtt = rttObject.GetRTT();

			UnityEngine.Object.DestroyObject(gobj);
		}



		// Every call makes a new sprite GameObject, even when the texture was cached, so each
		// caller owns and must dispose of its own sprite.
		PureGUI.PureSprite rttSprite = new GameObject("_RTTSpriteBageWidgetWithPlate(generated)").AddComponent<PureGUI.PureSprite>();


		rttSprite.transform.localPosition = Vector3.zero;
		float scale_const = 0.75f;
	    SetCustomTextureToSpriteResize(rttSprite.NormalState, rtt, scale_const);


		return rttSprite;
	}

	static GameObject CreateBageWidgetWithPlate(SyncData.Badge in_badge)
	{
		BadgeWidget bw = new GameObject("_SquadBadgeForRTT(generated)").AddComponent<BadgeWidget>();
		bw.InitWithBadge(in_badge);

		// A badge with no back image uses the icon-only scale; otherwise the full progress scale
		// is used.
		if(string.IsNullOrEmpty(in_badge.back))
		{
			bw.SetScale(ConfigConstants.badge_progress_icon_only_scale);
		}
		else
		{
			bw.SetScale(ConfigConstants.badge_progress_scale);
		}

			{	// create back plate

			exAtlas ans;
			int ai; 
			
			// The plate is added only when the atlas lookup finds its sprite. Depth -10 places it
			// behind the badge's own parts.
			if(MonoSingleton<App>.instance.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas	(BADGE_WIDGET_BACK_PLATE_NAME, out ans, out ai))
			{
				PureGUI.PureSprite plait = new GameObject("_BackPlate").AddComponent<PureGUI.PureSprite>();
				plait.transform.localPosition = Vector3.zero;

				plait.Transform.Parent = bw.Transform;
				plait.Transform.Depth = -10;
				
				plait.NormalState.Sprite.SetSprite(ans, ai);
				plait.NormalState.SpriteBase.Commit();
			}
		}

		return bw.gameObject;
	}

	/// <summary>
	/// Returns null for a null badge. The icon is tinted with the badge's image_color and sized to
	/// the front texture's pixels times scaleFactor.
	/// </summary>
	public static GameObject CreateBadgeIconSprite(SyncData.Badge in_badge, string in_bageObjectName, float scaleFactor)
	{
		GameObject bage = null;
		if(in_badge != null)
		{
			exSprite bageSprite = null;
			bageSprite = new GameObject(in_bageObjectName).AddComponent<exSprite>();
			
			bageSprite.color = BadgeGenerator.GetColorFromInt(in_badge.image_color);
			
			// A missing texture here gives null; the unfinished sprite object is then discarded.
			Texture2D badgeIcond = SafeGetTexture(in_badge.image, false);
			if(badgeIcond == null)
			{
				UnityEngine.Object.DestroyObject(bageSprite.gameObject);
				return null;
			}
			
			bageSprite.SetTexture(badgeIcond);
			bageSprite.Size = new Vector2(badgeIcond.width, badgeIcond.height) * scaleFactor;
			
			bageSprite.Commit();
			
			bage = bageSprite.gameObject;
		}
		
		return bage;
	}

	/// <summary>
	/// Weights red, green and blue by 0.3, 0.59 and 0.11 and keeps the alpha. For example, pure red
	/// (1,0,0) becomes a grey of 0.3 in every channel.
	/// </summary>
	public static Color GetGreyscaleColorFromAnother(Color in_referenceColor)
	{
		Vector3 in_rgb = new Vector3(in_referenceColor.r, in_referenceColor.g, in_referenceColor.b);
		float greyscale = Vector3.Dot(in_rgb,new Vector3(0.3f, 0.59f, 0.11f));
		Color greyscaleColor = new Color(greyscale,greyscale,greyscale,in_referenceColor.a);
		
		return greyscaleColor;
	}
}

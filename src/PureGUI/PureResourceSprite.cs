using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Sprite whose texture is loaded from Resources by path (flags, avatars, inbox images).
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/ResourceSprite")]
	public class PureResourceSprite : PureSprite
	{
		/// <summary>
		/// Set from the device config ("adreno_failure"): on such GPUs the texture is loaded again
		/// every time the sprite is shown, because a texture kept while hidden can come back black.
		/// </summary>
		public static bool AdrenoFailure = false;

		[SerializeField]
		private string resourceUri = string.Empty;

		private string loadedUri;

		/// <summary>
		/// Path under Resources; setting a new one loads that texture into the normal state.
		/// </summary>
		public string ResourceUri
		{
			get
			{
				return resourceUri;
			}
			set
			{
				if (resourceUri != value)
				{
					resourceUri = value;
					if (gameObject.activeInHierarchy)
					{
						ReloadTexture();
					}
				}
			}
		}

		/// <summary>
		/// Loads the texture of ResourceUri again and puts it on the normal state's sprite; an empty
		/// path or a missing texture leaves the sprite as it is.
		/// </summary>
		public void ReloadTexture()
		{
			loadedUri = resourceUri;
			if (string.IsNullOrEmpty(resourceUri))
			{
				return;
			}
			Texture2D texture = Resources.Load(resourceUri, typeof(Texture2D)) as Texture2D;
			if (texture == null)
			{
				Debug.LogWarning("PureResourceSprite: texture not found: " + resourceUri);
				return;
			}
			NormalState.Sprite.SetTexture(texture);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (AdrenoFailure || loadedUri != resourceUri)
			{
				ReloadTexture();
			}
		}
	}
}

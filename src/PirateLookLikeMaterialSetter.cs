/*
 * Switches listed renderers between their own shaders and a dark overlay shader. On first enable
 * it records each renderer's material instance with its original shader; later calls swap shaders
 * on those recorded materials. Disabling the component turns the look off again.
 */
using System.Collections.Generic;
using UnityEngine;

public class PirateLookLikeMaterialSetter : MonoBehaviour
{
	private const string OVERLAY_SHADER_NAME = "FXGL/UnlitMainOverlay(s+4)";

	public Renderer[] RenderArrayToChangeMaterial;

	/// <summary>
	/// Each material's colour is set to this dark grey when the look is enabled.
	/// </summary>
	private static readonly Color PIRATE_DARK_COLOR = new Color(0.3f, 0.3f, 0.3f, 1f);

	private Shader m_overlayShader;

	private bool m_isInit;

	private bool m_pirateLookLikeEnable;

	private Dictionary<Material, Shader> m_normalShaderMap;

	public void OnDisable()
	{
		SetPirateLook(false);
	}

	/// <summary>
	/// Renderer.material returns the same instance on repeat access, so listing one renderer twice
	/// makes Dictionary.Add throw for the duplicate key. Null entries are skipped.
	/// </summary>
	private void TryInit()
	{
		if (m_isInit)
		{
			return;
		}
		m_isInit = true;
		m_overlayShader = Shader.Find("FXGL/UnlitMainOverlay(s+4)");
		m_normalShaderMap = new Dictionary<Material, Shader>();
		for (int i = 0; i < RenderArrayToChangeMaterial.Length; i++)
		{
			Renderer renderer = RenderArrayToChangeMaterial[i];
			if (renderer != null)
			{
				m_normalShaderMap.Add(renderer.material, renderer.material.shader);
			}
		}
	}

	public void SetPirateLook(bool in_enable)
	{
		if (m_pirateLookLikeEnable != in_enable)
		{
			m_pirateLookLikeEnable = in_enable;
			if (m_pirateLookLikeEnable)
			{
				TryInit();
				// If Shader.Find found nothing, the flag still becomes true but no material
				// changes.
				if (m_overlayShader != null)
				{
					foreach (KeyValuePair<Material, Shader> item in m_normalShaderMap)
					{
						item.Key.shader = m_overlayShader;
						item.Key.color = PIRATE_DARK_COLOR;
					}
				}
			}
			else
			{
				// This branch is reached only after an enable has run TryInit, so the map exists.
				// Only shaders are restored, and material colours remain PIRATE_DARK_COLOR.
				foreach (KeyValuePair<Material, Shader> item2 in m_normalShaderMap)
				{
					item2.Key.shader = item2.Value;
				}
			}
		}
	}

	/// <summary>
	/// Only turns the look on, and only when the object has this component.
	/// </summary>
	public static void SetPirateLook(GameObject in_gameObject)
	{
		if (in_gameObject != null)
		{
			PirateLookLikeMaterialSetter component = in_gameObject.GetComponent<PirateLookLikeMaterialSetter>();
			if (component != null)
			{
				component.SetPirateLook(true);
			}
		}
	}
}

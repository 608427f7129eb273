/*
 * Highlights objects by swapping their materials' shader. Materials are collected from a transform
 * tree and switched to a colored shader whose _Color sets the glow strength. Later they are
 * switched to a fixed plain shader. Both shaders and the _Color property ID are looked up lazily
 * when any static property is first read.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectHiglightOnSelect : MonoBehaviour
{
    public const float HIGLIGHT_EPSILON     = 0.01f;
    public const float MAX_HIGLIGHT_VALUE   = 0.6f;
    public const float ATTACK_RATE          = 12.0f;
    public const float RELEASE_RATE         = 2.0f;

    public AnimationCurve HighlightCurve;

    private static Shader _higlightShader;
    private static Shader _shaderForRestore;

    private static int _higlightValueShaderPropID = 0;
    private static bool _higlightResPrepared      = false;
	
	public static int HiglightValueShaderPropID
	{
		get
		{
            TryPrepareHiglightRes();
			return _higlightValueShaderPropID;
		}
	}
	
	public static Shader HiglightShader
	{
		get
		{
            TryPrepareHiglightRes();
			return _higlightShader;
		}
	}
	
	public static Shader ShaderForRestore
	{
		get
		{
            TryPrepareHiglightRes();
			return _shaderForRestore;
		}
	}
	
	public static bool HighlightResourcesPrepared
	{
		get
		{
            TryPrepareHiglightRes();
			return _higlightResPrepared;
		}
	}


    private static void TryPrepareHiglightRes()
    {
        if (!_higlightResPrepared)
        {
            // The flag is set first, then replaced by whether both shaders were found, so a failed
            // lookup leaves it false and the next property access tries again.
            _higlightResPrepared    = true;
			_shaderForRestore       = Shader.Find("FXGL/UnlitMain(s+4)");
			_higlightShader         = Shader.Find("FXGL/UnlitMainColored(s+4)");
			_higlightValueShaderPropID = Shader.PropertyToID("_Color");

            _higlightResPrepared = _higlightShader != null && _shaderForRestore != null;
        }
    }
	
	public static void SetupHighlightColorForShader(List<Material> in_materialsToHighlight, float higlightValue)
	{
		if(in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
		{
			return;
		}
		
		// Multiplying white scales all four channels, alpha included; for example, 0.6 gives (0.6,
		// 0.6, 0.6, 0.6).
		Color higLightBuff = Color.white * higlightValue;
		foreach(Material curMat in in_materialsToHighlight)
		{
			curMat.SetColor(HiglightValueShaderPropID, higLightBuff);
		}
	}

    public static void FindObjectsForHighlight(List<Material> highlightTargets, Transform parentTransform, string targetShadersName)
    {
        // Walks the whole subtree depth-first. The match uses the first shared material's shader
        // name, but the list receives Renderer.material, a per-renderer instance, so later shader
        // and color changes stay off the shared asset.
        Renderer rederer = parentTransform.gameObject.renderer;

        if (rederer != null && parentTransform.gameObject.activeInHierarchy)
        {
            Material parentMaterial = rederer.sharedMaterial;

            if (parentMaterial != null && parentMaterial.shader != null && targetShadersName == parentMaterial.shader.name)
            {
                highlightTargets.Add(rederer.material);
            }
        }

        for (int i = 0; i < parentTransform.childCount; i++)
        {
            FindObjectsForHighlight(highlightTargets, parentTransform.GetChild(i), targetShadersName);
        }
    }

    public static void RestoreInitialShaders(List<Material> in_materialsToHighlight)
    {
        if (in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
        {
            return;
        }

        foreach (Material curMat in in_materialsToHighlight)
        {
            // Every material gets the same restore shader, whatever shader it had before it was
            // collected.
            curMat.shader = ShaderForRestore;
        }
    }

	public static void SetupHighlightShader(List<Material> in_materialsToHighlight)
	{
		if(in_materialsToHighlight == null || in_materialsToHighlight.Count == 0)
		{
			return;
		}
		
		foreach(Material curMat in in_materialsToHighlight)
		{
			curMat.shader = HiglightShader;
		}
	}
}

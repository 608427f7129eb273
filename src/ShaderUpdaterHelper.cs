/*
 * Pushes a public color into one shader property of its renderer's material every frame while
 * UpdateShader is set, in edit mode as well as play mode. Initialize caches the material and
 * property id once; until it succeeds Update does nothing, and each OnEnable tries again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderUpdaterHelper : MonoBehaviour
{
    public string ColorPropertyName;

    public Color CurrentAnimationColorValue;

    private int _shaderColorPropertyId = -1;
    private Material _material;

    public bool UpdateShader;

    private bool _initialized;

    private void OnEnable()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (_initialized)
            return;

        if (this.gameObject.renderer == null)
            return;

        // Reading renderer.material gives this renderer its own material instance, so other
        // objects sharing the original material are not recolored.
        _material = this.gameObject.renderer.material;

        if (_material == null)
            return;

        _shaderColorPropertyId = Shader.PropertyToID(ColorPropertyName);

        if (_shaderColorPropertyId == -1)
            return;

        _initialized = true;
    }

    private void Update()
    {
        if (!_initialized || !UpdateShader)
            return;

        SetColorValue(_shaderColorPropertyId, CurrentAnimationColorValue, _material);
    }

    private void SetColorValue(int propId, Color col, Material mat)
    {
        mat.SetColor(propId, col);
    }
}

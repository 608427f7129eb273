/*
 * Animates two ground circles, an inner and an outer one, by sampling a scale curve and an opacity
 * curve for each on a shared looping clock. Init caches the transforms, the renderer materials and
 * the colour property ID. It also sets the loop length to the latest last-key time among the four
 * curves. OnEnable restores the scales captured during Init and rewinds the clock. Update advances
 * the clock, applies both circles through SetupCircle and wraps back to zero at the end of the
 * loop.
 */
using UnityEngine;

public class GroundCirclesEffect : MonoBehaviour
{
    public GameObject InCircle;
    public GameObject OutCircle;
    private Transform _inCircleTransform;
    private Transform _outCircleTransform;

    public Color InCircleColor = Color.white;
    public Color OutCircleColor = Color.gray;

    public AnimationCurve InCircleScaleCurve;
    public AnimationCurve OutCircleScaleCurve;
    public AnimationCurve InCircleOpacityCurve;
    public AnimationCurve OutCircleOpacityCurve;

    private int _colorShaderPropID = -1;
    private Material _inCircleMaterial;
    private Material _outCircleMaterial;
    private Vector3 _initialInLocalScale = Vector3.zero;
    private Vector3 _initialOutLocalScale = Vector3.zero;
    /// <summary>
    /// Multiplies the output of both scale curves; only UpdateScaleCurveMultiplier changes it.
    /// </summary>
    private float _scaleMultiplier = 1;

    private float _animationTime = 0;
    private float _animCurrentTime = 0;

    void Awake()
    {
        // Unity calls Awake before the first OnEnable, so the cached transforms and initial scales
        // exist when OnEnable first uses them.
        Init();
    }

    void OnEnable()
    {
        _inCircleTransform.localScale = _initialInLocalScale;
        _outCircleTransform.localScale = _initialOutLocalScale;

        _animCurrentTime = 0;
    }

    public void UpdateScaleCurveMultiplier(int size)
    {
        // Sizes above 4 enlarge the circles by half. For example, size 5 turns a curve value of 2
        // into 3, while size 4 keeps it at 2.
        if (size > 4)
        {
            _scaleMultiplier = 1.5f;
        }
        else
        {
            _scaleMultiplier = 1;
        }
    }

    void Update()
    {
        // Clamping to the loop length lets the equality test below match exactly on the final
        // frame.
        _animCurrentTime = Mathf.Clamp(_animCurrentTime + Time.smoothDeltaTime, 0, _animationTime);
        SetupCircle(_animCurrentTime, InCircle, _inCircleTransform, InCircleScaleCurve, InCircleOpacityCurve, InCircleColor, _inCircleMaterial);
        SetupCircle(_animCurrentTime, OutCircle, _outCircleTransform, OutCircleScaleCurve, OutCircleOpacityCurve, OutCircleColor, _outCircleMaterial);

        // The end-of-loop frame is drawn first and then the clock resets. The next frame starts at
        // one smoothDeltaTime, not at zero.
        if (_animCurrentTime == _animationTime)
        {
            _animCurrentTime = 0;
        }
    }

    void SetupCircle(float time, GameObject obj, Transform t, AnimationCurve scaleCurve, AnimationCurve opacityCurve, Color col, Material mat)
    {
        float scale = scaleCurve.Evaluate(time) * _scaleMultiplier;
        // A zero or negative scale counts as collapsed, and then the opacity is not updated, so
        // the material keeps its previous colour. The Y scale always stays 1.
        bool isScaleZero = scale < float.Epsilon;

        t.localScale = new Vector3(scale, 1, scale);

        if (!isScaleZero)
        {
            SetCircleOpacity(col, opacityCurve.Evaluate(time), mat);
        }
    }

    void Init()
    {
        _inCircleTransform = InCircle.transform;
        _outCircleTransform = OutCircle.transform;

        _inCircleMaterial = InCircle.gameObject.renderer.material;
        _outCircleMaterial = OutCircle.gameObject.renderer.material;

        _colorShaderPropID = Shader.PropertyToID("_Color");

        // Each curve must have at least one key, because its last key is read by index. For
        // example, curves ending at 0.8, 1.2, 1.0 and 0.5 seconds give a 1.2 second loop.
        _animationTime = Mathf.Max(new float[] { InCircleScaleCurve[InCircleScaleCurve.length - 1].time, OutCircleScaleCurve[OutCircleScaleCurve.length - 1].time,
                                                 InCircleOpacityCurve[InCircleOpacityCurve.length - 1].time, OutCircleOpacityCurve[OutCircleOpacityCurve.length - 1].time });

        // These scales are read once, before any animation has run, and OnEnable puts them back on
        // every enable.
        _initialInLocalScale = _inCircleTransform.localScale;
        _initialOutLocalScale = _outCircleTransform.localScale;
    }

    void SetCircleOpacity(Color col, float opacity, Material mat)
    {
        // Multiplying the colour also scales its alpha. For example, (0.5, 0.5, 0.5, 1) times 0.4
        // gives (0.2, 0.2, 0.2, 0.4).
        mat.SetColor(_colorShaderPropID, col * opacity);
    }
}

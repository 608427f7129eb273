/*
 * Drives a widget's scale, opacity, position offset and rotation from Unity AnimationCurves,
 * sampled against real time. StartAnimation records the target's starting X/Y and the offset
 * divisors, then wraps the Animate coroutine in a Job whose completion event releases the job and
 * calls the stored callback. Each frame Animate samples every curve through GetAnimationValues and
 * passes the nullable results to the setters, which leave a property untouched when its value is
 * null. The starting position is kept across calls and refreshed only when the target changes, and
 * each offset divisor is computed only while it is still null. The public GetOpacity, GetScale,
 * SetOpacity and SetScaleValue methods let callers read and write the same properties outside an
 * animation.
 */
using System;
using UnityEngine;
using System.Collections;
using PureGUI;
using System.Collections.Generic;

public class AnimationCurves : MonoBehaviour
{
    public AnimationCurve AnimationScaleCurve;
    public AnimationCurve AnimationScaleXCurve;
    public AnimationCurve AnimationScaleYCurve;
    public AnimationCurve AnimationOpacityCurve;

    public AnimationCurve AnimationXOffsetCurve;
    public AnimationCurve AnimationYOffsetCurve;

    public AnimationCurve AnimationRotationEulerAngleXCurve;
    public AnimationCurve AnimationRotationEulerAngleYCurve;
    public AnimationCurve AnimationRotationEulerAngleZCurve;

    /// <summary>
    /// Chooses which key value GetMaxOffsetValueByOffsetType turns into the X divisor; YOffsetType
    /// does the same for Y.
    /// </summary>
    public OffsetType XOffsetType;
    public OffsetType YOffsetType;

    /// <summary>
    /// Displacement applied when the offset curve value equals its divisor; a zero value makes
    /// GetAnimationValues skip that axis's curve entirely.
    /// </summary>
    public float XOffset;
    public float YOffset;
    /// <summary>
    /// Measured with Time.realtimeSinceStartup, so Time.timeScale does not stretch or pause it.
    /// </summary>
    public float StartDelayInSeconds;

    private Job _animationJob;
    private Action _completedCallback;

    public Action<float> GotCurveValueOpacity;
    public Action<float> GotCurveValueScale;

    /// <summary>
    /// Divisors for the offset curves, filled by CheckOffsetsCurvesMaxAbsValues only while null;
    /// once set they are not recomputed for this component.
    /// </summary>
    private float? _maxOffsetXAbsValue;
    private float? _maxOffsetYAbsValue;
    /// <summary>
    /// Base position that offsets are added to, captured by RememberTargetInitialTransformXY.
    /// </summary>
    private float? _targetInitialTransformX;
    private float? _targetInitialTransformY;

    /// <summary>
    /// Curve time that sampling starts from once the delay has passed; for example 0.5 starts every
    /// curve half a second in.
    /// </summary>
    public float CurveTimeOffsetInSeconds;

    public void StartAnimation(PureWidget target, Action cb = null)
    {
        // A null target completes at once: the callback runs synchronously and no job is created.
        if (target == null)
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }

        // Overwriting the callback before releasing the old job means a previous animation's
        // callback is dropped and never invoked.
        _completedCallback = cb;
        ReleaseAnimationJob();

        // The base position must be captured before the new job starts moving the widget; if the
        // same target was interrupted mid-offset, the earlier base is kept rather than its
        // displaced position.
        RememberTargetInitialTransformXY(target);
        CheckOffsetsCurvesMaxAbsValues();

        // AnimationJobCompleted is subscribed so that finishing releases this job and then fires
        // _completedCallback.
        _animationJob = new Job(Animate(target), true);
        _animationJob.jobComplete += AnimationJobCompleted;
    }

    private PureWidget _lastTarget;

    private void RememberTargetInitialTransformXY(PureWidget target)
    {
        // Whether the target has changed decides if the stored base X/Y is replaced or kept.
        bool isNewTarget = _lastTarget != target;
        _lastTarget = target;

        if (!_targetInitialTransformX.HasValue || isNewTarget)
        {
            _targetInitialTransformX = target.Transform.X;
        }

        if (!_targetInitialTransformY.HasValue || isNewTarget)
        {
            _targetInitialTransformY = target.Transform.Y;
        }
    }

    /// <summary>
    /// The Job's bool argument is ignored; completion is handled the same way whatever it reports.
    /// </summary>
    private void AnimationJobCompleted(bool obj)
    {
        ReleaseAnimationJob();

        if (_completedCallback != null)
        {
            _completedCallback();
        }
    }

    public void StopAnimation()
    {
        ReleaseAnimationJob();
    }

    /// <summary>
    /// Unsubscribes before killing, so a killed job cannot reach AnimationJobCompleted and fire the
    /// callback; does nothing when no job is held.
    /// </summary>
    private void ReleaseAnimationJob()
    {
        if (_animationJob != null)
        {
            _animationJob.jobComplete -= AnimationJobCompleted;
            if (_animationJob.running)
            {
                _animationJob.kill();
            }
            _animationJob = null;
        }
    }

    private IEnumerator Animate(PureWidget target)
    {
        if (target == null)
        {
            yield break;
        }

        var time = Time.realtimeSinceStartup;

        // Waits out the start delay one frame at a time; a delay of zero or less falls straight
        // through.
        while(Time.realtimeSinceStartup - time < StartDelayInSeconds)
        {
            yield return null;
        }

        // From here, time is curve time rather than a real-time timestamp.
        time = 0 + CurveTimeOffsetInSeconds;

        PureSprite sprite = target.GetComponent<PureSprite>();
        // The FXF label is looked up only when there is no PureSprite, so a widget with both is
        // treated as a sprite.
        var fxfSprite = sprite == null ? target.GetComponent<PureFXFLabelWidget>() : null;

        float? scale = null,
            scaleX = null,
            scaleY = null,
            opacity = null,
            x = null,
            y = null,
            xEulerAngle = null,
            yEulerAngle = null,
            zEulerAngle = null;

        // Curve time advances by real elapsed time between frames, so the first frame samples
        // exactly at CurveTimeOffsetInSeconds.
        float deltaTime = 0f;
        float lastUpdateTime = Time.realtimeSinceStartup;

        // Continues while at least one curve still has keys at or after the current time; it ends
        // once time passes the last key of the longest curve. That last call reports each curve's
        // final key value, which is applied before the loop ends.
        bool running = true;
        while (running)
        {
            running = GetAnimationValues(time, XOffset, YOffset,
                out scale, out scaleX, out scaleY, out opacity, out x, out y, 
                out xEulerAngle, out yEulerAngle, out zEulerAngle);

            // A uniform scale curve overrides both per-axis curves whenever it yields a value;
            // e.g. scale 1.2 and scaleX 0.5 give 1.2 on both axes.
            SetScaleAndOpacity(target, sprite, fxfSprite,
                scale.HasValue ? scale : scaleX, scale.HasValue ? scale : scaleY, opacity);

            SetOffsets(target, x, y);

            SetRotationEulerAnglesValues(target, xEulerAngle, yEulerAngle, zEulerAngle);

            // Fires only when the opacity curve has keys; on the last pass it receives the curve's
            // final key value.
            if (opacity.HasValue && GotCurveValueOpacity != null)
            {
                GotCurveValueOpacity(opacity.Value);
            }

            // No yield follows the final pass, so the coroutine ends in the same frame the final
            // values are applied.
            if (running)
            {
                yield return null;

                deltaTime = Time.realtimeSinceStartup - lastUpdateTime;
                lastUpdateTime = Time.realtimeSinceStartup;
                time += deltaTime;
            }
        }
    }

    /// <summary>
    /// Only key values are compared, not interpolated peaks between keys; keys -3 and 2 give 3. A
    /// null or empty curve yields null.
    /// </summary>
    private static void GetMaxAbsCurveKeyValue(AnimationCurve curve, out float? maxAbsValue)
    {
        maxAbsValue = null;

        if (curve == null || curve.length == 0)
        {
            return;
        }

        float keyValueAbs;
        for (int i = 0; i < curve.length; i++)
        {
            keyValueAbs = Mathf.Abs(curve[i].value);
            if (!maxAbsValue.HasValue || keyValueAbs > maxAbsValue.Value)
            {
                maxAbsValue = keyValueAbs;
            }
        }
    }

    /// <summary>
    /// A PureSprite gets sprite-aware scale and its own opacity; an FXF label gets transform scale
    /// and text alphas; any other widget gets scale only and opacity is ignored.
    /// </summary>
    private void SetScaleAndOpacity(PureWidget target, PureSprite sprite, PureFXFLabelWidget fxfSprite,
        float? scaleX, float? scaleY, float? opacity)
    {
        if (sprite != null)
        {
            SetScaleValue(sprite, scaleX, scaleY);
            SetOpacityValue(sprite, opacity);
        }
        else if (fxfSprite != null)
        {
            SetScaleValue(target, scaleX, scaleY);
            SetOpacityValue(fxfSprite, opacity);
        }
        else
        {
            SetScaleValue(target, scaleX, scaleY);
        }
    }

    private void SetOffsets(PureWidget target, float? x, float? y)
    {
        bool doSet = false;

        // Both setters run even if the first succeeds, so X and Y are updated in the same frame.
        if (SetOffsetXValue(target, x, XOffset))
        {
            doSet = true;
        }

        if (SetOffsetYValue(target, y, YOffset))
        {
            doSet = true;
        }

        // call UpdateTransform to make form find all dependent widgets and set their transform
        if (doSet)
        {
            target.Transform.UpdateTransform();
        }
    }

    /// <summary>
    /// Returns true while any curve still has keys at or after the current time, which keeps
    /// Animate looping; offset curves are sampled only for a non-zero offset, so a disabled offset
    /// neither moves the widget nor prolongs the animation.
    /// </summary>
    private bool GetAnimationValues(float time, float xOffset, float yOffset,
        out float? scale, out float? scaleX, out float? scaleY, out float? opacity, out float? x, out float? y, 
        out float? xEulerAngle, out float? yEulerAngle, out float? zEulerAngle)
    {
        scale = null;
        scaleX = null;
        scaleY = null;
        opacity = null;
        x = null;
        y = null;
        xEulerAngle = null;
        yEulerAngle = null;
        zEulerAngle = null;

        bool result = false;

        if (GetAnimationValue(time, out scale, AnimationScaleCurve)) { result = true; }
        if (GetAnimationValue(time, out scaleX, AnimationScaleXCurve)) { result = true; }
        if (GetAnimationValue(time, out scaleY, AnimationScaleYCurve)) { result = true; }
        if (GetAnimationValue(time, out opacity, AnimationOpacityCurve)) { result = true; }

        if (GetAnimationValue(time, out xEulerAngle, AnimationRotationEulerAngleXCurve)) { result = true; }
        if (GetAnimationValue(time, out yEulerAngle, AnimationRotationEulerAngleYCurve)) { result = true; }
        if (GetAnimationValue(time, out zEulerAngle, AnimationRotationEulerAngleZCurve)) { result = true; }

        if (xOffset != 0f && GetAnimationValue(time, out x, AnimationXOffsetCurve)) { result = true; }
        if (yOffset != 0f && GetAnimationValue(time, out y, AnimationYOffsetCurve)) { result = true; }

        return result;
    }

    private bool GetAnimationValue(float time, out float? value, AnimationCurve curve)
    {
        // Null signals "leave this property alone" to every setter.
        value = null;

        // Past the last key the curve is treated as finished and reports its final key value, so the
        // final key value is the last value applied.
        if (curve == null || curve.length == 0)
        {
            // A missing or empty curve contributes no value and does not keep the animation
            // running.
            return false;
        }

        if (time > curve[curve.length - 1].time)
        {
            value = curve[curve.length - 1].value;
            return false;
        }

        // Within the curve's range the interpolated value is returned and the curve counts as
        // still active.
        value = curve.Evaluate(time);
        return true;
    }

    /// <summary>
    /// Prefers the sprite's own scale when it has a normal-state sprite, otherwise the transform;
    /// an axis with no value keeps its current scale.
    /// </summary>
    private void SetScaleValue(PureSprite target, float? valueX, float? valueY)
    {
        if (target == null)
        {
            return;
        }

        if (target.NormalState != null && target.NormalState.Sprite != null)
        {
            var scale = target.NormalState.Sprite.scale;
            target.NormalState.Sprite.scale = new Vector2(valueX.HasValue ? valueX.Value : scale.x,
                                                         valueY.HasValue ? valueY.Value : scale.y);
        }
        else
        {
            var localScale = target.transform.localScale;
            target.transform.localScale = new Vector3(valueX.HasValue ? valueX.Value : localScale.x,
                                                      valueY.HasValue ? valueY.Value : localScale.y);
        }
    }

    private void SetScaleValue(PureWidget target, float? valueX, float? valueY)
    {
        if (target == null)
        {
            return;
        }

        var localScale = target.transform.localScale;
        target.transform.localScale = new Vector3(valueX.HasValue ? valueX.Value : localScale.x,
                                                  valueY.HasValue ? valueY.Value : localScale.y);
    }

    /// <summary>
    /// Writes sprite scale only when the widget has a PureSprite component with a normal-state
    /// sprite; otherwise all three components go to the transform.
    /// </summary>
    public void SetScaleValue(PureWidget target, Vector3 value)
    {
        if (target == null)
        {
            return;
        }

        var pureSprite = target.GetComponent<PureSprite>();
        if(pureSprite != null && target.NormalState != null && target.NormalState.Sprite != null)
        {
            target.NormalState.Sprite.scale = new Vector2(value.x, value.y);
            return;
        }

        target.transform.localScale = new Vector3(value.x, value.y, value.z);
    }

    /// <summary>
    /// Text sprites carry opacity on their font; other sprites get the alpha channel of their
    /// colour replaced.
    /// </summary>
    private void SetOpacityValue(PureSprite target, float? value)
    {
        if (target == null || value == null)
        {
            return;
        }

        if (target.Font != null)
        {
            target.Font.opacity = value.Value;
        }
        else
        {
            target.Color = SetAlphaToColor(target.Color, value.Value);
        }
    }

    /// <summary>
    /// Color is a struct, so the changed copy is returned and the caller must assign it back.
    /// </summary>
    private Color SetAlphaToColor(Color source, float alpha)
    {
        var color = source;
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Applies one alpha to all four text colours.
    /// </summary>
    private void SetOpacityValue(PureFXFLabelWidget target, float? value)
    {
        if (target == null || value == null)
        {
            return;
        }

        var fxfText = target.GetFXFText();
        if (fxfText == null)
        {
            return;
        }

        fxfText.FontColorTop = SetAlphaToColor(fxfText.FontColorTop, value.Value);
        fxfText.FontColorBottom = SetAlphaToColor(fxfText.FontColorBottom, value.Value);
        fxfText.OutlineColor = SetAlphaToColor(fxfText.OutlineColor, value.Value);
        fxfText.ShadowColor = SetAlphaToColor(fxfText.ShadowColor, value.Value);
    }

    /// <summary>
    /// Per-channel restore matching GetOpacity's order: x top, y bottom, z outline, w shadow.
    /// </summary>
    private void SetOpacityValue(PureFXFLabelWidget target, Vector4 value)
    {
        if (target == null)
        {
            return;
        }

        var fxfText = target.GetFXFText();
        if (fxfText == null)
        {
            return;
        }

        fxfText.FontColorTop = SetAlphaToColor(fxfText.FontColorTop, value.x);
        fxfText.FontColorBottom = SetAlphaToColor(fxfText.FontColorBottom, value.y);
        fxfText.OutlineColor = SetAlphaToColor(fxfText.OutlineColor, value.z);
        fxfText.ShadowColor = SetAlphaToColor(fxfText.ShadowColor, value.w);
    }

    /// <summary>
    /// X = base X + XOffset * value / divisor; with XOffset 100 and divisor 2, a curve value of 1
    /// gives base + 50 and 2 gives base + 100. A zero divisor is treated as 1; returns false
    /// without writing when there is nothing to apply.
    /// </summary>
    private bool SetOffsetXValue(PureWidget target, float? value, float maxOffsetXValue)
    {
        if (target == null || AnimationXOffsetCurve == null || value == null || maxOffsetXValue == 0 || _maxOffsetXAbsValue == null)
        {
            return false;
        }

        target.Transform.X = (_targetInitialTransformX.HasValue ? _targetInitialTransformX.Value : 0f) +
                             maxOffsetXValue * value.Value / (_maxOffsetXAbsValue.Value == 0f ? 1f : _maxOffsetXAbsValue.Value);
        return true;
    }

    /// <summary>
    /// Same mapping as SetOffsetXValue, applied to the Y axis.
    /// </summary>
    private bool SetOffsetYValue(PureWidget target, float? value, float maxOffsetYValue)
    {
        if (target == null || AnimationYOffsetCurve == null || value == null || maxOffsetYValue == 0 || _maxOffsetYAbsValue == null)
        {
            return false;
        }

        target.Transform.Y = (_targetInitialTransformY.HasValue ? _targetInitialTransformY.Value : 0f) +
                             maxOffsetYValue * value.Value / (_maxOffsetYAbsValue.Value == 0f ? 1f : _maxOffsetYAbsValue.Value);
        return true;
    }

    /// <summary>
    /// Runs before each animation starts, so divisors exist before the first SetOffsets call.
    /// </summary>
    private void CheckOffsetsCurvesMaxAbsValues()
    {
        CheckXOffsetsCurveMaxAbsValues();
        CheckYOffsetsCurveMaxAbsValues();
    }

    private void CheckXOffsetsCurveMaxAbsValues()
    {
        // Skipped once a divisor is cached or when the X offset is disabled or has no keys.
        if (_maxOffsetXAbsValue != null || XOffset == 0f || AnimationXOffsetCurve == null || AnimationXOffsetCurve.length == 0)
        {
            return;
        }

        float? maxAbsValue;
        GetMaxAbsCurveKeyValue(AnimationXOffsetCurve, out maxAbsValue);
        if (maxAbsValue != null)
        {
            _maxOffsetXAbsValue = GetMaxOffsetValueByOffsetType(AnimationXOffsetCurve, maxAbsValue, XOffsetType);
        }
    }

    /// <summary>
    /// AsCurve uses the largest absolute key; AtFirstPoint uses the absolute first key; any other
    /// type uses the absolute last key. A zero chosen key falls back to the largest, so keys 0, 4,
    /// 2 with AtFirstPoint give 4, while with another type they give 2, making a curve value of 4
    /// reach twice the offset.
    /// </summary>
    private float? GetMaxOffsetValueByOffsetType(AnimationCurve curve, float? maxAbsValue, OffsetType offsetType)
    {
        if (offsetType == OffsetType.AsCurve)
        {
            return maxAbsValue;
        }

        if (curve == null || curve.length == 0)
        {
            return maxAbsValue;
        }

        var curveValue = offsetType == OffsetType.AtFirstPoint ? 
            Mathf.Abs(curve[0].value) : 
            Mathf.Abs(curve[curve.length - 1].value);

        if (curveValue == 0f)
        {
            return maxAbsValue;
        }

        return curveValue;
    }

    private void CheckYOffsetsCurveMaxAbsValues()
    {
        if (_maxOffsetYAbsValue != null || YOffset == 0f || AnimationYOffsetCurve == null || AnimationYOffsetCurve.length == 0)
        {
            return;
        }

        float? maxAbsValue;
        GetMaxAbsCurveKeyValue(AnimationYOffsetCurve, out maxAbsValue);
        if (maxAbsValue != null)
        {
            _maxOffsetYAbsValue = GetMaxOffsetValueByOffsetType(AnimationYOffsetCurve, maxAbsValue, YOffsetType);
        }
    }

    /// <summary>
    /// Curve values are scaled by 90, so 1 means 90 degrees and 0.5 means 45; an axis with no value
    /// keeps its current local Euler angle, and nothing is written when all three are null.
    /// </summary>
    private void SetRotationEulerAnglesValues(PureWidget target, float? xEulerAngle, float? yEulerAngle, float? zEulerAngle)
    {
        if (target == null)
        {
            return;
        }

        if (!xEulerAngle.HasValue && !yEulerAngle.HasValue && !zEulerAngle.HasValue)
        {
            return;
        }

        var localRotationEuler = target.transform.localRotation.eulerAngles;
        var quaternion = Quaternion.Euler(new Vector3(
                                                        !xEulerAngle.HasValue ? localRotationEuler.x : xEulerAngle.Value * 90f,
                                                        !yEulerAngle.HasValue ? localRotationEuler.y : yEulerAngle.Value * 90f,
                                                        !zEulerAngle.HasValue ? localRotationEuler.z : zEulerAngle.Value * 90f
                                                      )
                                         );
        target.transform.localRotation = quaternion;
    }

    /// <summary>
    /// Defaults to full opacity on all four channels; a sprite reports one value repeated, taken
    /// from its font or else the widget's colour alpha, and an FXF label reports its four colour
    /// alphas.
    /// </summary>
    public Vector4 GetOpacity(PureWidget target)
    {
        var data = new Vector4(1f, 1f, 1f, 1f);

        if (target == null)
        {
            return data;
        }

        PureSprite sprite = target.GetComponent<PureSprite>();
        var fxfSprite = sprite == null ? target.GetComponent<PureFXFLabelWidget>() : null;

        if (sprite != null)
        {
            var value = sprite.Font != null ? sprite.Font.opacity : target.Color.a;
            data = new Vector4(value, value, value, value);
        }
        else if (fxfSprite != null)
        {
            var fxfText = fxfSprite.GetFXFText();
            if (fxfText != null)
            {
                data = new Vector4(fxfText.FontColorTop.a, fxfText.FontColorBottom.a, fxfText.OutlineColor.a, fxfText.ShadowColor.a);
            }
        }

        return data;
    }

    /// <summary>
    /// Returns the sprite's normal-state scale with z fixed at 1 when present, otherwise the
    /// transform's local scale; a null target gives (1, 1, 1).
    /// </summary>
    public Vector3 GetScale(PureWidget target)
    {
        var data = new Vector3(1f, 1f, 1f);

        if (target == null)
        {
            return data;
        }

        if (target.NormalState != null && target.NormalState.Sprite != null)
        {
            var scale = target.NormalState.Sprite.scale;
            data = new Vector3(scale.x, scale.y, 1f);
        }
        else
        {
            var localScale = target.transform.localScale;
            data = new Vector3(localScale.x, localScale.y, localScale.z);
        }

        return data;
    }

    /// <summary>
    /// A sprite takes only the x channel; an FXF label takes all four; other widgets are left
    /// unchanged.
    /// </summary>
    public void SetOpacity(PureWidget target, Vector4 opacityData)
    {
        PureSprite sprite = target.GetComponent<PureSprite>();
        var fxfSprite = sprite == null ? target.GetComponent<PureFXFLabelWidget>() : null;

        if (sprite != null)
        {
            SetOpacityValue(sprite, opacityData.x);
        }
        else if (fxfSprite != null)
        {
            SetOpacityValue(fxfSprite, opacityData);
        }
    }
}

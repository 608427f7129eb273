using UnityEngine;

/// <summary>
/// Plays the Animation beside it in real time, so a cut scene keeps its pace when the game's time
/// scale is changed or paused. The clip's own speed is held at zero and its time is advanced by the
/// unscaled frame time instead.
/// </summary>
public class AnimationEx : MonoBehaviour
{
    private Animation _animation;

    private void Awake()
    {
        _animation = GetComponent<Animation>();
    }

    private void Update()
    {
        if (_animation == null || _animation.clip == null || !_animation.isPlaying)
        {
            return;
        }

        AnimationState state = _animation[_animation.clip.name];
        if (state == null || state.length <= 0f)
        {
            return;
        }

        state.speed = 0f;
        float normalizedTime = state.normalizedTime + Time.unscaledDeltaTime / state.length;
        if (normalizedTime >= 1f && state.wrapMode != WrapMode.Loop)
        {
            state.normalizedTime = 1f;
            _animation.Stop();
            return;
        }
        state.normalizedTime = normalizedTime % 1f;
    }
}

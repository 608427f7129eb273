/*
 * Shrinks and fades a chat message sprite through a Job. After a delay it scales the sprite's
 * width and height by ZoomCurve and writes AlphaCurve into the material's _Alpha each frame,
 * calling a per-frame callback and then the completion callback when the job ends. A second
 * StartAnimation while one is running is added as a child job, and the newest completion callback
 * replaces the earlier one. KillAnimation stops the job without firing completion.
 */
using UnityEngine;
using System;
using System.Collections;
using PureGUI;

public class ChatMessageFadeout : MonoBehaviour {
    public AnimationCurve ZoomCurve;
    public AnimationCurve AlphaCurve;

    public int DelaySeconds = 0;

    private Job _fadeoutJob;
    private Action _onFadeoutCompleted;

    private PureSprite _target;

    /// <summary>
    /// Unsubscribes itself before invoking, so the completion callback runs once per job.
    /// </summary>
    private void AnimationCompleted(bool obj) {
        if(_fadeoutJob != null) {
            _fadeoutJob.jobComplete -= AnimationCompleted;
        }
        
        if(_onFadeoutCompleted != null) {
            _onFadeoutCompleted();
        }
    }
    
    public void StartAnimation(Action animationFrameCallback, Action completedCallback) {
        _onFadeoutCompleted = completedCallback;

        if(_fadeoutJob == null || !_fadeoutJob.running) {
            _fadeoutJob = new Job(Fadeout(animationFrameCallback));
            _fadeoutJob.jobComplete += AnimationCompleted;
        } else {
            _fadeoutJob.createAndAddChildJob(Fadeout(animationFrameCallback));
        }
    }
    
    public void KillAnimation() {
        if(_fadeoutJob == null) {
            return;
        }
        
        _fadeoutJob.jobComplete -= AnimationCompleted;
        _fadeoutJob.kill();
        _fadeoutJob = null;
    }

    private IEnumerator Fadeout(Action animationFrameCallback) {
        if(_target == null) {
            _target = gameObject.GetComponent<PureSprite>();
        }
        
        // Without a sprite on the target's normal state the coroutine ends at once, which still
        // completes the job.
        if(_target == null || _target.NormalState == null) {
            yield break;
        }

        exSprite sprite = _target.NormalState.GetComponent<exSprite>();
        if(sprite == null) {
            yield break;
        }
        
        float startedAt = Time.realtimeSinceStartup;
        // The delay is measured in real time, so the time scale does not affect it.
        while(Time.realtimeSinceStartup - startedAt < DelaySeconds) {
            yield return null;
        }
        

        float time = 0;
        // The duration is the time of ZoomCurve's last key. The loop ends once the clamped time
        // reaches exactly that value.
        float length = ZoomCurve[ZoomCurve.length - 1].time;
        // The base size is captured once, so each zoom multiplies the original size rather than
        // the already scaled one.
        float sx = sprite.width;
        float sy = sprite.height;
        while(Math.Abs(time - length) > float.Epsilon) {
            time = Mathf.Clamp(time + PureTimer.DeltaTime, 0, length);
            float zoom = ZoomCurve.Evaluate(time);
            sprite.width = sx * zoom;
            sprite.height = sy * zoom;
            
            float alpha = AlphaCurve.Evaluate(time);
            if(_target.NormalState.renderer != null && _target.NormalState.renderer.material != null) {
                Material mt = _target.NormalState.renderer.material;
                mt.SetFloat("_Alpha", alpha);
            }

            yield return null;

            if(animationFrameCallback!=null) {
                animationFrameCallback();
            }
        }
    }
}

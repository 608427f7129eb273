/*
 * Makes a sprite act as a blinking text cursor beside the text of a PureFXFLabelWidget.
 * StartCursor first sizes and places the sprite at the text's cursor rectangle through
 * ControlCursorPosition. It then starts a Job running the CursorControl coroutine, which flips
 * Active every half second. StopCursor, OnApplicationPause and the job's completion handler each
 * end the blink and reset the shared fields state, _stopCursor and Active. CreateCursorControlJob
 * and ReleaseCursorControlJob keep the jobComplete subscription paired with the single job held in
 * _cursorControlJob.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using PureGUI;

[Serializable]
public class FormLoginInputCursor : PureSprite
{
    public enum State
    {
        work,
        dontwork
    }

    /// <summary>
    /// Label whose text the cursor follows; while it is null, StartCursor and ControlCursorPosition
    /// do nothing and a running blink loop exits.
    /// </summary>
    public PureFXFLabelWidget       SpriteToControl;
    /// <summary>
    /// Added to the cursor rectangle's left edge (xMin) to get the sprite's X.
    /// </summary>
    public int                      OffsetFromRightSymbol = 2;
    public float                    CursorWidth = 3.0f;
    /// <summary>
    /// When true, StopCursor ignores calls unless force is passed.
    /// </summary>
    public bool                     AlwaysWorking = false;

    /// <summary>
    /// Set to work by the coroutine once it starts blinking and back to dontwork on completion or
    /// pause; ControlCursorPosition reads it.
    /// </summary>
    [HideInInspector]
    public State                    state = State.dontwork;

    //Внутренние переменные
    private float                   _activeChangeIntervalInSeconds = 0.5f;
    /// <summary>
    /// Half-period of the blink: visibility flips once per interval, so a full on/off cycle lasts
    /// twice this value.
    /// </summary>
    private Job                     _cursorControlJob;
    /// <summary>
    /// Set by StopCursor so the coroutine leaves its loop on its next step even when the job is not
    /// killed right away.
    /// </summary>
    private bool                    _stopCursor = false; 
    /// <summary>
    /// Real time of the last visibility flip; resetting it to now restarts the visible phase.
    /// </summary>
    private float                   _lastActiveChangeTime = 0.0f;

    /// <summary>
    /// Runs on Unity's Awake: the cursor begins hidden and idle until StartCursor is called.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        state = State.dontwork;
        Active = false;
    }

    /// <summary>
    /// Unity calls this with pause true when the application is suspended; the job is killed and
    /// released by hand here, and the cursor is left hidden and idle.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (_cursorControlJob != null)
            {
                _cursorControlJob.kill();
                ReleaseCursorControlJob();
            }

            state = State.dontwork;
            _stopCursor = false;
            Active = false;
        }
    }

    /// <summary>
    /// Replaces any previous job with a fresh one running CursorControl.
    /// </summary>
    private void CreateCursorControlJob()
    {
        if (_cursorControlJob != null)
        {
            // The handler is detached before kill so the old job's completion cannot run
            // CursorControlJobComplete, which would null out and reset the newly created job.
            _cursorControlJob.jobComplete -= CursorControlJobComplete;
            _cursorControlJob.kill();
            _cursorControlJob = null;
        }

        // Must be cleared before the coroutine starts, since CursorControl exits at once while it
        // is true.
        _stopCursor = false;

        _cursorControlJob = new Job(CursorControl(), true);
        _cursorControlJob.jobComplete += CursorControlJobComplete;
    }

    private void ReleaseCursorControlJob()
    {
        _cursorControlJob.jobComplete -= CursorControlJobComplete;
        _cursorControlJob = null;
    }

    /// <summary>
    /// Completion handler: drops the job and leaves the cursor hidden and idle.
    /// </summary>
    private void CursorControlJobComplete(bool complete)
    {
        ReleaseCursorControlJob();
        Active = false;
        _stopCursor = false;
        state = State.dontwork;
    }

    /// <summary>
    /// Blink loop driven once per frame by the job, timed with realtimeSinceStartup. Example:
    /// started at 10.0s, the first flip happens on the first frame at or after 10.5s, say 10.52,
    /// and the next at or after 11.02.
    /// </summary>
    private IEnumerator CursorControl()
    {
        if (_stopCursor || SpriteToControl == null)
        {
            yield break;
        }

        _stopCursor = false;
        state = State.work;
        
        _lastActiveChangeTime = Time.realtimeSinceStartup;
        while (true)
        {
            if (_stopCursor || SpriteToControl == null)
            {
                yield break;
            }

            if (Time.realtimeSinceStartup - _lastActiveChangeTime >= _activeChangeIntervalInSeconds)
            {
                Active = !Active;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Does nothing until the GUIBehaviour singleton exists and is initialized and a label is
    /// assigned.
    /// </summary>
    public void StartCursor(bool setCursorVisibleNow = false)
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return;
        }

        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return;
        }

        if (SpriteToControl == null)
        {
            return;
        }

        ControlCursorPosition(false);

        // If a job is already blinking it is kept. setCursorVisibleNow then forces the cursor on
        // and restarts its half-second visible phase, for example after typing.
        if (_cursorControlJob != null && _cursorControlJob.running)
        {
            if (setCursorVisibleNow)
            {
                Active = true;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }
        }
        else
        {
            Active = true;
            _lastActiveChangeTime = Time.realtimeSinceStartup;
            CreateCursorControlJob();
        }
    }

    /// <summary>
    /// force overrides AlwaysWorking.
    /// </summary>
    public void StopCursor(bool force = false)
    {
        if (AlwaysWorking && !force)
        {
            return;
        }

        _stopCursor = true;
        Active = false;

        if (_cursorControlJob != null)
        {
            _cursorControlJob.kill();
        }
    }

    /// <summary>
    /// Fits the sprite to the label's cursor rectangle: CursorWidth wide, as tall as the text line.
    /// UpdateTransform is called only when size or position changed. Example: a rect with xMin 40,
    /// yMax 12 and offset 2 gives position (42, -12).
    /// </summary>
    public void ControlCursorPosition(bool setActiveTrueIfPositionChangedAndWorkingState = false)
    {
        if (SpriteToControl == null)
        {
            return;
        }

        bool modified = false;

        FXF_Text fxfText = SpriteToControl.GetFXFText();
        fxfText.SetCursorMode(true);
        Rect textRect = fxfText.GetCursorRect(false);

        modified = Transform.Height != textRect.height || Transform.Width != CursorWidth;
        Transform.Dimension = new Vector2(CursorWidth, textRect.height);

        float xPos = textRect.xMin + OffsetFromRightSymbol;
        // Negated because the rectangle's yMax is turned into the sprite's Y in the opposite
        // direction.
        float yPos = -textRect.yMax;
        if (!modified)
        {
            modified = Transform.X != xPos || Transform.Y != yPos;
        }

        Transform.PositionXY = new Vector2(xPos, yPos);

        if (modified)
        {
            // With the flag set, a moved cursor that is blinking is shown at once and its visible
            // phase restarted.
            if (setActiveTrueIfPositionChangedAndWorkingState && (state == State.work))
            {
                Active = true;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }

            Transform.UpdateTransform();
        }
    }
}

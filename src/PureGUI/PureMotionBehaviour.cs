/*
 * Animates a form's listed child widgets along X/Y animation curves when the form opens or closes,
 * with an optional screen snapshot. _StartMotion cancels running coroutines, prepares state and
 * starts DoMotionRoutine, which starts CustomMotionRoutine, which in turn starts one position
 * routine per widget. m_motionsCount counts the running position routines, and a close waits for
 * it to reach zero before deactivating the object and raising WidgetClosed. ClosingWidgets is
 * static and shared by all instances; any open first deactivates every widget still closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
    [Serializable]
    [AddComponentMenu("PureGUI/Motion/Motion Behaviour")]
    [RequireComponent(typeof(PureWidget))]
    public class PureMotionBehaviour : PureComponent
    {
        public PureMotion Motion;
        public PureWidget[] MotionWidgets;
        /// <summary>
        /// Number of WidgetPositionMotionRoutine coroutines still running; close completion waits
        /// until it is zero.
        /// </summary>
        private int m_motionsCount = 0;
        /// <summary>
        /// True while this instance owns a screenshot on the snapshot layer that must be cleared.
        /// </summary>
        private bool captured = false;

        public PureCallback WidgetClosed;
        /// <summary>
        /// Widgets whose close has started but not finished; an enable cuts them short through
        /// ClearClosingWidgets.
        /// </summary>
        private static List<PureWidget> ClosingWidgets = new List<PureWidget>();

        internal void _StartMotion(MOTION_TYPE_ENUM in_motionType)
        {
            // Cancels any open or close in progress so that an interrupted close cannot later
            // deactivate a form that is being reopened.
            StopAllCoroutines();
            switch (in_motionType)
            {
                case MOTION_TYPE_ENUM.ENABLE:
                    {
                        ClearClosingWidgets();
                        if (captured)
                        {
                            captured = false;
                            PureCamera.SnapshotLayer.ClearScreenShot(false);
                        }
                        ResetAnimationPositionForAllWidgets();
                        foreach (var w in MotionWidgets)
                        {
                            // When a snapshot will be taken, the widgets start inactive and are
                            // turned on only after CaptureScreen runs in DoMotionRoutine.
                            var needShapshot = Motion.TakeScreenshoot && PureCamera.IsSnapshotLayerInstantiated
                                && PureCamera.SnapshotLayer.AlowScreenshot;
                            w.gameObject.SetActive(!needShapshot);
                        }
                        gameObject.SetActive(true);
                        break;
                    }
                case MOTION_TYPE_ENUM.DISABLE:
                    {
                        ClosingWidgets.Add(Widget);
                        break;
                    }
            }

            StartCoroutine(DoMotionRoutine(in_motionType));
        }

        private IEnumerator DoMotionRoutine(MOTION_TYPE_ENUM in_motionType)
        {
            // The check of whether the snapshot layer exists is made here as well as in _StartMotion.
            bool canTakeScreenshoot = Motion.TakeScreenshoot
                && PureCamera.IsSnapshotLayerInstantiated
                && PureCamera.SnapshotLayer.AlowScreenshot;
            switch (in_motionType)
            {
                case MOTION_TYPE_ENUM.ENABLE:
                    {
                        if (canTakeScreenshoot)
                        {
                            PureCamera.SnapshotLayer.CaptureScreen(true);
                            PureCamera.SnapshotLayer.NotifySnapshotOnOpenedForm(Form);
                            captured = true;
                            foreach (var w in MotionWidgets)
                            {
                                w.gameObject.SetActive(true);
                            }
                        }
                        StartCoroutine(CustomMotionRoutine(Motion.Position, MOTION_DIRECTION_ENUM.FORWARD));
                        break;
                    }
                case MOTION_TYPE_ENUM.DISABLE:
                    {
                        StartCoroutine(CustomMotionRoutine(Motion.Position, MOTION_DIRECTION_ENUM.BACK));
                        if (canTakeScreenshoot)
                        {
                            // The screenshot is cleared at the end of the frame. Snapshot-layer
                            // existence is checked again because it may be gone after the yield.
                            yield return new WaitForEndOfFrame();
                            if (PureCamera.IsSnapshotLayerInstantiated)
                            {
                                captured = false;
                                PureCamera.SnapshotLayer.ClearScreenShot(true);
                            }
                        }
                        while (m_motionsCount > 0) yield return null;
                        // When no other screenshots remain on the layer, the close also waits for
                        // the snapshot camera to be disabled.
                        if (canTakeScreenshoot && PureCamera.SnapshotLayer.Counter == 0)
                        {
                            while (PureCamera.IsSnapshotLayerInstantiated
                                && PureCamera.SnapshotLayer.camera.enabled) yield return null;
                        }
                        gameObject.SetActive(false);
                        ClosingWidgets.Remove(Widget);
                        if (WidgetClosed != null)
                        {
                            WidgetClosed.Invoke(Widget);
                        }
                        break;
                    }
            }
        }

        #region Motion
        private IEnumerator CustomMotionRoutine(PureMotion.Motion in_customMotion, MOTION_DIRECTION_ENUM in_motionDirection)
        {
            // Resets the count for this run. StartCoroutine runs each position routine until its
            // first yield, so the first widget's increment has happened before DoMotionRoutine
            // checks the count.
            m_motionsCount = 0;
            if (in_customMotion.Use)
            {
                var motionCounter = 0;
                foreach (var w in MotionWidgets)
                {
                    ++motionCounter;
                    // The first widget starts at once; each later one waits Delayed seconds,
                    // unless the component is disabled.
                    if (motionCounter > 1 && in_customMotion.Delayed > 0.0f && enabled)
                    {
                        yield return StartCoroutine(PureTimer.Wait(in_customMotion.Delayed));
                    }
                    StartCoroutine(WidgetPositionMotionRoutine(w, in_customMotion, in_motionDirection));
                }
            }
        }

        private IEnumerator WidgetPositionMotionRoutine(PureWidget widget, PureMotion.Motion in_customMotion, MOTION_DIRECTION_ENUM in_motionDirection)
        {
            ++m_motionsCount;

            AnimationCurve curve_x = in_customMotion.X;
            AnimationCurve curve_y = in_customMotion.Y;

            float time_x = 0.0f;
            // Curve length is the time of the last key, so each curve needs at least one key.
            float length_x = curve_x[curve_x.length - 1].time;

            float time_y = 0.0f;
            float length_y = curve_y[curve_y.length - 1].time;

            widget.Active = true;
            // Both clocks are clamped, so each reaches its curve end exactly; with lengths of 0.5
            // and 0.3, Y holds at 0.3 while X runs on.
            while (Mathf.Abs(time_x - length_x) > float.Epsilon || Mathf.Abs(time_y - length_y) > float.Epsilon)
            {
                time_x = Mathf.Clamp(time_x + PureTimer.SmoothDeltaTime, 0.0f, length_x);
                time_y = Mathf.Clamp(time_y + PureTimer.SmoothDeltaTime, 0.0f, length_y);
                if (in_motionDirection == MOTION_DIRECTION_ENUM.FORWARD)
                {
                    UpdateWidgetAnimationPosition(in_customMotion, widget, time_x, time_y);
                }
                else
                {
                    // Backward playback evaluates the curves from their end toward time 0.
                    UpdateWidgetAnimationPosition(in_customMotion, widget, length_x - time_x, length_y - time_y);
                }
                yield return null;
            }
            --m_motionsCount;
        }

        private void SetAnimationPositionForAllWidgets(PureMotion.Motion customMotion, float time_x, float time_y)
        {
            foreach (var w in MotionWidgets)
            {
                UpdateWidgetAnimationPosition(customMotion, w, time_x, time_y);
            }
        }

        private void UpdateWidgetAnimationPosition(PureMotion.Motion customMotion, PureWidget w, float time_x, float time_y)
        {
            Vector2 pos = w.Transform.PositionXY;
            // A curve with one key or none leaves that axis at its current position.
            if (customMotion.X.length > 1)
            {
                pos.x = customMotion.X.Evaluate(time_x);
            }
            if (customMotion.Y.length > 1)
            {
                pos.y = customMotion.Y.Evaluate(time_y);
            }
            w.Transform.PositionXY = pos;
        }
        #endregion

        private void ResetAnimationPositionForAllWidgets()
        {
            // Puts every widget at time 0 of each curve, the start point of the open motion.
            SetAnimationPositionForAllWidgets(Motion.Position, 0.0f, 0.0f);
        }

        private void ClearClosingWidgets()
        {
            // Runs only when the snapshot layer exists; otherwise the list is not cleared. Each
            // closing widget has its screenshot released and is deactivated at once.
            if (PureCamera.IsSnapshotLayerInstantiated)
            {
                foreach (var w in ClosingWidgets)
                {
                    if (w.MotionBehaviour.captured)
                    {
                        w.MotionBehaviour.captured = false;
                        PureCamera.SnapshotLayer.ClearScreenShot(false);
                    }
                    w.gameObject.SetActive(false);
                }
                ClosingWidgets.Clear();
            }
        }
    }
}

/*
 * Healer unit that picks objects below full HP as targets, aims at them, and eases its engines
 * between two poses. Target search prefers any damaged object over closer healthy ones, and once a
 * damaged target is held, SetTarget keeps it. Each state change sets a pose direction: 0 while
 * moving or roaming, 1 otherwise. It then starts a coroutine Job that moves
 * m_currentEngineRotateValue toward that direction. Engine transforms are found by child name on
 * first use. AfterInstantiate, ClearUpdateJob and Clear drop that cache and stop the job.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Healer : UnitTargeted
{
    private const float STAY_WING_ROTATE = 100f;
    private const float STAY_ENGINE_ROTATE = 85f;
    private const float ROTATE_SPEED = 1.5f;

    /// <summary>
    /// Engine pose from 0 to 1, kept across jobs so a new job resumes from the current pose.
    /// </summary>
    private float m_currentEngineRotateValue;
    private bool m_targetEngineRotateState;
    /// <summary>
    /// True while the routine has not reached its target; lets OnStateChanged just update the
    /// direction instead of restarting the job.
    /// </summary>
    private bool m_isEngineRotateNow;
    private Job m_EngineRotateJob;

    private bool transformExist = false;
    private Transform m_engineL;
    private Transform m_engineR;
    private Transform m_engineC;
    private bool m_isInit;

    /// <summary>
    /// Dereferences Target unconditionally, so a target must be set before this is called.
    /// </summary>
    protected override Quaternion GetTargetRotation(Transform fromTransform)
    {
        Vector3 sourcePos;
        if (fromTransform != null)
        {
            sourcePos = fromTransform.position;
        }
        else
        {
            // The source falls back from the given transform to the first shot point, then to this
            // unit's offset position.
            sourcePos = ShotPoints != null && ShotPoints.Length > 0 ? ShotPoints[0].position : GetPositionWithOffset();
        }

        Vector3 targetPos;
        // The aim point prefers the target's damage point, then a unit's offset position, then its
        // grid cell on the XZ plane.
        if(Target.DamagePoint != null)
        {
            targetPos = Target.DamagePoint.position - sourcePos;
        }
        else if(Target is Unit)
        {
            targetPos = ((Unit) Target).GetPositionWithOffset() - sourcePos;
        }
        else
        {
            targetPos = Target.Position.ToVector3_XZ() - sourcePos;
        }

        return Quaternion.LookRotation(targetPos);
    }

    public override Vector3 GetRotateTo()
    {
        Vector3 result = base.GetRotateTo();
        Unit unitTarget = Target as Unit;
        if (unitTarget != null && ObjectTransform != null)
        {
            // For unit targets, the point keeps this healer's own height, so turning toward it
            // stays level.
            result.y = ObjectTransform.transform.position.y;
        }

        return result;
    }

    public override int SetMinDistanceTarget(int minDistance, SortedDictionary< int, List<MapObject> > targets) {
        if(targets != null) {
            // SortedDictionary enumerates keys in ascending order, and the running minimum is
            // threaded through every list.
            foreach(int defLVL in targets.Keys) {
                minDistance = SetMinDistanceTargetLIST (minDistance, targets[defLVL]);
            }
        }
        return minDistance;
    }
    
    protected override int SetMinDistanceTargetLIST(int minDistance, List< MapObject > targets) {

        bool targetOk = IsTargetOk ();
        for(int mapObjId = 0; mapObjId < targets.Count; mapObjId++) {
            MapObject target = targets[mapObjId];
            if(FilterTarget(target)) {
                continue;
            }
            if(TargetDamaged(target)) {

                // The first damaged object found while no valid target is held resets the minimum,
                // so it can displace a closer full-HP candidate recorded earlier. Example: full HP
                // at distance 3, then damaged at 10; the damaged one is compared against
                // int.MaxValue instead of 3.
                if(!targetOk) {
                    minDistance = int.MaxValue;
                }
                minDistance = CheckAndSaveMinDistanceTarget(minDistance, target);
                targetOk = true;
            } else if(!targetOk) {
                minDistance = CheckAndSaveMinDistanceTarget(minDistance, target);
            }

        }
        return minDistance;
    }

    protected bool TargetDamaged(MapObject obj) {
        // An object at full HP needs no healing and never counts as damaged.
        return obj.HP < obj.HPMax;
    }

    public override bool IsTargetOk() {
        return HasTarget() && TargetDamaged(Target);
    }

    public override void Activate (long time) {
        if(TargetIsOkAndReachable()) {
            SetState(new HealingState(this));
        } else {
            SetState(new ActivationState(this));
        }
    }

    public override void SetTarget (MapObject target, long time)
    {
        // An existing target is kept, so a new one is taken only after the current one is dropped.
        if(HasTarget()) {
            return;
        }
        base.SetTarget(target, time);
    }

    /// <summary>
    /// Empty, so animations are never stopped here.
    /// </summary>
    protected override void StopAnimation ()
    {
    }

    protected override bool SpecialAnimationCase()
    {
        // Always returns true. A playing animation is left running; otherwise a random idle
        // animation starts on each animation component present.
        if(((AnimationItem != null && AnimationItem.isPlaying) ||
            (BasicAnimationItem != null && BasicAnimationItem.isPlaying)))
        {
            return true;
        }

        AnimationName = SelectRandomAnimation(IdleAnimationsList);

        if(!string.IsNullOrEmpty(AnimationName))
        {
            if(AnimationItem != null)
            {
                AnimationItem.Play(AnimationName);
            }

            if(BasicAnimationItem != null)
            {
                BasicAnimationItem.Play(AnimationName);
            }
        }

        return true;
    }

    private void TryInit()
    {
        if(m_isInit)
        {
            return;
        }

        transformExist = false;
        if(GameObject != null)
        {
            m_isInit = true;

            // Includes inactive children; an engine name that is not found leaves its field
            // unchanged.
            Transform[] childs = GameObject.gameObject.GetComponentsInChildren<Transform>(true);

            foreach (var child in childs)
            {
                if (child.name == "engine_L_code")
                {
                    m_engineL = child;
                }
                if (child.name == "engine_R_code")
                {
                    m_engineR = child;
                }
                if (child.name == "engine_center_code")
                {
                    m_engineC = child;
                }
            }
                // Set once the search has run, whether or not every engine name matched.
                transformExist = true;
        }

    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();

        m_isInit = false;
        // Kills any job bound to the previous instance; ClearUpdateJob also resets m_isInit, so
        // the engines are searched for in the new GameObject.
        ClearUpdateJob();
    }

    public override void OnStateChanged()
    {
        base.OnStateChanged();

        if(App.isInstantinated)
        {
            TryInit();

            if(ObjState is MovingState || ObjState is RoamingState)
            {
                m_targetEngineRotateState = false;
            }
            else
            {
                m_targetEngineRotateState = true;
            }

            // A running routine reads m_targetEngineRotateState each frame, so it only needs the
            // new direction.
            if(!m_isEngineRotateNow)
            {
                ClearUpdateJob();
                CreateEngineRotateJob();
            }
        }
    }

    private void CreateEngineRotateJob()
    {
        m_isEngineRotateNow = true;

        // ClearUpdateJob nulls the job just before this call from OnStateChanged, so a new Job is
        // created each time.
        if(m_EngineRotateJob == null)
        {
            m_EngineRotateJob = new Job(UpdateEngineRotationRoutine());
        }
    }

    private void ClearUpdateJob()
    {
        m_isInit = false;

        JobHelper.kill_job(m_EngineRotateJob);
        m_EngineRotateJob = null;
        m_isEngineRotateNow = false;
    }

    public override void Clear()
    {
        ClearUpdateJob();

        base.Clear();
    }

    private IEnumerator UpdateEngineRotationRoutine()
    {
        float dt = 0f;
        while (true)
        {
            // ROTATE_SPEED 1.5 makes a full 0-to-1 sweep take about 0.67 seconds; at 60 fps, each
            // frame moves the pose by 0.025.
            dt = Time.deltaTime * ROTATE_SPEED;
            m_currentEngineRotateValue += m_targetEngineRotateState ? dt : -dt;
            m_currentEngineRotateValue = Mathf.Clamp01(m_currentEngineRotateValue);
            float targetValue = m_targetEngineRotateState ? 1f : 0f;

            SetRotationValue(m_currentEngineRotateValue);

            // Stops within 0.1 of the target, so the last pose set can fall short of exactly 0 or
            // 1, e.g. 0.925 after steps of 0.025.
            if (Mathf.Abs(targetValue - m_currentEngineRotateValue) < 0.1f)
            {
                m_isEngineRotateNow = false;
                break;
            }

            yield return null;
        }
    }

    private void SetRotationValue(float in_value)
    {
        TryInit();

        if (transformExist)
        {
            // Example: value 0.5 tilts both side engines 50 degrees and the center engine 42.5
            // degrees about the left axis.
            m_engineL.localRotation = Quaternion.AngleAxis(STAY_WING_ROTATE * in_value, Vector3.left);
            m_engineR.localRotation = m_engineL.localRotation;
            m_engineC.localRotation = Quaternion.AngleAxis(STAY_ENGINE_ROTATE * in_value, Vector3.left);
        }
    }
}

/*
 * Animates a turret's missile bones on each attack. Every EveryAttack strobe that is not raised on
 * disable restarts FireEffectObj and takes the next bone in round-robin order (0, 1, 2, 0 for
 * three bones). It resets that bone and runs a job that drives the bone's local z from
 * MissleAnimationCurve until the curve's last key time, then sets z back to 0. Bone state lives in
 * a list of structs, so each change is made on a copy and written back. OnEnable resets every bone
 * and the index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissleTurretViewController : DefenceBuildingEffectControllerBase
{
    public Transform[] BoneMissleTransforms;
    public AnimationCurve MissleAnimationCurve;

    public GameObject FireEffectObj;

    private int m_nextMissleBoneIndex = 0;

    private List<MissleBoneStructHelper> m_strictHelperList = new List<MissleBoneStructHelper>();
    private float m_missleAnimationTimeLenght               = 0f;
    
    void Awake()
    {
        foreach (var bone in BoneMissleTransforms)
        {
            var helper = new MissleBoneStructHelper(bone);
            m_strictHelperList.Add(helper);
        }

        // The animation length is the last key's time, so the curve needs at least one key.
        m_missleAnimationTimeLenght = MissleAnimationCurve.keys[MissleAnimationCurve.length - 1].time;
    }

    void OnEnable()
    {
        ResetAll();
    }

    /// <summary>
    /// A struct, so copies taken from the list do not share the job field with the list entry; changed copies are written back to the list.
    /// </summary>
    private struct MissleBoneStructHelper
    {
        public Job animationJob;
        public Transform boneTransform;

        public MissleBoneStructHelper(Transform in_transfom)
        {
            boneTransform = in_transfom;
            animationJob  = null;
        }
    }

    IEnumerator StartMissleAnimation(MissleBoneStructHelper in_helper)
    {        
        float currentAnimationTime       = 0f;
        // x and y are captured once and kept; only z follows the curve, sampled in elapsed
        // seconds.
        Vector3 cacheLocalPos     = in_helper.boneTransform.localPosition;

        while (currentAnimationTime < m_missleAnimationTimeLenght)
        {
            currentAnimationTime += Time.deltaTime;

            float zPos = MissleAnimationCurve.Evaluate(currentAnimationTime);
            cacheLocalPos.z = zPos;
            
            in_helper.boneTransform.localPosition  = cacheLocalPos;

            yield return null;
        }

        Reset(ref in_helper);
        yield break;
    }

    public override void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
    {
        base.AttackTransformStrobe(in_strobeType, in_isOnDisable);

        if (in_strobeType == STROBE_TYPE_ENUM.EveryAttack && !in_isOnDisable)
        {
            // Switching the object off and on again re-runs the enable step of its components, so
            // the effect restarts on every shot even while it is still playing.
            FireEffectObj.SetActive(false);
            FireEffectObj.SetActive(true);

            var helper = m_strictHelperList[m_nextMissleBoneIndex];
            // Stops any job still moving this bone and zeroes its z before the new job starts.
            Reset(ref helper);

            helper.animationJob = Job.make(StartMissleAnimation(helper));
            m_strictHelperList[m_nextMissleBoneIndex] = helper;

            m_nextMissleBoneIndex++;

            if (m_nextMissleBoneIndex >= m_strictHelperList.Count)
            {
                m_nextMissleBoneIndex = 0;
            }
        }
    }

    /// <summary>
    /// Local x and y are left untouched.
    /// </summary>
    private void Reset(ref MissleBoneStructHelper in_helper)
    {
        if (in_helper.animationJob != null)
        {
            in_helper.animationJob.kill();
            in_helper.animationJob = null;
        }

        var cachePosition = in_helper.boneTransform.localPosition;
        cachePosition.z = 0f;
        in_helper.boneTransform.localPosition = cachePosition;
    }

    private void ResetAll()
    {
        m_nextMissleBoneIndex = 0;
        FireEffectObj.SetActive(false);

        for (int i = 0; i < m_strictHelperList.Count; i++)
        {
            var helper = m_strictHelperList[i];
            Reset(ref helper);
            m_strictHelperList[i] = helper;
        }
    }
}

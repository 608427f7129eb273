/*
 * Plays a timed appear animation for three earned-resource icons and their blick sprites. Setting
 * LootAnimationIsStarts to true first fetches the shared ResourcesLootAnimationCommonProp once,
 * then activates all six sprites fully transparent and starts a per-frame Job. Each frame adds the
 * elapsed time and drives the alpha and scale of each icon/blick pair from the shared curves, with
 * uranium one lag and gold ore two lags behind minerals. Once the elapsed time passes the
 * configured length, or the property is set to false, the job is killed, the sprites are
 * deactivated and the time is reset to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class ResourcesLootAnimation : MonoBehaviour
{
    public PureSprite MineralsEarnedAnimationIcon;
    public PureSprite UraniumEarnedAnimationIcon;
    public PureSprite GoldOreEarnedAnimationIcon;

    public PureSprite MineralsEarnedAnimationBlick;
    public PureSprite UraniumEarnedAnimationBlick;
    public PureSprite GoldOreEarnedAnimationBlick;

    public GameObject ResourcesLootAnimationCommonPropHolder;

    /// <summary>
    /// Set before the checks in TryInitCommonProp, so the lookup runs only once even when it fails
    /// and each error is logged a single time.
    /// </summary>
    private bool m_commonPropInited = false;
    private ResourcesLootAnimationCommonProp m_resourcesLootAnimationCommonProp;

    private bool m_lootAnimationIsStarts = false;

    private float m_currentAnimationTime = 0.0f;

    private Job m_AnimationRoutineJob;

    public bool LootAnimationIsStarts
    {
        get
        { 
            return m_lootAnimationIsStarts;
        }
        // Looks up the shared properties before the animation starts, so the curves have been
        // fetched before the first frame reads them.
        set
        {
            TryInitCommonProp();

            m_lootAnimationIsStarts = value;

            if (m_lootAnimationIsStarts)
            {
                StartTurnOnLootAnimationAvalible();
            }
            else
            {
                TurnOffAllAnimation();
            }
        }
    }

    private void TryInitCommonProp()
    {
        if (m_commonPropInited == false)
        {
            m_commonPropInited = true;
      
            if(ResourcesLootAnimationCommonPropHolder == null)
            {
                fxLog.Error(this, "!!! ResourcesLootAnimationCommonPropHolder prefub not found");
                return;
            }
            m_resourcesLootAnimationCommonProp = ResourcesLootAnimationCommonPropHolder.GetComponent<ResourcesLootAnimationCommonProp>();

            if (m_resourcesLootAnimationCommonProp == null)
            {
                fxLog.Error(this, "!!! ResourcesLootAnimationCommonProp not setup");
                return;
            }
        }
    }

    private void StartTurnOnLootAnimationAvalible()
    {
        SetActiveForAllAnimationWidgets(true);
        m_AnimationRoutineJob = Job.make(UpdateRoutine());

        m_lootAnimationIsStarts = true;
    }

    /// <summary>
    /// Kills the job only if one exists and is still running; resetting the time makes the next
    /// start sample the curves from 0 again.
    /// </summary>
    private void TurnOffAllAnimation()
    {
        if (m_AnimationRoutineJob != null && m_AnimationRoutineJob.running)
            m_AnimationRoutineJob.kill();
        SetActiveForAllAnimationWidgets(false);
        m_currentAnimationTime = 0.0f;
    }

    /// <summary>
    /// Loops forever; it ends only when TurnOffAllAnimation kills its job, which AnimationUpdate
    /// itself triggers at the end.
    /// </summary>
    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            AnimationUpdate();
            yield return null;
        }
    }

    /// <summary>
    /// Example with the declared defaults, lag 0.5 and length 2.0: at 1.2 s minerals samples 1.2,
    /// uranium 0.7 and gold ore 0.2. At 0.8 s the gold ore value is clamped by Max to 0.
    /// </summary>
    private void AnimationUpdate()
    {
        // Time.deltaTime is scaled time, so the animation stalls while Time.timeScale is 0.
        m_currentAnimationTime += Time.deltaTime;

        // The comparison is <=, so a frame landing exactly on the length is still drawn. Because
        // of the lag, gold ore's curves are never sampled past length minus two lags, which is 1.0
        // with the defaults.
        if (m_currentAnimationTime <= m_resourcesLootAnimationCommonProp.ResourceAnimationTimeLenght)
        {
            float mineralsValue = m_currentAnimationTime;
            float uraniumValue = Mathf.Max(m_currentAnimationTime - m_resourcesLootAnimationCommonProp.ResourceAnimationLag, 0.0f);
            float goldOreValue = Mathf.Max(m_currentAnimationTime - 2.0f*m_resourcesLootAnimationCommonProp.ResourceAnimationLag, 0.0f);

            SetIconGroup(MineralsEarnedAnimationIcon, MineralsEarnedAnimationBlick, mineralsValue);
            SetIconGroup(UraniumEarnedAnimationIcon, UraniumEarnedAnimationBlick, uraniumValue);
            SetIconGroup(GoldOreEarnedAnimationIcon, GoldOreEarnedAnimationBlick, goldOreValue);
        }
        else
        {
            TurnOffAllAnimation();
        }
    }

    /// <summary>
    /// One white Color is reused and only its alpha changes between the icon and blick; each scale
    /// curve value is applied uniformly on all three axes.
    /// </summary>
    private void SetIconGroup(PureSprite inout_EarnedAnimationIcon, PureSprite inout_BlickAnimation, float in_value)
    {
        //alpha calculate
        Color color = Color.white;

        color.a = m_resourcesLootAnimationCommonProp.AnimationIconFadeFactor.Evaluate(in_value);
        inout_EarnedAnimationIcon.Color = color;

        color.a = m_resourcesLootAnimationCommonProp.AnimationBlickFadeFactor.Evaluate(in_value);
        inout_BlickAnimation.Color = color;

        //scale calculate
        float scaleSet = 0.0f;
        scaleSet = m_resourcesLootAnimationCommonProp.AnimationIconScaleFactor.Evaluate(in_value);
        inout_EarnedAnimationIcon.transform.localScale = new Vector3(scaleSet, scaleSet, scaleSet);

        scaleSet = m_resourcesLootAnimationCommonProp.AnimationBlickScaleFactor.Evaluate(in_value);
        inout_BlickAnimation.transform.localScale = new Vector3(scaleSet, scaleSet, scaleSet);
    }

    /// <summary>
    /// Activation sets alpha 0, so the sprites stay invisible until the first AnimationUpdate
    /// writes curve values; deactivation leaves their colors unchanged.
    /// </summary>
    private void SetActiveForAllAnimationWidgets(bool in_isActive)
    {
        MineralsEarnedAnimationIcon.Active = in_isActive;
        UraniumEarnedAnimationIcon.Active = in_isActive;
        GoldOreEarnedAnimationIcon.Active = in_isActive;

        MineralsEarnedAnimationBlick.Active = in_isActive;
        UraniumEarnedAnimationBlick.Active = in_isActive;
        GoldOreEarnedAnimationBlick.Active = in_isActive;

        if (in_isActive)
        {
            Color color = new Color(1, 1, 1, 0);

            MineralsEarnedAnimationIcon.Color = color;
            UraniumEarnedAnimationIcon.Color = color;
            GoldOreEarnedAnimationIcon.Color = color;

            MineralsEarnedAnimationBlick.Color = color;
            UraniumEarnedAnimationBlick.Color = color;
            GoldOreEarnedAnimationBlick.Color = color;
        }
    }
}

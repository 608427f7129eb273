/*
 * Attacking Hercules unit whose damage, switching and destruction handling is delegated to shared
 * Hercules helpers on its base type; this class adds the HerculesViewController calls. The
 * controller moves the damage point to the chest while attacking and back to the shield on leaving
 * the attack state. It also plays the switch animation on entering the switch state. Until
 * _shieldReleased is set, the hitpoints bubble uses a fixed Hercules color.
 */
using UnityEngine;


public class Hercules : Unit
{
    private bool m_viewControllerInited;
    private HerculesViewController m_viewController;
    
    protected override Color? GetForceColor()
    {
        if (_shieldReleased)
        {
            return base.GetForceColor();
        }
        return GlobalConstants.HitpointsBubbleColors.HerculesSpriteColor;
    }

    public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
    {
        HerculesReceiveDamage(damage, time, splash, attackerCode, attacker);
    }

    public override string GetAnimationForSwitchingState()
    {
        return SelectRandomAnimation(ActivationAnimationsList);
    }

    public override void OnEnterAttackState()
    {
        TryInitViewController();

        if (m_viewControllerInited)
        {
            m_viewController.SetDamagePointToChest();
        }

        base.OnEnterAttackState();
    }

    public override void OnLeaveAttackState()
    {
        TryInitViewController();

        if (m_viewControllerInited)
        {
            m_viewController.SetDamagePointToShield();
        }

        base.OnLeaveAttackState();
    }
    
    internal override void EnterSwitchState()
    {
        TryInitViewController();

        if (m_viewControllerInited)
        {
            m_viewController.StartPlaySwitchAnimation();
        }
    }

    internal override void LeaveSwitchState()
    {
        HerculesLeaveSwitchState();
    }

    public override void Clear()
    {
        ClearSwitchStateEffect();

        base.Clear();
    }

    protected override void OnDestroyed(long time)
    {
        HerculesOnDestroyed(time);
    }
    
    protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
    {
        // A null _squareRadius means every coordinate is reached. Example with 4: (2,1) gives 4 <
        // 4, so it is reached; (2,2) gives 4 < 7, so it is not.
        return (_squareRadius != null && _squareRadius.Value < x * x + y * y - 1);
    }

    public override void Switch(long time)
    {
        HecrulesSwitch(time);
    }

    public override void DelaySwitchBegin(long time)
    {
        // Base handling runs before the Hercules-specific delay.
        base.DelaySwitchBegin(time);
        HerculesDelaySwitchBegin(time);
    }

    protected override void ResetViewController()
    {
        m_viewControllerInited = false;
        m_viewController = null;
    }

    private void TryInitViewController()
    {
        if (m_viewControllerInited)
        {
            return;
        }

        m_viewControllerInited = true;

        if (GameObject != null)
        {
            m_viewController = GameObject.GetComponent<global::HerculesViewController>();
        }

        // Stays true only if the component was found, so a missing controller is looked up again
        // on the next call.
        m_viewControllerInited = m_viewController != null;
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();

        // Forces a fresh lookup on the new GameObject before the controller's state is reset.
        m_viewControllerInited = false;

        TryInitViewController();

        if (m_viewControllerInited)
        {
            m_viewController.Reset();
        }
    }
}

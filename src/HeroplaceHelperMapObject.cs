/*
 * Picks the effect shown on a hero place from its object state. It returns without change when the
 * hero place or its view controller is null.
 */
using UnityEngine;

public class HeroplaceHelperMapObject
{
    public static void SetVisualEffect(IHeroplaceMapObject heroplace, GameObjectState in_gameObjState)
    {
        if (heroplace == null)
            return;

        HeroplaceEffectViewController effectVC = heroplace.GetViewController();

        if (effectVC == null)
            return;

        // The order sets the priority: a broken state wins over a working state. Only when neither
        // applies does the defend state decide, giving SLEEP when not defending and DISABLE when
        // defending.
        if(in_gameObjState is BrokenState)
        {
            effectVC.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.HEAL); 
        }
        else if(in_gameObjState is WorkingProcessState)
        {
            effectVC.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.UPGRADE);
        }
        else if(!heroplace.IsDefendState())
        {
            effectVC.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.SLEEP);
        }
        else
        {
            effectVC.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
        }
    }
}

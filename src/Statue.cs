/*
 * Runs a statue on the builder base. It builds buff texts from the buff code and value stored for
 * the object, shows the short text in the name bubble, and reports a boost time read from the
 * world that matches the app mode. A StatueViewController is fetched lazily from the GameObject.
 * Its IsWorking flag follows state changes and lifting: on when lowered or in a normal or waiting
 * state, off when lifted.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Statue MapObject on builder base.
/// </summary>
public class Statue : BuilderMapObject
{
    /// <summary>
    /// Set on the first lookup even when no controller is found. The lookup is not retried until
    /// ResetViewController or AfterInstantiate clears the flag.
    /// </summary>
    bool m_viewControllerInited = false;
    StatueViewController m_viewController = null;

    public Statue()
        : base()
    {
    }

    void TryInitViewController()
    {
        if(m_viewControllerInited) return;
        m_viewControllerInited = true;
        if (GameObject != null)
        {
            m_viewController = GameObject.GetComponent<StatueViewController>();
        }
        

    }

    protected override void ResetViewController()
    {
        m_viewControllerInited = false;
        m_viewController = null;
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        m_viewControllerInited = false;
    }

    public static string GetBuffText(int buffCode, int buffValue)
    {
        // Both text helpers format the same template with the localized buff name and the value.
        // They differ only in the localization prefix.
        return string.Format(GlobalConstants.FormTechLabConstants.BuffDescriptionCounterText, L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, buffCode.ToString(), "shop_item_"), buffValue);
    }

    public static string GetShortBuffText(int buffCode, int buffValue)
    {
        return string.Format(GlobalConstants.FormTechLabConstants.BuffDescriptionCounterText, L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, buffCode.ToString(), "shop_item_short_"), buffValue);
    }

    /// <summary>
    /// Gets the object type.
    /// </summary>
    /// <returns>The object type.</returns>
    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Statue;
    }

    /// <summary>
    /// Gets the level as string.
    /// </summary>
    /// <returns>Level string.</returns>
    public override string GetStringLevel()
    {
        return string.Empty;
    }

    public override void Clear()
    {
        UnregisterBoost();
        base.Clear();
    }

    protected override void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
    {
        if(nameLevelBubbleScript == null) return;
        StatueItemData data = GetCurrentStatue();
        if(data == null) return;
        // The short buff text is shown with level 0. Nothing is shown when the statue data is
        // missing.
        nameLevelBubbleScript.UpdateNameLevel(data.ShortBuffText, 0, false);
    }

    public StatueItemData GetCurrentStatue()
    {
        //Statues are different so handle proper delivery here:
        StatueItemData data = AllStatues.GetStatueDataByCode(Code);
        int buffCode = GetBuffCode();
        int buffValue = GetBuffValue();
        Dictionary<string, object> itemConfig = LibProcessor.GetConfigItemByCode(buffCode);
        // The buff texts are written into the returned data only when the buff code has a config
        // item. Otherwise they keep whatever the data already held.
        if (itemConfig != null)
        {
            data.BuffText = GetBuffText(buffCode, buffValue);
            data.ShortBuffText = GetShortBuffText(buffCode, buffValue);
        }
        return data;
    }

    public int GetBuffValue()
    {
        return ClassSingleton<LibModel>.get.Get ("map", ObjectId.ToString(), "buff_value");
    }

    public int GetBuffCode()
    {
        return ClassSingleton<LibModel>.get.Get ("map", ObjectId.ToString(), "buff_type_code");
    }

    public override int BoostTill 
    {
        get 
        {
            //Custom Boosted Logic
            int boosted = 0;
            // The map data is read from the world matching the mode: visit_world in Visit,
            // opponent in battle or replay, otherwise the user's world. Battle or replay is
            // checked last, so it wins over Visit.
            Dictionary<string, object> world = ClassSingleton<LibModel>.get.world;
            if (MonoSingleton<App>.get.AppState == AppState.Visit) 
            {
                world = ClassSingleton<LibModel>.get.visit_world;
            }
            if (MonoSingleton<App>.get.BattleOrReplay())
            {
                world = ClassSingleton<LibModel>.get.opponent;
            }

            ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () => {
                boosted = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "boosted");
            });
            // A positive boosted value turns At into seconds left from the server time; otherwise
            // the result is 0.
            if (boosted > 0) {
                return At - MonoSingleton<SyncQueue>.get.serverTimeSec;
            }
            return 0;
        }
    }

    public override void OnStateChanged()
    {
        base.OnStateChanged();
        if(ObjState != null)
        {
            if(ObjState is NormalState || ObjState is WaitForNormalState)
            {
                TryInitViewController();
                if(m_viewController != null)
                {
                    m_viewController.IsWorking = true;
                }
            }
        }
    }

    protected override void OnLiftUp()
    {
        base.OnLiftUp();
        TryInitViewController();
        if(m_viewController != null)
        {
            m_viewController.IsWorking = false;
        }
    }

    protected override void OnLiftDown()
    {
        base.OnLiftDown();
        TryInitViewController();
        if(m_viewController != null)
        {
            m_viewController.IsWorking = true;
        }
    }
}

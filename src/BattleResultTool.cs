/*
 * Shows the battle result form after a battle and handles its exit and share buttons. AddForm
 * copies the outcome, loot, fame, stars and both players from the BattleMapView and the user and
 * model singletons onto FormBattleResult. It then subscribes ExitBattleHandler and
 * ShareReplayHandler and starts victory or defeat music. RemoveAllForms takes both handlers off
 * again. ShareReplayHandler depends on the At value that AddForm stores in a field, so sharing
 * works only after AddForm has run. Exit asks the app for the world again and destroys the tool.
 */
using UnityEngine;

public class BattleResultTool : ToolBase
{
    /// <summary>
    /// Set on the first exit click, so repeated clicks neither send a second world request nor
    /// destroy the tool twice.
    /// </summary>
    private bool _exitBattleClicked = false;

    /// <summary>
    /// Copied from bmv.At in AddForm. ShareReplayHandler builds the replay identifier from it and
    /// does nothing while it is zero or negative.
    /// </summary>
    private int at;
    private int fame;
    private int stars;
    private bool is_pvp;

    public BattleResultTool(MapView view)
        : base(view, true)
    {
        CameraCallbacksHere = true;
        IgnoreAndroidBackButton = true;
    }

    private void OnStarsAnimationCompleted(int g)
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormBattleResult).Name)
        {
            // The cast result is used without a null check, so this tool must be created with a
            // BattleMapView.
            BattleMapView bmv = View as BattleMapView;
            int attackerOriginalFame = bmv.OriginalFame;

            // The form comes from the GUIBehaviour singleton, so it is a shared instance.
            // RemoveAllForms must remove the callbacks, or they would stack up on the next
            // AddForm.
            FormBattleResult form         = MonoSingleton<GUIBehaviour>.Get.FindForm<FormBattleResult>();
            form.StreamingReplayMode      = false;
            form.AttackerOriginalFame     = attackerOriginalFame;
            form.Victory                  = bmv.Victory;
            form.OverallDamage            = bmv.TotalDamage;
            form.MineralsEarned           = bmv.MineralsEarned;
            form.UraniumEarned            = bmv.UraniumEarned;
            form.GoldOreEarned            = bmv.GoldOreEarned;
            form.CrystalEarned            = bmv.Crystal;
            form.HasLootBuff              = bmv.LootBuff != 0;
            form.HasCrystalBuff           = bmv.HasCrystalBuff;

            form.AttackerName             = MonoSingleton<UserInfo>.Get.userName;
            form.AttackerLevel            = MonoSingleton<UserInfo>.Get.level.ToString();

            fame = bmv.Fame;
            form.Fame = fame;

            stars = bmv.Stars;
            form.Stars = stars;

            form.UpdateResourcesGroup(bmv.Victory, bmv.PVP);

            is_pvp = bmv.PVP;
            form.PVP = is_pvp;

            at = bmv.At;

            // The defender fields are first filled from the current user info and model. The
            // delegate passed to ExecuteOnWorld together with the opponent then overwrites them,
            // and in that second pass the level comes from visitUserLevel instead of the model.
            form.DefenderName             = MonoSingleton<UserInfo>.Get.visitUserName;
            form.DefenderFame             = ClassSingleton<LibModel>.Get.Get("user", "stats", "fame").ToString();
            form.DefenderLevel            = ClassSingleton<LibModel>.Get.Get("user", "stats", "level").ToString();

            form.ShowShareReplayButton(bmv.PVP, ShareReplayTool.IsShareReplayEnabled());
            form.StarsAnimator.ReInit();
            form.StarsAnimator.OnAnimationCompleted = OnStarsAnimationCompleted;
            ShowForm(form);

            ClassSingleton<LibModel>.Get.ExecuteOnWorld(
                ClassSingleton<LibModel>.Get.opponent,
                delegate()
                {
                    form.DefenderName             = MonoSingleton<UserInfo>.Get.visitUserName;
                    form.DefenderLevel            = MonoSingleton<UserInfo>.Get.visitUserLevel.ToString();
                    form.DefenderFame             = ClassSingleton<LibModel>.Get.Get("user", "stats", "fame").ToString();
                });
                        
            form.LostUnits = bmv.GetLostUnitsInfo();
            form.UpdateWidgets();
            Forms.Add(form);
            form.ExitBattleCallback += ExitBattleHandler;
            form.ShareCallback += ShareReplayHandler;

            // Music follows the star count, not the Victory flag: any result with at least one
            // star plays victory music.
            if (bmv.Stars > 0)
                MonoSingleton<MusicManager>.Get.StartVictoryMusic();
            else
                MonoSingleton<MusicManager>.Get.StartDefeatMusic();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormBattleResult).Name);
    }

    public override void RemoveAllForms()
    {
        FormBattleResult form = FindForm<FormBattleResult>();
        if (form != null)
        {
            form.ExitBattleCallback -= ExitBattleHandler;
            form.ShareCallback -= ShareReplayHandler;
        }
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }
    
    private void ExitBattleHandler()
    {
        if (_exitBattleClicked)
        {
            return;
        }
        
        _exitBattleClicked = true;

        // A blur screen with the loading text covers the wait for the world to come back.
        MonoSingleton<App>.Get.SetBlurScreen(
            GlobalConstants.LoadingTextStrings.Loading,
            true,
            false,
            false
        );
                                
        // With TutorialLessRequests on, no request is sent. Instead a response is built from our
        // own world and received again. Otherwise the world is fetched with a request.
        if (Feature.TutorialLessRequests())
        {
            MonoSingleton<App>.Get.CreateResponseWithOurWorld();
            MonoSingleton<App>.Get.ReReceiveLastResponse(true);
        }
        else
        {
            MonoSingleton<App>.Get.SendNeedWorldRequest();
        }
        
        // The tool is destroyed at once, without waiting for the world response.
        Destroy();
    }

    private void ShareReplayHandler()
    {
        if (at <= 0)
        {
            return;
        }

        // Stars, fame and damage are read again from the view, not from the fields stored in
        // AddForm.
        SocialAPI.ShareReplayParams param = new SocialAPI.ShareReplayParams()
        {
            attacker_name = MonoSingleton<UserInfo>.Get.userName,
            defender_name = MonoSingleton<UserInfo>.Get.visitUserName,
            replay_ident = ShareUtils.generateReplayIdent(at),
            opponent_squad = MonoSingleton<UserInfo>.Get.visitSquadName,
            opponent_squad_badge = ClassSingleton<LibModel>.Get.GetDefenderSquadBadge(),
            stars = (View as BattleMapView).Stars,
            fame_count = (View as BattleMapView).Fame,
            is_attack = true,
            damage_percent =  (View as BattleMapView).TotalDamage
        };

        // When visitSquadBadge is null, the badge is cleared whatever GetDefenderSquadBadge
        // returned.
        if (MonoSingleton<UserInfo>.Get.visitSquadBadge == null)
        {
            param.opponent_squad_badge = null;
        }

        // The share dialog runs as a child tool of this one and is set up before it is attached.
        ShareReplayTool tool = new ShareReplayTool(View, param);
        tool.SetupTool();
        AddChildTool(tool);
    }
}

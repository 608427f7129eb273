/*
 * Shows one slot of a unit deploy bar: a unit icon or squad badge, a count or energy cost, stars
 * or a hero level, a hero health bar, a hero control counter, and a Normal, Selected or Locked
 * back. Refresh reads a DeployUnitsInfo and runs, in order, state reset, health bar, control
 * counter, icon and texts, back sprites, state and grayscale. The reset and the counter compare
 * the stored UnitClass with the new ClassId, so UnitClass must be assigned only after them. The
 * static OnSelected is shared by all instances: each widget subscribes on Refresh, and when
 * another widget becomes Selected it returns itself to Normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/DeployUnit")]
public class DeployUnitWidget : PureScrollItem
{
    //---------------------------------------------
    //Functions
    //---------------------------------------------
    public static CallbackDUW OnSelected;

    //---------------------------------------------
    //Vars
    //---------------------------------------------
    public PureWidget  Container;
    public PureWidget  EnergyCounterGroup;
    public PureFXFLabelWidget EnergyCountText;
    public PureSprite  EnergyCountIcon;

    public PureSprite  NormalWidget;
    public PureSprite  SelectedWidget;
    public PureSprite  LockedWidget;

    public static string WidgetName = string.Empty;
    public PureWidget HeroControlGroup;
    public PureSprite HeroDecorSprite;
    public string  NormalStateBackId;
    public string  SelectedStateBackId;
    public string  YellowBackId;


    public PureWidget  ScaleGroup;
    public PureSprite  Progress;
    public PureSprite  HeroDeployedBottomDecor;
    public PureFXFLabelWidget CountText;
    public PureFXFLabelWidget HeroLevelText;
    public PureSprite  Icon;
    public PureFXFLabelWidget HeroControlText;
    public PureWidget  StarsGroup;
    public List<PureSprite> Stars;

    private BadgeWidget m_bageWidget; // Squad badge icon

    /// <summary>
    /// Container's Y while Selected. Update slides Container toward it, and back up to 0 when not
    /// selected, at SelectedMotionSpeed units per second.
    /// </summary>
    public float _selectedStateY = 0;
    public float SelectedMotionSpeed = 0;

    /// <summary>
    /// Full width of the Progress bar, captured once so a scaled width never becomes the reference.
    /// </summary>
    private float? _progressMaxWidth;

    public float OffsetBetweenEnergyCounterAndEnergyIcon;

    public CounterSpriteAnimation TargetSpriteAnimation;

    public PureWidget HeroAbilityBorder;
    public CounterSpriteAnimation HeroAbilityBorderAnimation;

    /// <summary>
    /// Nullable so that the first assignment counts as a change even when it equals Normal, which
    /// is what the getter reports while this is null.
    /// </summary>
    [SerializeField]
    private DeployWidgetState? state;

    public DeployWidgetState State
    {
        get { return state ?? DeployWidgetState.Normal; }
        set
        {
            // The change test runs before the assignment. An equal value skips the work, and null
            // is stored but also skipped. So OnSelected fires only on a real move into Selected,
            // and repeated sets to Selected notify once.
            var changed = state != value || state == null;
            state = value;
            if (state == null || !changed) return;

            NormalWidget.Active = state == DeployWidgetState.Normal;
            SelectedWidget.Active = state == DeployWidgetState.Selected;
            LockedWidget.Active = state == DeployWidgetState.Locked;

            // Notifies every subscribed widget, this one included; the handler ignores its own
            // instance.
            if (state == DeployWidgetState.Selected)
            {
                if (OnSelected != null)
                    OnSelected(this);
            }
        }
    }

    [SerializeField] private int unitClass;
    public int UnitClass { get { return unitClass; } set { unitClass = value; } }


    [SerializeField] private int unitCount;
    public int UnitCount { get { return unitCount; } set { unitCount = value; } }


    [SerializeField] private string selectedMessage;
    public string SelectedMessage { get { return selectedMessage; } set { selectedMessage = value; } }

    /// <summary>
    /// Stops the handler being added twice to the static event when Refresh runs repeatedly.
    /// </summary>
    bool _subscribedToWidgetSelectedEvent = false;


    //---------------------------------------------
    //Unity
    //---------------------------------------------
    protected override void OnEnable()
    {
        base.OnEnable();

        ControlProgressMaxWidth();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Leaving the static event on disable keeps hidden widgets from reacting to selections;
        // the next Refresh subscribes again.
        UnsubscribeFromWidgetSelectedEvent();

        TargetSpriteAnimation.StopAnimation(true);
        HeroAbilityBorderAnimation.StopAnimation(true);
    }

    public void SubscribeToWidgetSelectedEvent()
    {
        if(_subscribedToWidgetSelectedEvent) return;
        OnSelected += OnDeployUnitWidgetSelected;
        _subscribedToWidgetSelectedEvent = true;
    }
    public void UnsubscribeFromWidgetSelectedEvent()
    {
        // Removing a handler that was never added does nothing, so this can run whether or not the
        // widget is subscribed.
        OnSelected -= OnDeployUnitWidgetSelected;
        _subscribedToWidgetSelectedEvent = false;
    }



    //---------------------------------------------
    //Functions
    //---------------------------------------------
    public void ClearProgress()
    {
        // Captures the full width if it is not yet known, so the reset below restores the original
        // width.
        ControlProgressMaxWidth();

        ScaleGroup.Active = false;
        Progress.Transform.Width = _progressMaxWidth.Value;
        Progress.Transform.UpdateTransform();
    }

    //---------------------------------------------
    //Unity
    //---------------------------------------------
    void Update()
    {
        ControlMovementOnSelectionStateChanged();
    }

    void ControlMovementOnSelectionStateChanged()
    {
        var tr = Container.Transform;
        float oldY = tr.Y;
        // When not selected, Container moves up toward 0, and only while it is below 0. When
        // selected, it moves down toward _selectedStateY, and only while it is above it. Example:
        // speed 200 and a 0.02 s smooth delta give 4 units per frame, so going from 0 to -20 takes
        // five frames, with the last step clamped.
        if (State != DeployWidgetState.Selected && tr.Y < 0)
        {
            tr.Y += Time.smoothDeltaTime * SelectedMotionSpeed;
            if (tr.Y > 0) tr.Y = 0;
        }
        else if (State == DeployWidgetState.Selected && Container.Transform.Y > _selectedStateY)
        {
            tr.Y -= Time.smoothDeltaTime * SelectedMotionSpeed;
            if (tr.Y < _selectedStateY)
            {
                tr.Y = _selectedStateY;
            }
        }

        // The transform is updated only on frames where Y actually moved.
        if (oldY != tr.Y) tr.UpdateTransform();
    }

    void OnDeployUnitWidgetSelected(DeployUnitWidget item)
    {
        if (item == this) return;

        // Another widget became Selected, so this one drops back to Normal; Locked and Normal
        // widgets keep their state.
        if (State == DeployWidgetState.Selected) State = DeployWidgetState.Normal;
    }


    public void SetStars(int number)
    {
        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].Active = false;
        }
        // Clamps to the available sprites; a zero or negative number leaves every star hidden.
        number = Mathf.Min(Stars.Count, number);
        for (int i = 0; i < number; i++)
        {
            Stars[i].Active = true;
        }
    }

    private void ControlProgressMaxWidth()
    {
        // Records the width only the first time, using the bar's width at that moment.
        if(_progressMaxWidth != null) return;

        _progressMaxWidth = Progress.Transform.Width;
    }


    //полиморфизм;
    public override void Refresh(IScrollItemData data)
    {
        SubscribeToWidgetSelectedEvent();

        // data must be a DeployUnitsInfo; any other type leaves info null, and the first use
        // throws.
        DeployUnitsInfo info = data as DeployUnitsInfo;

        // Must run before UnitClass is updated below, because it compares the old class with the
        // new one. ControlTargetSpriteAnimation has the same requirement.
        ControlStateReset(info);

        ControlHeroHpProgress(info);

        ControlTargetSpriteAnimation(info);

        UnitClass = info.ClassId;
        // ClassId -1 marks an empty slot: count, stars and icon are hidden, and no icon or texts
        // are set.
        bool activeByClassID = info.ClassId != -1;
        CountText.Active = activeByClassID;
        StarsGroup.Active = activeByClassID;
        Icon.Active = activeByClassID;
        HeroLevelText.Active = false;

        // The squad badge belongs only to class 45200. Any other class, or an empty slot, hides
        // and destroys the BadgeWidget component created by InitSquadBadge.
        if (!activeByClassID || info.ClassId != 45200)
        {
            if (m_bageWidget)
            {
                m_bageWidget.Active = false;
                Destroy(m_bageWidget);
            }
        }

        if (activeByClassID)
        {
            // Class 45200 shows the squad badge in place of the unit icon.
            if (info.ClassId == 45200)
            {
                InitSquadBadge();
                Icon.Active = false;
            }
            else
            {
                Icon.Active = true;

                FormUtility.SetIcon(
                    ref Icon,
                    info.ClassId,
                    LayerMask.LayerToName(Icon.gameObject.layer),
                    !info.Hero);
            }

            Icon.Transform.UpdateTransform();

            // A unit with an energy cost shows that cost instead of its count. Without one,
            // non-heroes show their count and heroes show neither.
            EnergyCounterGroup.Active = info.Energy != null;
            if (info.Energy != null)
            {
                CountText.Active = false;
                SetupEnergyCounter(info);
            }
            else
            {
                CountText.Active = !info.Hero;
                CountText.Text = info.Count.ToString();
            }

            // Heroes show a level number instead of stars.
            SetStars(info.Hero ? 0 : info.Level);
            HeroLevelText.Active = info.Hero;
            HeroLevelText.Text = info.Level.ToString();
        }


        ControlSelectedBackSprite(info);

        // True when the unit has no energy cost or the user's energy reaches it. Example: cost 7
        // passes with energy 7 and fails with energy 5.
        bool HasEnergy = info.Energy == null || !(MonoSingleton<UserInfo>.get.energy < info.Energy.Value);
        ControlState(info, activeByClassID, HasEnergy);

        // Gray when the unit is disabled, unaffordable, out of units or a locked hero. State was
        // set just above, so the hero check sees the new state.
        bool gray = info.Disabled || !HasEnergy || info.Count == 0 || (info.Hero && State == DeployWidgetState.Locked);
        ControlGrayScale(gray);

        // Snaps Container to the end position for the current state, so a refresh shows no slide;
        // Update animates only later state changes.
        Container.Transform.Y = (State == DeployWidgetState.Selected) ? _selectedStateY : 0;
        Container.Transform.UpdateTransform();
    }

    void ControlStateReset(DeployUnitsInfo info)
    {
        if (UnitClass != info.ClassId)
        {
            State = DeployWidgetState.Normal;
        }
    }

    /// <summary>
    /// The UseLeftCount seen at the last refresh, used to detect a drop between refreshes. Null
    /// means there is no earlier value for this hero.
    /// </summary>
    int? _lastUserLeftCount = null;
    void ControlTargetSpriteAnimation(DeployUnitsInfo info)
    {
        //Сбрасываем _lastUserLeftCount При замене юнита
        if (!info.Hero || UnitClass != info.ClassId) _lastUserLeftCount = null;

        HeroControlGroup.Active = false;
        // The counter stays hidden for non-heroes, or when ConfigConstants.hero_control is 0.
        if (!info.Hero || ConfigConstants.hero_control == 0) return;

        bool isAnimationPlayed = info.UseControlCount > 0 && TargetSpriteAnimation.Running;
        // A drop counts only when the number decreased, for example 3 at the last refresh and 2
        // now. An increase or the first refresh does not count.
        bool CountChanged = _lastUserLeftCount != null && _lastUserLeftCount.Value > info.UseLeftCount;
        // Shown while the hero can control a target, right after a use, or while the use animation
        // is still running with uses left. It is always hidden for a dead hero.
        HeroControlGroup.Active = (info.HeroHasAbilityToControlTarget() || CountChanged || isAnimationPlayed) && info.HeroCurrentState != DeployUnitsInfo.HeroState.Died;

        HeroControlText.Text = info.UseLeftCount.ToString();
        if(info.HeroCurrentState != DeployUnitsInfo.HeroState.Died && CountChanged)
        {
            // The callback reads info.UseLeftCount when the animation ends, and hides the counter
            // if no uses remain at that point.
            TargetSpriteAnimation.StartAnimation((CounterSpriteAnimation sender, bool res)=> {
                if(info.UseLeftCount==0) HeroControlGroup.Active = false;
                return;
            });
        }
        _lastUserLeftCount = info.UseLeftCount;
    }

    void ControlState(DeployUnitsInfo info, bool activeByClassID, bool HasEnergy)
    {
        if (!info.Hero)
        {
            if (activeByClassID)
            {
                // A non-hero with a class is Locked when out of units or energy, and otherwise
                // takes the state supplied by info. An empty slot takes info.State directly.
                State = (info.Count == 0 || !HasEnergy)
                    ? DeployWidgetState.Locked
                    : info.State;
            }
            else
                State = info.State;
        }
        else
        {
            // A hero is Locked when dead, or when it can neither control a target nor deploy
            // through a perk.
            State = info.HeroCurrentState == DeployUnitsInfo.HeroState.Died || !info.HeroCanControlTargetOrHasPerkToDeploy()
                ? DeployWidgetState.Locked
                : info.State;
        }
    }

    private void ControlHeroHpProgress(DeployUnitsInfo info)
    {
        ControlProgressMaxWidth();

        // The bar shows only for a hero in an active state with health above float.Epsilon.
        bool aa = info.Hero && info.HeroIsAtActiveState() && info.HeroLeftHpPart > float.Epsilon;
        ScaleGroup.Active = aa;
        if(aa)
        {
            // Width scales with the remaining health fraction. Example: full width 120 and
            // HeroLeftHpPart 0.25 give 30.
            Progress.Transform.Width = _progressMaxWidth.Value * info.HeroLeftHpPart;
            Progress.Transform.UpdateTransform();
    }
    }

    private void InitSquadBadge()
    {
        SyncData.Badge badge = null;

        // Falls back to the default badge when the squad info or its badge is missing.
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
        {
            badge = ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge;
        }

        if (badge == null)
        {
            badge = SyncData.Badge.GetDefaultBage();
        }

        // The badge object is created once and reused. After it is destroyed for a non-badge
        // class, Unity's equality makes it compare to null, so a new one is created here.
        if (m_bageWidget == null)
        {
            m_bageWidget = new GameObject("_squadBadge").AddComponent<BadgeWidget>();
        }

        m_bageWidget.InitWithBadge(badge);
        m_bageWidget.SyncWithSprite(Icon);
        m_bageWidget.SetScale(ConfigConstants.badge_dbl_deploy_widget_scale, ConfigConstants.badge_single_deploy_widget_scale);
    }

    void SetupEnergyCounter(DeployUnitsInfo info)
    {
        EnergyCountText.Text = PureTextHelper.ToDigitNumber(info.Energy.Value);
        // Places the icon to the left of the text, with its right edge
        // OffsetBetweenEnergyCounterAndEnergyIcon before the text's X minus the text width.
        // Example: text X 40, text width 30, offset 4 and icon width 20 give icon X = 40 - 30 - 4
        // - 10 = -4.
        EnergyCountIcon.Transform.X = EnergyCountText.Transform.X - EnergyCountText.GetTextWidth() - OffsetBetweenEnergyCounterAndEnergyIcon - EnergyCountIcon.Transform.Width/2;
        EnergyCountIcon.Transform.UpdateTransform();
    }

    public void ControlGrayScale(bool gray)
    {
        Icon.SetGrayscalesValueForStates(gray);
        NormalWidget.SetGrayscalesValueForStates(gray);
        SelectedWidget.SetGrayscalesValueForStates(gray);
        LockedWidget.SetGrayscalesValueForStates(gray);
        EnergyCountIcon.SetGrayscalesValueForStates(gray);

        // The badge exists only for class 45200.
        if (m_bageWidget != null)
        {
            m_bageWidget.SetGrayscalesValueForStates(gray);
        }

        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].SetGrayscalesValueForStates(gray);
        }
    }

    public void ControlSelectedBackSprite(DeployUnitsInfo info)
    {
        // Both decorations are hidden first, so each refresh starts from the plain backs.
        HeroDecorSprite.Active = false;
        HeroAbilityBorder.Active = false;   //PERK: 1

        if (!info.Hero)
        {
            FormUtility.SetImageFromAtlas(SelectedWidget.NormalState.Sprite, SelectedStateBackId);
            FormUtility.SetImageFromAtlas(NormalWidget.NormalState.Sprite, NormalStateBackId);
        }
        else
        {
            // A deployed hero with a usable deploy perk gets the yellow back in both the normal
            // and the selected state.
            bool IsHeroDeployed = info.HeroCurrentState == DeployUnitsInfo.HeroState.HeroDeployed && info.HeroHasAndCanPerkToDeploy();
            HeroAbilityBorder.Active = IsHeroDeployed;                       //PERK: 1

            FormUtility.SetImageFromAtlas(SelectedWidget.NormalState.Sprite, IsHeroDeployed ? YellowBackId : SelectedStateBackId);
            FormUtility.SetImageFromAtlas(NormalWidget.NormalState.Sprite, IsHeroDeployed ? YellowBackId : NormalStateBackId);

            // The border animation runs only while that hero is also Selected and is stopped
            // otherwise. The border itself stays visible for a deployed hero either way.
            if (IsHeroDeployed && State == DeployWidgetState.Selected)               //PERK: 1
            {
                HeroAbilityBorder.Active = true;
                if (!HeroAbilityBorderAnimation.Running)
                    HeroAbilityBorderAnimation.StartAnimation(null);
            }
            else
            {
                HeroAbilityBorderAnimation.StopAnimation(true);
            }
        }
    }

    public void Clear()
    {
        // int.MinValue matches no real ClassId, so the next Refresh treats the slot as a new unit
        // and resets both the state and the control counter history.
        UnitClass = int.MinValue;
        State = DeployWidgetState.Normal;
        Container.Transform.Y = 0;
        Container.Transform.UpdateTransform();
        UnitCount = 0;
        CountText.Text = string.Empty;
        HeroLevelText.Text = string.Empty;
        EnergyCountText.Text = string.Empty;
        SetStars(0);
    }

}

/*
 * Shows the player's recent attacks in a scroll list, with their summed fame. Setting LastAttacks
 * or enabling the form clears _scrollUpdated. LateUpdate then rebuilds the scroll once for that
 * change. After the scroll reports that it is initialized, it is locked when all attacks fit in
 * view.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormLastAttacks : PureForm
{
    public Callback OnCloseClickedCallback;

    public SyncData.Attack[] LastAttacks
    {
        get { return _lastAttacks; }
        set
        {
            _lastAttacks = value;
            // Marks the scroll stale so the next LateUpdate rebuilds it from the new array.
            _scrollUpdated = false;
            fxLog.Debug(this, "Last Attacks were set -> (_lastAttacks == null) = " +
                              (_lastAttacks == null) +
                              (_lastAttacks != null ? "  _lastAttacks.Length = " + _lastAttacks.Length : string.Empty));
        }
    }

    private SyncData.Attack[] _lastAttacks;

    public PureFXFLabelWidget TitleSprite;
    public PureFXFLabelWidget TotalLabelSprite;
    public PureFXFLabelWidget MessageLabelSprite;
    public PureFXFLabelWidget TotalFame;
    public PureFXFLabelWidget ButtonTextSprite;

    public exSpriteFontStyle FameCounterWinStyle;
    public exSpriteFontStyle FameCounterLossStyle;

    public PureScrollList Scroll;

    private bool _scrollUpdated;
    private bool _subscribedToScrollInitialized;

    protected override void OnEnable()
    {
        base.OnEnable();

        TitleSprite.Text = GlobalConstants.FormLastAttacksConstants.TitleText;
        TotalLabelSprite.Text = GlobalConstants.FormLastAttacksConstants.TotalLabelText;
        MessageLabelSprite.Text = GlobalConstants.FormLastAttacksConstants.YouHaveBeenAttackedText;
        ButtonTextSprite.Text = GlobalConstants.DialogStrings.Ok;

        _scrollUpdated = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromScrollInitialized();
    }

    private void LateUpdate()
    {
        ControlScrollUpdate();
    }

    private void CheckScrollNeedToBeLocked()
    {
        // The scroll is locked when the attacks fit within one fewer than the visible slots. For
        // example, with VisibleItems 5 it locks for up to 4 attacks and scrolls for 5 or more.
        Scroll.Locked = _lastAttacks != null && 
            _lastAttacks.Length <= Scroll.VisibleItems - 1;
    }

    private void ControlScrollUpdate()
    {
        if (!_scrollUpdated)
        {
            UpdateScroll();
            _scrollUpdated = true;
        }
    }

    private void UpdateScroll()
    {
        // The scroll is hidden while its data is rebuilt. It is shown again only when attacks
        // exist; a null array leaves it inactive with an empty list.
        Scroll.Active = false;

        if (_lastAttacks != null)
        {
            int totalFame = 0;

            foreach (var attack in _lastAttacks)
            {
                totalFame += attack.fame;
            }

            // Only a positive total gets a plus sign and the win style. A total of 0 shows "0"
            // and, like a negative total, uses the loss style.
            TotalFame.Text = totalFame > 0
                ? string.Format("+{0}", totalFame)
                : string.Format("{0}", totalFame);

            if (totalFame > 0)
            {
                TotalFame.FontStyle = FameCounterWinStyle;
            }
            else
            {
                TotalFame.FontStyle = FameCounterLossStyle;
            }

            // Each attack is passed to the scroll directly as its item data.
            var scrollData = new List<IScrollItemData>(_lastAttacks);

            SubscribeToScrollInitialized();
            Scroll.Active = true;
            Scroll.Refresh(scrollData);
        }
        else
        {
            Scroll.Refresh(new List<IScrollItemData>());
        }
    }

    private void SubscribeToScrollInitialized()
    {
        if (_subscribedToScrollInitialized)
        {
            return;
        }

        Scroll.ScrollInitializedCallback += ScrollInitialized;
        _subscribedToScrollInitialized = true;
    }

    private void UnsubscribeFromScrollInitialized()
    {
        Scroll.ScrollInitializedCallback -= ScrollInitialized;
        _subscribedToScrollInitialized = false;
    }

    private void ScrollInitialized(object obj)
    {
        CheckScrollNeedToBeLocked();
        UnsubscribeFromScrollInitialized();
    }

    private void Close_PureMessage(object sender)
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback();
        }
    }
}

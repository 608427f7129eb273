/*
 * Shows a squad badge on both sides of the command center. ResetBadge picks the badge by app
 * state: the own squad's badge in the builder, the visited squad's badge in visit, and the
 * defender's badge in battle or replay. It rebuilds the left and right icon sprites under their
 * anchor transforms only when that badge differs from the stored one. Enabling the component
 * refreshes the badge and disabling it destroys the icons, while the static helper lets other code
 * refresh the badge on a map view's command center.
 */
using UnityEngine;

public class CC_SquadBadgeEffect : MonoBehaviour {
    private SyncData.Badge m_currentBadge = null;

    public Transform BageTransformR = null;
    public Transform BageTransformL = null;

    private bool m_badgeIconsIsCreated = false;
    private GameObject m_badgeIconR = null;
    private GameObject m_badgeIconL = null;

    private const float ICON_SCALE_FACTOR = 0.012f;
    private const float ICON_OFFSET_FACTOR = -0.1f;

    /// <summary>
    /// Does nothing if the view, its command center or that center's game object is missing, or if
    /// this component is not attached to it.
    /// </summary>
    public static void ResetCcSquadBadgeEffect(MapView in_view) {
        if (in_view != null && in_view.CommandCenter != null && in_view.CommandCenter.GameObject != null) {
            CC_SquadBadgeEffect bageEffect = in_view.CommandCenter.GameObject.GetComponent<CC_SquadBadgeEffect>();
            if (bageEffect != null) {
                bageEffect.ResetBadge();
            }
        }
    }

    private void OnEnable() {
        ResetBadge();
    }

    private void OnDisable() {
        ClearBadgeObjects();
    }

    /// <summary>
    /// Any app state not listed below leaves the badge null, which clears the icons.
    /// </summary>
    private void ResetBadge() {
        LibModel model = ClassSingleton<LibModel>.@get;
        SyncData.Badge badge = null;
        switch (MonoSingleton<App>.@get.AppState) {
            case AppState.Builder:
                if (model.squadId != 0 && model.OurSquadBasicInfo != null) {
                    badge = model.OurSquadBasicInfo.badge;
                }
                break;
            case AppState.Visit:
                if (MonoSingleton<UserInfo>.@get.visitSquadBadge != null) {
                    badge = MonoSingleton<UserInfo>.@get.visitSquadBadge;
                }
                break;
            case AppState.Battle:
            case AppState.Replay:
                if(model.GetDefenderSquadBadge() != null) {
                    badge = model.GetDefenderSquadBadge();
                }
                break;
        }

        if (badge != null) {
            // The new badge is compared with Equals, so repeated calls with an equal badge keep
            // the existing icons instead of recreating them.
            if (m_currentBadge == null || !badge.Equals(m_currentBadge)) {
                ClearBadgeObjects();
                // The value from CreateCloneBage is what the next call compares against.
                m_currentBadge = SyncData.Badge.CreateCloneBage(badge);
                CreateAndPrepareBadgeIcon(ref m_badgeIconL, badge, true);
                CreateAndPrepareBadgeIcon(ref m_badgeIconR, badge, false);
                m_badgeIconsIsCreated = true;
            }
        } else {
            ClearBadgeObjects();
        }
    }

    private void ClearBadgeObjects() {
        // The stored badge is cleared even when no icons exist, so the next ResetBadge always
        // rebuilds.
        m_currentBadge = null;
        if(m_badgeIconsIsCreated) {
            m_badgeIconsIsCreated = false;
            if(m_badgeIconR != null) {
                Destroy(m_badgeIconR.gameObject);
            }
            if (m_badgeIconL != null) {
                Destroy(m_badgeIconL.gameObject);
            }
            m_badgeIconR = null;
            m_badgeIconL = null;
        }
    }

    /// <summary>
    /// Writes the new sprite into the passed field by ref; on a null result that field stays null
    /// and nothing is parented. Otherwise the icon gets this component's layer and is placed under
    /// the chosen anchor with a small negative local z offset, unit scale and no rotation.
    /// </summary>
    private void CreateAndPrepareBadgeIcon(ref GameObject in_gameObject, SyncData.Badge in_badge, bool in_left) {
        in_gameObject = BadgeWidgetHelper.CreateBadgeIconSprite(in_badge, "CC_badge_icon(gen)", ICON_SCALE_FACTOR);
        if (in_gameObject == null) {
            return;
        }
        FormUtility.SetLayer(gameObject.layer, in_gameObject);
        in_gameObject.transform.parent = in_left ? BageTransformL : BageTransformR;
        in_gameObject.transform.localPosition = new Vector3(0f, 0f, ICON_OFFSET_FACTOR);
        in_gameObject.transform.localScale = Vector3.one;
        in_gameObject.transform.localRotation = Quaternion.identity;
    }
}

/*
 * Fills one row of the last-attacks list from an attack record: result text and its style,
 * attacker level and name, and how long ago the battle started.
 */
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/LastAttackItem")]
public class LastAttackItem : PureScrollItem
{
    public PureFXFLabelWidget CounterLevel;
    public PureFXFLabelWidget PlayerName;
    public PureFXFLabelWidget ResultText;
    public PureFXFLabelWidget CounterTime;

    public exSpriteFontStyle TextResultWinStyle;
    public exSpriteFontStyle TextResultLossStyle;

    public override void Refresh(IScrollItemData data)
    {
        SyncData.Attack attack = data as SyncData.Attack;

        // Any stars for the attacker count as a loss for the player. A sign is shown only for
        // non-zero fame, e.g. fame 30 or -30 formats as "-" and 30, while fame 0 formats as no
        // sign and 0.
        if (attack.stars > 0)
        {
            ResultText.FontStyle = TextResultLossStyle;
            ResultText.Text = string.Format(GlobalConstants.FormLastAttacksConstants.YouLostFormat,
                attack.fame == 0 ? string.Empty : "-",
                Mathf.Abs(attack.fame));
        }
        else
        {
            ResultText.FontStyle = TextResultWinStyle;
            ResultText.Text = string.Format(GlobalConstants.FormLastAttacksConstants.YouWonFormat,
                attack.fame == 0 ? string.Empty : "+",
                Mathf.Abs(attack.fame));
        }
        
        CounterLevel.Text = attack.attacker_level.ToString();

        PlayerName.Text = attack.attacker_name;

        // Elapsed seconds, taken as the sync queue's server clock minus the battle start time.
        int timeAgo = MonoSingleton<SyncQueue>.instance.serverTimeSec - attack.battle_started_at;

        CounterTime.Text = string.Format(GlobalConstants.FormLastAttacksConstants.TimeFormat, FormUtility.FormatSeconds(timeAgo, true, true));
    }
}

/*
 * Defines view actions that carry game events to the UI together with a ready-made rich-text
 * Description, plus the per-entry records of damage and healing those actions list. The damage and
 * heal actions keep both a target-to-amount map and a list of log entries. Each log entry becomes
 * one line of the Description, and the logger reads the same entries to build its chat lines.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EpicServerCore
{
    public class DealDamageAction : ViewAction
    {
        /// <summary>
        /// The name passed to the base is fixed; per-event detail goes into Description, built from
        /// damageLogData. An empty list gives an empty Description.
        /// </summary>
        public DealDamageAction(Dictionary<EffectTarget, int> damageData, List<DamageLogData> damageLogData, string uiEffectId = "") : base("Deal multiple damage")
        {
            UiEffectId = uiEffectId;
            DamageData = damageData;
            DamageLogData = damageLogData;

            StringBuilder sb = new StringBuilder();

            foreach (DamageLogData d in damageLogData)
            {
                // Each entry gives one line with source and target as linked, quoted names.
                // Example: source S dealing 2 to target T reads 'S' dealt 2 damage to 'T', each
                // name linked by its string id.
                sb.AppendLine(string.Format("<link=\"card:{0}\"><u>'{1}'</u></link> dealt {2} damage to <link=\"card:{3}\"><u>'{4}'</u></link>"
                    ,d.SourceStringId, d.SourceName, d.Damage, d.TargetStringId, d.TargetName));
            }

            Description = sb.ToString();
        }

        public string UiEffectId { get; set; }
        public Dictionary<EffectTarget, int> DamageData { get; set; }
        public List<DamageLogData> DamageLogData { get; set; }
    }

    public class GainGoldAction : ViewAction
    {
        /// <summary>
        /// The gold amount written into the description is the literal 1, whatever the source; the
        /// alignment string is stored as given.
        /// </summary>
        public GainGoldAction(string alignment, string sourceId, string sourceName, int playerId, string playerName, string uiEffectId = "") : base("Add gold")
        {

            Alignment = alignment;
            PlayerId = playerId;
            PlayerName = playerName;
            Description = string.Format("<link=\"card:{0}\"><u>'{1}'</u></link> added {2} gold to {3}</link>", sourceId, sourceName, 1, PlayerName);
        }
        
        public string UiEffectId { get; set; }
        public string Alignment {get; set;}
        public int PlayerId { get; set; }
        public string PlayerName { get; set; }
    }

    public class GainHealthAction : ViewAction
    {
        /// <summary>
        /// Mirrors DealDamageAction, with Heal amounts and "added health" wording, one Description
        /// line per heal entry.
        /// </summary>
        public GainHealthAction(Dictionary<EffectTarget, int> healData, List<HealLogData> healLogData, string uiEffectId = "") : base("Heal targets")
        {
            UiEffectId = uiEffectId;
            HealData = healData;
            HealLogData = healLogData;

            StringBuilder sb = new StringBuilder();

            foreach (HealLogData d in healLogData)
            {
                sb.AppendLine(string.Format("<link=\"card:{0}\"><u>'{1}'</u></link> added {2} health to <link=\"card:{3}\"><u>'{4}'</u></link>"
                    , d.SourceStringId, d.SourceName, d.Heal, d.TargetStringId, d.TargetName));
            }

            Description = sb.ToString();
        }

        public string UiEffectId { get; set; }
        public Dictionary<EffectTarget, int> HealData { get; set; }
        public List<HealLogData> HealLogData { get; set; }

    }

    public class InitUiAction : ViewAction
    {
        /// <summary>
        /// The base name is built from both players' names, so the constructor dereferences both
        /// arguments before storing them.
        /// </summary>
        public InitUiAction(PlayerData player, PlayerData opponent) : base(string.Format("Started game for {0} vs {1}", player.Name, opponent.Name))
        {
            Player = player;
            Opponent = opponent;
        }

        public PlayerData Player { get; set; }
        public PlayerData Opponent { get; set; }

    }
}

/// <summary>
/// Its values are set once in the constructor; the private setters keep outside code from changing
/// them afterwards.
/// </summary>
public class DamageLogData
{
    public DamageLogData(string sourceName, string sourceStringId, string targetName, string targetStringId, int targetHealth, int damage)
    {
        SourceName = sourceName;
        SourceStringId = sourceStringId;
        TargetName = targetName;
        TargetStringId = targetStringId;
        TargetHealth = targetHealth;
        Damage = damage;
    }

    public string SourceName { get; private set; }
    public string SourceStringId { get; private set; }
    public string TargetName { get; private set; }
    public string TargetStringId { get; private set; }
    public int TargetHealth { get; private set; }
    public int Damage { get; private set; }
}

/// <summary>
/// Serializable with public fields. The copy constructor copies each field one by one, so a new
/// field has to be added there as well.
/// </summary>
[Serializable]
public class HealLogData
{
    public int PlayerId;
    public string SourceName;
    public string SourceStringId;
    public string TargetName;
    public string TargetStringId;
    public int Heal;

    public HealLogData()
    {

    }

    public HealLogData(HealLogData src)
    {
        PlayerId = src.PlayerId;
        SourceName = src.SourceName;
        SourceStringId = src.SourceStringId;
        TargetName = src.TargetName;
        TargetStringId = src.TargetStringId;
        Heal = src.Heal;
    }
}

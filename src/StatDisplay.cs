/*
 * Builds a rich-text stat block for one character and writes it to a UI Text. Each stat adds the
 * value in CombatStats to the same value in the Inventory. StatSource and Equipment must be set
 * before DrawStats or GetRichTextStatblock is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatDisplay : MonoBehaviour
{
    [Header("Set on instance")]
    public Text DisplayArea;
    public StatusPanelActions Actions;

    [Header("Script set when used")]
    public CombatStats StatSource;
    public Inventory Equipment;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public string GetRichTextStatblock()
    {
        CombatStats stats = StatSource;
        Inventory inv = Equipment;
        int level = stats.HitDice + inv.HitDice;
        string hp = CombatAttack.GenHpStat(stats, inv);
        string ac = CombatAttack.GenAcStat(stats, inv);
        int initMod = stats.Initiative + inv.Initiative;
        int meleeMod = stats.Melee + inv.Melee;
        int flatHpMod = stats.HitPointMod + inv.HitPointMod;
        // Damage comes from the main-hand item, or from the character's best damage aspect when
        // that slot is empty. For example, 1 roll of size 6 reads 1d6+2 with mod 2, 1d6 with mod
        // 0, and 1d6-1 with mod -1, where the minus comes from the number itself.
        Aspect damageAspect = inv.MainHandSlot;
        if (damageAspect == null)
        {
            damageAspect = stats.GetBestDamageAspect();
        }
        int damageMod = stats.MeleeDamage + inv.GetTotalModFromAllEquiped("Melee Damage");
        string damageRoll = damageAspect.DamageRolls + "d" + damageAspect.DamageSize + (damageMod > 0 ? "+" : "");
        damageRoll += damageMod == 0 ? "" : damageMod.ToString();

        string statblock = StatSource.gameObject.name + "\n";
        string color = "white";

        statblock += $"<color={color}>Level:</color> {level}\n";
        statblock += $"{hp}\n";
        // The plus sign is added only for a mod of 0 or more, since a negative number prints its
        // own minus; HdSize 8 with mod 0 reads D8+0.
        statblock += $"<color={color}>Hit Die:</color> D{stats.HdSize}" + (flatHpMod < 0 ? "" : "+") + $"{flatHpMod}\n";
        statblock += $"{ac}\n";
        statblock += $"<color={color}>Initiative Modifier:</color> {initMod}\n";
        statblock += $"<color={color}>Melee Modifier:</color> {meleeMod}\n";
        statblock += $"<color={color}>Damage:</color> {damageRoll}\n";
        statblock += CombatAttack.GetConditionList(stats);

        return statblock;

    }

    public void DrawStats()
    {
        Actions.Setup(StatSource, gameObject);
        DisplayArea.text = GetRichTextStatblock();
    }
}

/*
 * Resolves melee attacks and obstacle hazards between combatants and redraws the combat stat
 * panels. A caller fills the attacker, defender, inventory, sound, panel and parent fields, then
 * calls MeleeAttack. That rolls d20 plus melee modifiers against 10 plus armour. On a hit,
 * _resolveHit adds wounds, wakes a sleeping defender, and either kills it or plays hit feedback,
 * then refreshes the panels. A combatant dies once its wounds reach total hit points plus its
 * inventory's HitPointMod. After a death, the active children of the shared parent decide whether
 * combat continues, world mode resumes or the game-over screen runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CombatAttack
{
    public CombatStats AttackerStats;
    public CombatStats DefenderStats;
    /// <summary>
    /// Every combatant is a child of this transform; its side is decided by whether it carries a
    /// CombatPlayerMover or a CombatMobMover.
    /// </summary>
    public Transform MobParent;
    public ModeSwitcher Mode;
    public Inventory AttackerInventory;
    public Inventory DefenderInventory;

    public AudioSource AttackSound;
    public AudioSource DamageSound;
    public AudioSource KillSound;

    public Text PlayerStatPanel;
    public Text MobStatPanel;

    public const string LABEL_COLOR = "white";

    /// <summary>
    /// Builds three rich-text lines: the object name in orange, then HP and AC, then the
    /// comma-separated condition names.
    /// </summary>
    public static string GenCombatStatShort(CombatStats stats, Inventory inv)
    {
        string result = "";
        result += $"<color=orange>{stats.gameObject.name}</color>\n";
        result += $"{GenHpStat(stats, inv)} {GenAcStat(stats, inv)}\n";
        result += GetConditionList(stats);

        return result;
    }

    public static string GenHpStat(CombatStats stats, Inventory inv)
    {
        // HP is shown against the inventory-adjusted maximum, the same total deaths compare wounds
        // with.
        int maxHp = stats.GetTotalHitPoints() + inv.HitPointMod;
        int wounds = stats.AccumulatedWounds;

        int currentHP = maxHp - wounds;
        // Overkill is shown as 0 rather than a negative number. Example: 20 hit points plus
        // HitPointMod 4 gives 24; 15 wounds leave 9, ratio 0.375, so the value is drawn orange.
        if (currentHP < 0) currentHP = 0;

        string hpColor;
        float hpRatio = currentHP / (float)maxHp;

        if (hpRatio < 0.25f)
        {
            hpColor = "red";
        }
        else if (hpRatio < 0.5f)
        {
            hpColor = "orange";
        }
        else if (hpRatio < 0.75f)
        {
            hpColor = "yellow";
        }
        else
        {
            hpColor = "lime";
        }

        return $"<color={LABEL_COLOR}>HP: </color><color={hpColor}>{currentHP}</color>/{maxHp}";
    }

    public static string GenAcStat(CombatStats stats, Inventory inv)
    {
        // Same formula as _calcAc, so the displayed AC is the number attack rolls are compared
        // against.
        int ac = 10 + stats.TotalArmorMod + inv.ArmorMod;
        return $"<color={LABEL_COLOR}>AC: </color>{ac}";
    }

    public static string GetConditionList(CombatStats stats)
    {
        string result = "";
        // With an empty list lastIndex is -1 but the loop body never runs, so the result is an
        // empty string. The separator is skipped once the current condition equals the last
        // element.
        int lastIndex = stats.ConditionList.Count - 1;
        foreach (Aspect con in stats.ConditionList)
        {
            result += con.Name;
            if (con == stats.ConditionList[lastIndex])
                break;
            result += ", ";
        }

        return result;
    }

    public static void ApplyObstacleDamage(CombatStats stats, ObstacleProperties obstacle, ModeSwitcher mode)
    {
        // Obstacles with Damage off do nothing, not even log a message.
        if (!obstacle.Damage) return;

        MessageHistory.Instance.Record(LogLevel.Combat, $"{obstacle.DamageMessage}");
        int damage = 0;
        for (int i = 0; i < obstacle.DamageRolls; i += 1)
        {
            // Integer Random.Range excludes its upper bound, so the + 1 makes each roll 1 to
            // DamageSize; two rolls of size 6 give 2 to 12. Zero rolls deal 0 but still log and
            // show the hit visual.
            damage += UnityEngine.Random.Range(1, obstacle.DamageSize + 1);
        }
         
        stats.AccumulatedWounds += damage;

        _doHitVisual(stats.gameObject, damage);
        
        // This static path has no defender fields, so it reads the Inventory from the damaged
        // object itself and uses _killVictim instead of _killDefender.
        if (stats.AccumulatedWounds >= stats.GetTotalHitPoints() + stats.GetComponent<Inventory>().HitPointMod)
        {
            _killVictim(stats, mode);
        }

    }

    public void MeleeAttack()
    {
        int attackRoll = _calcAttackRoll(AttackerStats, AttackerInventory);
        int defenderAc = _calcAc(DefenderStats, DefenderInventory);
        // Damage is rolled before the hit test, so random numbers are drawn even on a miss.
        int attackWounds = _calcDamage(AttackerStats, AttackerInventory);

        MessageHistory cmh = MessageHistory.Instance;

        // hit
        if (attackRoll >= defenderAc)
        {
            // Ties hit. Example: a roll of 12 + Melee 2 + main-hand mod 1 = 15 against 10 + armour
            // 3 + inventory 1 = 14 is a hit.
            _resolveHit(attackWounds);
        }
        else // miss
        {
            AttackSound.Play();
            cmh.Record(LogLevel.Combat, $"{AttackerStats.gameObject.name} misses!");
        }
    }

    public void UpdateStatBoxes()
    {
        string playerStats = "";
        string mobStats = "";

        foreach (Transform combatant in MobParent)
        {
            // A combatant killed this frame is deactivated but not yet destroyed.
            if (combatant.gameObject.activeSelf == false) continue;
            CombatStats stats = combatant.GetComponent<CombatStats>();
            Inventory inv = combatant.GetComponent<Inventory>();
            CombatPlayerMover playerMover = combatant.GetComponent<CombatPlayerMover>();
            CombatMobMover mobMover = combatant.GetComponent<CombatMobMover>();

            bool isPlayer = playerMover != null;
            bool isMob = mobMover != null;

            // An object with both mover components lands in the player panel, and one with neither
            // is left out. Both panels are overwritten on every call.
            if (isPlayer)
            {
                playerStats += $"{GenCombatStatShort(stats, inv)}\n\n";
            }
            else if (isMob)
            {
                mobStats += $"{GenCombatStatShort(stats, inv)}\n\n";
            }

        }

        PlayerStatPanel.text = playerStats;
        MobStatPanel.text = mobStats;
    }

    private int _calcAttackRoll(CombatStats attackerStats, Inventory attackerInventory)
    {
        // Random.Range(1, 21) yields 1 to 20.
        return UnityEngine.Random.Range(1, 21) + attackerStats.Melee + attackerInventory.GetMainhandMeleeMod();
    }

    private int _calcAc(CombatStats defenderStats, Inventory defenderInventory)
    {
        // These checks only log; the sum below still reads both arguments.
        if (defenderStats == null) Debug.LogError("defenderStats null");
        if (defenderInventory == null) Debug.LogError("defenderInv null");
        return 10 + defenderStats.TotalArmorMod + defenderInventory.ArmorMod;
    }

    private int _calcDamage(CombatStats attackerStats, Inventory attackerInventory)
    {
        // The main-hand item takes priority, then the stats' best damage aspect; with neither, the
        // attack deals 0 and skips the minimum of 1 below.
        Aspect meleeDamageAspect = attackerInventory.MainHandSlot;
        if (meleeDamageAspect == null)
        {
            meleeDamageAspect = attackerStats.GetBestDamageAspect();
            if (meleeDamageAspect == null)
            {
                Debug.LogWarning("Attacker has no means to attack!");
                return 0;
            }
        }
        
        int meleeSize = meleeDamageAspect.GetIntValue("Damage Size");
        int meleeRolls = meleeDamageAspect.GetIntValue("Damage Rolls");

        int totalDamage = 0;
        for (int i = 0; i < meleeRolls; i++)
        {
            totalDamage += UnityEngine.Random.Range(1, meleeSize + 1);
        }

        totalDamage += attackerStats.MeleeDamage + attackerInventory.MeleeDamage;
        // Flat bonuses can be negative, so the total is floored at 1: one roll of 3 with
        // MeleeDamage -4 still deals 1.
        totalDamage = totalDamage < 1 ? 1 : totalDamage;
        return totalDamage;
    }

    private void _resolveHit(int damage)
    {
        DefenderStats.AccumulatedWounds += damage;
        MessageHistory.Instance.Record(LogLevel.Combat, $"{AttackerStats.gameObject.name} hits {DefenderStats.gameObject.name} for {damage} damage! ");

        // remove asleep
        if (DefenderStats.HasCondition("Asleep"))
        {
            DefenderStats.RemoveCondition("Asleep");
        }

        // if defender hp < target hp
        if (DefenderStats.AccumulatedWounds >= DefenderStats.GetTotalHitPoints() + DefenderInventory.HitPointMod)
        {
            // A kill plays only the kill sound; the hit visual is shown only to survivors.
            _killDefender(AttackerStats, DefenderStats, MobParent, Mode);
            KillSound.Play();
        }
        else
        {
            DamageSound.Play();
            _doHitVisual(DefenderStats.gameObject, damage);
        }

        // Runs after any kill, so a defeated combatant, already inactive, drops out of the panels.
        UpdateStatBoxes();
    }

    private static void _doHitVisual(GameObject defender, int damage)
    {
        // HitMe script, so the attacker's attack is visible
        CombatHitBahaviour hitVis = defender.GetComponent<CombatHitBahaviour>();
        // Both feedback components are optional; the camera shakes only when the damaged object is
        // a player.
        if (hitVis != null) hitVis.HitMe();

        FeedbackText feedback = defender.GetComponent<FeedbackText>();
        if (feedback != null) feedback.RunOnce($"{damage}");
        if (_isTargetPlayer(defender))
        {
            _shakeCamera();
        }
    }

    private static void _killVictim(CombatStats victim, ModeSwitcher mode)
    {
        MessageHistory.Instance.Record(LogLevel.Combat, $"{victim.gameObject.name} has been killed!");

        // The victim is deactivated before the survivor checks, which skip inactive children.
        // Destroy waits until the end of the frame, so victim.transform.parent is still readable
        // below.
        _killTarget(victim.gameObject);

        // if any enemies left alive, 
        if (_isAnyMobLeftOnTheBoard(victim.transform.parent, victim.gameObject)) return;

        // if any players still alive,
        if (_isAnyPlayerAlive(victim.transform.parent))
        {
            mode.SwitchToWorldMode(true);
            return;
        }

        // GameObject.Find returns only active objects, so the holder must stay active; its first
        // child is the game-over canvas switched on here.
        GameObject ref_gameOver = GameObject.Find("GameOverHolder");
        Transform gameOverDisplayParent = ref_gameOver.transform;

        Component gameOverCanvasComp = gameOverDisplayParent.GetChild(0);
        GameObject gameOverCanvas = gameOverCanvasComp.gameObject;

        gameOverCanvas.SetActive(true);

        gameOverCanvasComp.GetComponent<GameOverControl>().RunGameOver();

        mode.SwitchToWorldMode(false);
    }

    private void _killDefender(CombatStats attackerStats, CombatStats defenderStats, Transform mobParent, ModeSwitcher mode)
    {
        MessageHistory log = MessageHistory.Instance;
        log.Record(LogLevel.Combat, $"{defenderStats.gameObject.name} is defeated!");

        _killTarget(defenderStats.gameObject);

        // if any enemies left alive, 
        if (_isAnyMobLeftOnTheBoard(mobParent, defenderStats.gameObject)) return;

        // victory!
        log.Record(LogLevel.Combat, $"{attackerStats.gameObject.name} wins!");

        // if any players still alive,
        if (_isAnyPlayerAlive(mobParent))
        {
            mode.SwitchToWorldMode(true);
        }
        else
        {
            // Unlike _killVictim, the holder comes from the Mode field instead of a name lookup,
            // and world input is turned off before the game-over canvas runs.
            Transform gameOverDisplayParent = Mode.GameOverHolder;
            Mode.WorldInput.enabled = false;

            Component gameOverCanvasComp = gameOverDisplayParent.GetChild(0);
            GameObject gameOverCanvas = gameOverCanvasComp.gameObject;

            gameOverCanvas.SetActive(true);
            gameOverCanvasComp.GetComponent<GameOverControl>().RunGameOver();
            mode.SwitchToWorldMode(false);
        }
    }

    private static bool _isAnyMobLeftOnTheBoard(Transform mobParent, GameObject defender)
    {
        // Without a CombatPlayerMover the dead object counts as a mob, and the loop returns true
        // at the first active mob; otherwise at the first active player. The dead object itself is
        // already inactive and is skipped.
        bool isDefenderMobDead = defender.GetComponent<CombatPlayerMover>() == null;
        foreach (Transform combatant in mobParent)
        {
            if (combatant.gameObject.activeSelf == false) continue;

            // do the search for the same team. If defender was a player, don't match players
            if (isDefenderMobDead)
            {
                // skip players
                if (combatant.GetComponent<CombatMobMover>() == null) continue;
                else return true;
            }
            else
            {
                // skip mob
                if (combatant.GetComponent<CombatPlayerMover>() == null) continue;
                else return true;
            }
        }

        return false;
    }

    private static bool _isAnyPlayerAlive(Transform mobParent)
    {
        foreach (Transform combatant in mobParent)
        {
            if (combatant.gameObject.activeSelf == false) continue;

            // do the search for the same team. If defender was a player, don't match mobs
            if (combatant.GetComponent<CombatPlayerMover>() == null) continue;
            else return true;
        }

        return false;
    }

    private static void _killTarget(GameObject target)
    {
        // kill defender
        target.SetActive(false);
        // SetActive(false) takes effect at once, while Destroy is deferred to the end of the
        // frame. The team checks and UpdateStatBoxes rely on the inactive flag in between.
        MonoBehaviour.Destroy(target);
    }

    private static void _shakeCamera()
    {
        // Shakes only if the main camera carries a CameraShake component.
        Camera.main.GetComponent<CameraShake>()?.Shake();
    }

    private static bool _isTargetPlayer(GameObject target)
    {
        return target.GetComponent<CombatPlayerMover>() != null;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character's own combat numbers. Each total is its base value plus what its aspects and
/// conditions carry under the same Data key; equipment is left out, callers add Inventory's share.
/// </summary>
public class CombatStats : MonoBehaviour
{
    [Header("Set on bp")]
    public int BaseHitPoints = 8;
    public int BaseHD = 1;
    public int HdSize = 8;
    public int BaseHpMod;
    public int BaseInitiative;
    public int BaseMelee;
    public int BaseMeleeDamage;
    public int BaseArmor;
    public int BaseSpeed = 1;

    [Header("Script set")]
    public int AccumulatedWounds;
    public List<Aspect> AspectList = new List<Aspect>();
    public List<Aspect> ConditionList = new List<Aspect>();

    private string _id;
    private int _initiativeRoll;

    /// <summary>
    /// A new Guid on first read unless a save set it, so every character gets its own save file.
    /// </summary>
    public string Id
    {
        get
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = Guid.NewGuid().ToString();
            }
            return _id;
        }
    }

    private void Start()
    {
        _setStartingAspects();
    }

    public int HitPointMod
    {
        get { return BaseHpMod + _getTotalModFromAllAspects("Hit Point Mod"); }
    }

    public int HitDice
    {
        get { return BaseHD + _getTotalModFromAllAspects("Hit Dice"); }
    }

    public int Initiative
    {
        get { return BaseInitiative + _getTotalModFromAllAspects("Initiative"); }
    }

    public int Melee
    {
        get { return BaseMelee + _getTotalModFromAllAspects("Melee"); }
    }

    public int MeleeDamage
    {
        get { return BaseMeleeDamage + _getTotalModFromAllAspects("Melee Damage"); }
    }

    /// <summary>
    /// Conditions count too, so Asleep's Armor -5 lowers it while it lasts.
    /// </summary>
    public int TotalArmorMod
    {
        get { return BaseArmor + _getTotalModFromAllAspects("Armor"); }
    }

    public int Speed
    {
        get { return BaseSpeed + _getTotalModFromAllAspects("Speed"); }
    }

    public int WakeChance
    {
        get { return _getTotalModFromAllAspects("Wake Chance"); }
    }

    /// <summary>
    /// Death is wounds reaching this plus the Inventory's Hit Point Mod, which callers add.
    /// </summary>
    public int GetTotalHitPoints()
    {
        return BaseHitPoints + HitPointMod;
    }

    /// <summary>
    /// Rolls HitDice dice of HdSize sides as the base hit points; for example 2 dice of 8 give
    /// 2..16.
    /// </summary>
    public void RollStartingHp()
    {
        BaseHitPoints = Dice.Instance.Roll(HitDice, HdSize);
    }

    /// <summary>
    /// A d20 plus Initiative, kept until the next roll and read back by GetInitiative.
    /// </summary>
    public void RollInitiative()
    {
        _initiativeRoll = Dice.Instance.Roll(1, 20) + Initiative;
    }

    public int GetInitiative()
    {
        return _initiativeRoll;
    }

    public void AddAttribute(Aspect attribute)
    {
        AspectList.Add(attribute);
    }

    public void AddCondition(Aspect condition)
    {
        ConditionList.Add(condition);
    }

    public bool HasCondition(string conditionName)
    {
        return ConditionList.Exists(condition => condition.Name == conditionName);
    }

    /// <summary>
    /// Removes every condition with this name; none is fine.
    /// </summary>
    public void RemoveCondition(string conditionName)
    {
        ConditionList.RemoveAll(condition => condition.Name == conditionName);
    }

    /// <summary>
    /// The aspect with the highest average damage, Damage Rolls × (Damage Size + 1) / 2, the first
    /// on a tie; null when no aspect has Damage Rolls. Claw's 4d1 beats Punch's 1d1.
    /// </summary>
    public Aspect GetBestDamageAspect()
    {
        Aspect best = null;
        int bestDamage = 0;
        foreach (Aspect aspect in AspectList)
        {
            int damage = aspect.DamageRolls * (aspect.DamageSize + 1);
            if (damage > bestDamage)
            {
                best = aspect;
                bestDamage = damage;
            }
        }
        return best;
    }

    /// <summary>
    /// The lists are handed over by reference, like Inventory's pack.
    /// </summary>
    public void Serialize(CharacterSaveData dataObj)
    {
        dataObj.Id = Id;
        dataObj.BaseHitPoints = BaseHitPoints;
        dataObj.AccumulatedWounds = AccumulatedWounds;
        dataObj.BaseHD = BaseHD;
        dataObj.HdSize = HdSize;
        dataObj.BaseHpMod = BaseHpMod;
        dataObj.BaseInitiative = BaseInitiative;
        dataObj.BaseMelee = BaseMelee;
        dataObj.BaseMeleeDamage = BaseMeleeDamage;
        dataObj.BaseArmor = BaseArmor;
        dataObj.BaseSpeed = BaseSpeed;
        dataObj.AttributeList = AspectList;
        dataObj.ConditionList = ConditionList;
    }

    public void Deserialize(CharacterSaveData dataObj)
    {
        _id = dataObj.Id;
        BaseHitPoints = dataObj.BaseHitPoints;
        AccumulatedWounds = dataObj.AccumulatedWounds;
        BaseHD = dataObj.BaseHD;
        HdSize = dataObj.HdSize;
        BaseHpMod = dataObj.BaseHpMod;
        BaseInitiative = dataObj.BaseInitiative;
        BaseMelee = dataObj.BaseMelee;
        BaseMeleeDamage = dataObj.BaseMeleeDamage;
        BaseArmor = dataObj.BaseArmor;
        BaseSpeed = dataObj.BaseSpeed;
        AspectList = dataObj.AttributeList;
        ConditionList = dataObj.ConditionList;
    }

    /// <summary>
    /// Natural weapons go by the object's name, the way Inventory hands out starting gear: a
    /// CrawlingClaw, which carries no weapon, fights with its claw.
    /// </summary>
    private void _setStartingAspects()
    {
        switch (gameObject.name)
        {
            case "CrawlingClaw":
                AddAttribute(AspectFactory.CreateClaw());
                break;
        }
    }

    /// <summary>
    /// Aspects without the key add nothing. With Hearty (Hit Point Mod 1) and Sickly (-1),
    /// "Hit Point Mod" totals 0.
    /// </summary>
    private int _getTotalModFromAllAspects(string key)
    {
        int total = 0;

        foreach (Aspect aspect in AspectList)
        {
            total += aspect.GetIntValue(key);
        }

        foreach (Aspect condition in ConditionList)
        {
            total += condition.GetIntValue(key);
        }

        return total;
    }
}

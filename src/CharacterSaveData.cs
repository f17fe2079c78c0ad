/*
 * Serializable snapshot of one character for saving. Serialize and Deserialize handle the name
 * directly and pass this object to the character's CombatStats and Inventory components for the
 * stat, aspect and slot fields. The GameObject must therefore carry those components plus a
 * TokenDataHolder.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterSaveData 
{
  // Basic Stuff
  public string Name;
  public string Id;

  // Combat Stats
  public int BaseHitPoints;
  public int AccumulatedWounds;
  public int BaseHD;
  public int HdSize;
  public int BaseHpMod;
  public int BaseInitiative;
  public int BaseMelee;
  public int BaseMeleeDamage;
  public int BaseArmor;
  public int BaseSpeed;
  public List<Aspect> AttributeList;
  public List<Aspect> ConditionList;

  // Inventory
  public Aspect MainHandSlot;
  public Aspect OffHandSlot;
  public Aspect ArmorSlot;
  public List<Aspect> PackList;

  // Token Data
  public CharacterTokenSaveData TokenData;

  public void Serialize(GameObject character)
  {
    Name = character.name;

    CombatStats combatStats = character.GetComponent<CombatStats>();
    combatStats.Serialize(this);

    Inventory inventory = character.GetComponent<Inventory>();
    inventory.Serialize(this);

    TokenDataHolder tokenHolder = character.GetComponent<TokenDataHolder>();
    // The token data is a class, so this shares the holder's instance rather than making a
    // separate copy.
    TokenData = tokenHolder.TokenData;
  }

  public void Deserialize(GameObject character)
  {
    character.name = Name;
    CombatStats combatStats = character.GetComponent<CombatStats>();
    combatStats.Deserialize(this);

    Inventory inventory = character.GetComponent<Inventory>();
    inventory.Deserialize(this);

    TokenDataHolder tokenHolder = character.GetComponent<TokenDataHolder>();
    tokenHolder.TokenData = TokenData;
  }
}

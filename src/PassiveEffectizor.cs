/*
 * Defines aspects: named, typed bundles of JSON values used for characteristics, conditions,
 * natural attacks and items, plus static builders for each kind. Data holds the numbers and text
 * that ToString shows and Merge sums. Attributes holds side information such as an opposite name
 * or a doll sprite. The choosers load RandomTable instances with fresh aspects and draw from them,
 * redrawing where a duplicate or an opposite must be avoided, to build a character's starting
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Darkmoor;


/// <summary>
/// Values are read through the typed getters, which fall back to 0, an empty string or PackOnly
/// when a key is absent.
/// </summary>
public class Aspect
{
  public string Name;
  public AspectType Type;
  public JObject Data = new JObject();
  public JObject Attributes = new JObject();

  /// <summary>
  /// The slot lives in Data as an int, so ToString lists it alongside the stats.
  /// </summary>
  public static string SLOT_KEY = "slot";

  public Aspect(string name, AspectType type)
  {
    Name = name;
    Type = type;
  }

  /// <summary>
  /// Only Name, Type and Data carry over; the copy starts with an empty Attributes object, so an
  /// opposite name or doll sprite is not kept.
  /// </summary>
  public Aspect Copy()
  {
    Aspect newAspect = new Aspect(Name, Type);
    foreach (JProperty jp in Data.Properties())
    {
      newAspect.Data[jp.Name] = jp.Value;
    }
    return newAspect;
  }

  /// <summary>
  /// Builds rich text with the name in yellow and each Data key in grey. Positive integers gain a
  /// plus sign, Damage Rolls is replaced by a dice string, and Damage Size is skipped. For Claw
  /// (Damage Size 1, Damage Rolls 4, Melee 2) the visible text reads "Claw Damage: 4d1 Melee: +2"
  /// with a trailing space.
  /// </summary>
  public override string ToString()
  {
    string message = "<color=yellow>" + Name + "</color> ";

    foreach (JProperty jp in Data.Properties())
    {
      string key = jp.Name;
      JToken value = jp.Value;

      if (jp.Value.Type == JTokenType.Integer)
      {
        if ((int)jp.Value > 0) value = "+" + jp.Value;
      }
      // This runs after the plus sign check, so the dice string overwrites the +N value.
      if (jp.Name == "Damage Rolls") 
      {
        key = "Damage";
        value = GetDamageDice();
      }
      if (jp.Name == "Damage Size") continue;
          

      message += "<color=grey>" + key + ":</color> " + value + " ";
    }

    return message;

  }

  /// <summary>
  /// A missing key leaves its part empty, so an aspect with neither key returns just "d".
  /// </summary>
  public string GetDamageDice()
  {
    string rollsResult = "";
    string dieResult = "";

    foreach (JProperty jp in Data.Properties())
    {
      if (jp.Name == "Damage Rolls") rollsResult = jp.Value.ToString();
      if (jp.Name == "Damage Size") dieResult = jp.Value.ToString();
    }

    return rollsResult + "d" + dieResult;
  }

  public bool HasKey(string key)
  {
    // JObject's indexer yields null for an absent key.
    return Data[key] != null;
  }

  /// <summary>
  /// Acts only on an aspect with the same name, and only on keys already present in this Data.
  /// Integer and float values are summed with the other aspect's value under that key, text is left
  /// alone, and Attributes are ignored. Two Hearty aspects give Hit Point Mod 1 + 1 = 2.
  /// </summary>
  public void Merge(Aspect aspect)
  {
    if (this.Name != aspect.Name) return;

    foreach (JProperty jp in Data.Properties())
    {
      string key = jp.Name;
      JToken value = jp.Value;

      if (value.Type == JTokenType.Integer)
      {
        Data[key] = (int)Data[key] + (int)aspect.Data[key];
      }

      if (value.Type == JTokenType.Float)
      {
        Data[key] = (float)Data[key] + (float)aspect.Data[key];
      }
    }
  }

  public bool IsStack()
  {
    return HasKey("stack");
  }

  /// <summary>
  /// Refuses with a logged error when there is no stack key. Otherwise it adds the amount, so a
  /// stack of 3 plus 2 becomes 5, and a negative amount lowers it with no floor.
  /// </summary>
  public void Stack(int addQty)
  {
    if (!IsStack()) 
    {
      Debug.LogError("Check for stack before stacking on " + Name);
      return;

    }

    int currentStack = GetIntValue("stack");
    currentStack += addQty;
    Data["stack"] = currentStack;
  }

  public int DamageRolls
  {
    get 
    {
      return GetIntValue("Damage Rolls");
    }

  }

  public int DamageSize
  {
    get 
    {
      return GetIntValue("Damage Size");
    }
  }

  /// <summary>
  /// An absent key reads as 0, which also makes DamageRolls and DamageSize 0 for aspects without
  /// damage.
  /// </summary>
  public int GetIntValue(string key)
  {
    if (!HasKey(key)) return 0;
    return Data[key].ToObject<int>();
  }

  public string GetStringValue(string key)
  {
    if (!HasKey(key)) return "";
    return Data[key].ToObject<string>();
  }

  /// <summary>
  /// Aspects without a slot, such as characteristics and conditions, report PackOnly.
  /// </summary>
  public InventorySlot GetSlotValue()
  {
    if (!HasKey(SLOT_KEY)) return InventorySlot.PackOnly;
    return (InventorySlot)GetIntValue(SLOT_KEY);
  }

  public void SetSlotValue(InventorySlot slot)
  {
    // Stored as the enum's int so GetSlotValue can cast it back.
    Data[SLOT_KEY] = (int)slot;
  }

}

/// <summary>
/// Every builder is static and returns a new Aspect on each call; Start and Update are empty.
/// </summary>
public class AspectFactory : MonoBehaviour
{
  void Start()
  {
    
  }

  void Update()
  {
    
  }

  /// <summary>
  /// The Effect text is left alone by Merge and shown as is by ToString; Armor is lowered by 5.
  /// </summary>
  public static Aspect CreateAsleepCondition()
  {
    Aspect result = new Aspect("Asleep", AspectType.Condition);
    result.Data["Effect"] = "Unable to move. Chance to wake if enemies near. Auto wake if hit.";
    result.Data["Armor"] = -5;
    return result;
  }

  /// <summary>
  /// One roll of a one-sided die, so GetDamageDice gives 1d1.
  /// </summary>
  public static Aspect CreatePunch()
  {
    Aspect result = new Aspect("Punch", AspectType.Characteristic);
    result.Data["Damage Size"] = 1;
    result.Data["Damage Rolls"] = 1;
    return result;
  }

  public static Aspect CreateClaw()
  {
    Aspect result = new Aspect("Claw", AspectType.Characteristic);
    result.Data["Damage Size"] = 1;
    result.Data["Damage Rolls"] = 4;
    result.Data["Melee"] = 2;
    return result;
  }

  public static Aspect NaturalArmor()
  {
    Aspect result = new Aspect("Thick Skin", AspectType.Characteristic);
    result.Data["Armor"] = 1;
    return result;
  }

  /// <summary>
  /// Characteristics come in pairs of opposite sign, each naming the other under Attributes
  /// Opposite. ChooseNegativeStartingAspect with a list relies on that name to avoid drawing a
  /// contradiction.
  /// </summary>
  public static Aspect Hearty()
  {
    Aspect result = new Aspect("Hearty", AspectType.Characteristic);
    result.Data["Hit Point Mod"] = 1;
    result.Attributes["Opposite"] = "Sickly";
    return result;
  }

  public static Aspect Sickly()
  {
    Aspect result = new Aspect("Sickly", AspectType.Characteristic);
    result.Data["Hit Point Mod"] = -1;
    result.Attributes["Opposite"] = "Hearty";
    return result;
  }

  public static Aspect Forehanded()
  {
    Aspect result = new Aspect("Forehanded", AspectType.Characteristic);
    result.Data["Initiative"] = 1;
    result.Attributes["Opposite"] = "Hesitant";
    return result;
  }

  public static Aspect Hesitant()
  {
    Aspect result = new Aspect("Hesitant", AspectType.Characteristic);
    result.Data["Initiative"] = -1;
    result.Attributes["Opposite"] = "Forehanded";
    return result;
  }

  public static Aspect Brawler()
  {
    Aspect result = new Aspect("Brawler", AspectType.Characteristic);
    result.Data["Melee"] = 1;
    result.Attributes["Opposite"] = "Pacifist";
    return result;
  }

  public static Aspect Pacifist()
  {
    Aspect result = new Aspect("Pacifist", AspectType.Characteristic);
    result.Data["Melee"] = -1;
    result.Attributes["Opposite"] = "Brawler";
    return result;
  }

  public static Aspect HeavyHanded()
  {
    Aspect result = new Aspect("Heavy Handed", AspectType.Characteristic);
    result.Data["Melee Damage"] = 1;
    result.Attributes["Opposite"] = "Limp Wrist";
    return result;
  }

  public static Aspect LimpWrist()
  {
    Aspect result = new Aspect("Limp Wrist", AspectType.Characteristic);
    result.Data["Melee Damage"] = -1;
    result.Attributes["Opposite"] = "Heavy Handed";
    return result;
  }

  public static Aspect Evasive()
  {
    Aspect result = new Aspect("Evasive", AspectType.Characteristic);
    result.Data["Armor"] = 1;
    result.Attributes["Opposite"] = "Predictable";
    return result;
  }

  public static Aspect Predictable()
  {
    Aspect result = new Aspect("Predictable", AspectType.Characteristic);
    result.Data["Armor"] = -1;
    result.Attributes["Opposite"] = "Evasive";
    return result;
  }

  public static Aspect LightSleeper()
  {
    Aspect result = new Aspect("Light Sleeper", AspectType.Characteristic);
    result.Data["Wake Chance"] = 1;
    result.Attributes["Opposite"] = "Heavy Sleeper";
    return result;
  }

  public static Aspect HeavySleeper()
  {
    Aspect result = new Aspect("Heavy Sleeper", AspectType.Characteristic);
    result.Data["Wake Chance"] = -1;
    result.Attributes["Opposite"] = "Light Sleeper";
    return result;
  }

  /// <summary>
  /// Draws from all twelve characteristics, both sides of each pair.
  /// </summary>
  public static Aspect ChooseStartingAspect()
  {
    RandomTable<Aspect> randomAspects = new RandomTable<Aspect>();

    randomAspects.AddItem(Hearty());
    randomAspects.AddItem(Sickly());
    randomAspects.AddItem(Forehanded());
    randomAspects.AddItem(Hesitant());
    randomAspects.AddItem(Brawler());
    randomAspects.AddItem(Pacifist());
    randomAspects.AddItem(HeavyHanded());
    randomAspects.AddItem(LimpWrist());
    randomAspects.AddItem(Evasive());
    randomAspects.AddItem(Predictable());
    randomAspects.AddItem(LightSleeper());
    randomAspects.AddItem(HeavySleeper());

    return randomAspects.GetResult();
  }

  public static Aspect ChoosePositiveStartingAspect()
  {
    RandomTable<Aspect> randomAspects = new RandomTable<Aspect>();

    randomAspects.AddItem(Hearty());
    randomAspects.AddItem(Forehanded());
    randomAspects.AddItem(Brawler());
    randomAspects.AddItem(HeavyHanded());
    randomAspects.AddItem(Evasive());
    randomAspects.AddItem(LightSleeper());

    return randomAspects.GetResult();
  }

  /// <summary>
  /// Redraws until the name differs from existing, which must not be null. If existing is not one
  /// of these six, the first draw is returned.
  /// </summary>
  public static Aspect ChoosePositiveStartingAspect(Aspect existing)
  {
    RandomTable<Aspect> randomAspects = new RandomTable<Aspect>();

    randomAspects.AddItem(Hearty());
    randomAspects.AddItem(Forehanded());
    randomAspects.AddItem(Brawler());
    randomAspects.AddItem(HeavyHanded());
    randomAspects.AddItem(Evasive());
    randomAspects.AddItem(LightSleeper());

    Aspect result = null;
    do 
    {
      result = randomAspects.GetResult();
    }
    while (result.Name == existing.Name);

    return result;
  }

  public static Aspect ChooseNegativeStartingAspect()
  {
    RandomTable<Aspect> randomAspects = new RandomTable<Aspect>();

    randomAspects.AddItem(Sickly());
    randomAspects.AddItem(Hesitant());
    randomAspects.AddItem(Pacifist());
    randomAspects.AddItem(LimpWrist());
    randomAspects.AddItem(Predictable());
    randomAspects.AddItem(HeavySleeper());

    return randomAspects.GetResult();
  }

  public static Aspect ChooseNegativeStartingAspect(List<Aspect> existingList)
  {
    RandomTable<Aspect> randomAspects = new RandomTable<Aspect>();

    randomAspects.AddItem(Sickly());
    randomAspects.AddItem(Hesitant());
    randomAspects.AddItem(Pacifist());
    randomAspects.AddItem(LimpWrist());
    randomAspects.AddItem(Predictable());
    randomAspects.AddItem(HeavySleeper());

    bool retry = true;
    Aspect result = randomAspects.GetResult();

    // Redraws until no aspect in the list names the result as its opposite. With Hearty and
    // Brawler in the list, Sickly and Pacifist are rejected. Aspects without an Opposite attribute
    // are skipped. If the list holds all six positives, no draw can pass.
    while(retry == true)
    {
      result = randomAspects.GetResult();
      retry = false;
      foreach (Aspect aspect in existingList)
      {
        if (aspect.Attributes["Opposite"] != null)
        {
          // retry is reassigned for each aspect, so the break is what keeps a match from being
          // overwritten by a later non-match.
          retry = aspect.Attributes["Opposite"].ToString() == result.Name;
          if (retry) break;
        }
      }
    }

    return result;
  }


  public static List<Aspect> ChooseStartingAspectList()
  {
    List<Aspect> aspectList = new List<Aspect>();

    // Thirteen independent draws, so repeats and opposite pairs can both appear.
    for (int i = 0; i < 13; i++)
    {
      Aspect newAspect = ChooseStartingAspect();
      aspectList.Add(newAspect);
    }

    return aspectList;
  }

  public static List<Aspect> ChooseBalancedStartingAspectList()
  {
    Aspect postive1 = ChoosePositiveStartingAspect();
    Aspect postive2 = ChoosePositiveStartingAspect(postive1);
    // Drawn without checking the two positives, so it may be the opposite of one, such as Sickly
    // beside Hearty.
    Aspect negative1 = ChooseNegativeStartingAspect();

    List<Aspect> aspectList = new List<Aspect>();
    // Two different positives and one negative.
    aspectList.Add(postive1);
    aspectList.Add(postive2);
    aspectList.Add(negative1);

    return aspectList;
  }

  /// <summary>
  /// Items set their slot and a DollSprite name; a longsword rolls 1d8 and a shortsword 1d6.
  /// </summary>
  public static Aspect CreateLongSword()
  {
    Aspect result = new Aspect("Longsword", AspectType.Item);
    result.SetSlotValue(InventorySlot.Mainhand);
    result.Data["Damage Size"] = 8;
    result.Data["Damage Rolls"] = 1;
    result.Attributes["DollSprite"] = "Longsword";
    return result;
  }

  public static Aspect CreateShortsword()
  {
    Aspect result = new Aspect("Shortsword", AspectType.Item);
    result.SetSlotValue(InventorySlot.Mainhand);
    result.Data["Damage Size"] = 6;
    result.Data["Damage Rolls"] = 1;
    result.Attributes["DollSprite"] = "Shortsword";
    return result;
  }

  /// <summary>
  /// Armor values: leather 3, chain mail 6, and a shield 2 from the off hand.
  /// </summary>
  public static Aspect CreateLeatherArmor()
  {
    Aspect result = new Aspect("Leather Armor", AspectType.Item);
    result.SetSlotValue(InventorySlot.Armor);
    result.Data["Armor"] = 3;
    result.Attributes["DollSprite"] = "LeatherArmor";
    return result;
  }

  public static Aspect CreateChainMail()
  {
    Aspect result = new Aspect("Chain Mail", AspectType.Item);
    result.SetSlotValue(InventorySlot.Armor);
    result.Data["Armor"] = 6;
    result.Attributes["DollSprite"] = "Chainmail";
    return result;
  }

  public static Aspect CreateShield()
  {
    Aspect result = new Aspect("Shield", AspectType.Item);
    result.SetSlotValue(InventorySlot.Offhand);
    result.Data["Armor"] = 2;
    result.Attributes["DollSprite"] = "Shield";
    return result;
  }
}

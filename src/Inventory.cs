/*
 * Keeps a character's three equipment slots and a pack of carried items, and reads combat stats
 * from what is equipped. Each stat property passes a key to GetTotalModFromAllEquiped, which adds
 * that key's value over the filled slots. Equipping from the pack moves the item into its slot and
 * puts the item it replaces back in the pack, and unequipping moves an item the other way. Start
 * sets starting gear by the GameObject's name, and Serialize and Deserialize copy the slots and
 * pack to and from save data.
 */
using UnityEngine;
using System.Collections.Generic;

public class Inventory : MonoBehaviour {
	public Aspect MainHandSlot;
	public Aspect OffHandSlot;
	public Aspect ArmorSlot;
	
	private List<Aspect> _packList = new List<Aspect>();

	// Use this for initialization
	void Start () {
		_setStartingGear();
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Reads the main-hand item alone, unlike Melee, which sums every slot; an empty main hand
	/// gives 0.
	/// </summary>
	public int GetMainhandMeleeMod() {
		string key = "Melee";
		if (MainHandSlot == null)
			return 0;
		else
			return MainHandSlot.GetIntValue(key);
	}
	
	public int GetMainHandDamageDie() {
		string key = "Damage Size";
		if (MainHandSlot == null)
			return 0;
		else
			return MainHandSlot.GetIntValue(key);
	}
	
	public int GetMainHandDamageDiceQty() {
		string key = "Damage Rolls";
		if (MainHandSlot == null)
			return 0;
		else
			return MainHandSlot.GetIntValue(key);
	}
	
	public int ArmorMod {
		get { 
			return GetTotalModFromAllEquiped("Armor");
		}
	}
	
	public int Melee {
		get { 
			return GetTotalModFromAllEquiped("Melee");
		}
	}
	
	public int MeleeDamage {
		get { 
			return GetTotalModFromAllEquiped("Melee Damage");
		}
	}
	
	public int Speed {
		get { 
			return GetTotalModFromAllEquiped("Speed");
		}
	}
	
	public int HitDice {
		get { 
			return GetTotalModFromAllEquiped("Hit Dice");
		}
	}
	
	public int Initiative {
		get { 
			return GetTotalModFromAllEquiped("Initiative");
		}
	}
	
	public int HitPointMod {
		get { 
			return GetTotalModFromAllEquiped("Hit Point Mod");
		}
	}
	
	public int WakeChance {
		get { 
			return GetTotalModFromAllEquiped("Wake Chance");
		}
	}
	
	/// <summary>
	/// Empty slots add nothing, so with a main hand worth 2, an off hand worth 1 and no armor, the
	/// total is 3.
	/// </summary>
	public int GetTotalModFromAllEquiped(string key) {
		int total = 0;
		
		if (MainHandSlot != null)
			total += MainHandSlot.GetIntValue(key);
		
		if (OffHandSlot != null)
			total += OffHandSlot.GetIntValue(key);
		
		if (ArmorSlot != null)
			total += ArmorSlot.GetIntValue(key);
		
		return total;
	}
	
	public void AddToInventory(Aspect item) {
		// A same-named item that isn't a stack is added as its own entry, while for a stack the
		// new item's "stack" value goes into the existing entry. The return after either branch
		// ends the loop before the changed list is enumerated again.
		foreach (Aspect in_pack in _packList) {
			if (item.Name == in_pack.Name) {
				if (!in_pack.IsStack()) {
					_packList.Add(item);				
				}
				else {
					// Assume that all stackables have this
					int new_stack = item.GetIntValue("stack");
					in_pack.Stack(new_stack);
				}
				
				return;
			}
		}
		
		// Either first item of type or not stackable
		_packList.Add(item);
	}
	
	public Aspect RemoveFromInventory(string itemName) {
		foreach (Aspect in_pack in _packList) {
			// Only the first entry with that name is removed, and the method returns at once so
			// the loop never goes on over a changed list; null means no match.
			if (in_pack.Name == itemName) {
				_packList.Remove(in_pack);
				return in_pack;
			}
		}
		return null;
	}
	
	public bool EquipItem(Aspect item) {
		switch (item.GetSlotValue()) {
		case InventorySlot.Mainhand:
			MainHandSlot = item;
			break;
		case InventorySlot.Offhand:
			OffHandSlot = item;
			break;
		case InventorySlot.Armor:
			ArmorSlot = item;
			break;
		default:
			Debug.LogError("This item is not equippable: "+item.Name);
			return false;
		}
		return true;
	}
	
	public void EquipItemFromPack(string itemName) {
		// The slots as they were, indexed by InventorySlot, so the item replaced goes to the pack.
		Aspect[] old_slots = { null, MainHandSlot, OffHandSlot, ArmorSlot };
		Aspect item_to_remove = null;
		// Every entry with the name is tried, so with duplicates the last equippable one stays
		// equipped; removal waits until after the loop because changing the list mid-enumeration
		// would throw.
		foreach (Aspect in_pack in _packList) {
			if (in_pack.Name == itemName) {
				if (EquipItem(in_pack)) {
					item_to_remove = in_pack;
				}
			}
		}
		if (item_to_remove != null) {
			_packList.Remove(item_to_remove);
			if (old_slots[(int)item_to_remove.GetSlotValue()] != null)
				_packList.Add(old_slots[(int)item_to_remove.GetSlotValue()]);
		}
	}
	
	public bool UnequipItem(InventorySlot slot) {
		Aspect item;
		switch (slot) {
		case InventorySlot.Mainhand:
			item = MainHandSlot;
			MainHandSlot = null;
			break;
		case InventorySlot.Offhand:
			item = OffHandSlot;
			OffHandSlot = null;
			break;
		case InventorySlot.Armor:
			item = ArmorSlot;
			ArmorSlot = null;
			break;
		default:
			Debug.LogError("Only equipped slots can be unequipped.");
			return false;
		}
		
		// The slot is already cleared by now, so an empty slot only reports false and leaves the
		// pack alone.
		if (item == null) {
			Debug.Log("Slot was empty");
			return false;
		}
		
		_packList.Add(item);
		return true;
	}
	
	public List<Aspect> PackList {
		get { return _packList; }	
	}
	
	public void Serialize(CharacterSaveData dataObj){
		dataObj.MainHandSlot =  MainHandSlot;
		dataObj.OffHandSlot =  OffHandSlot;
		dataObj.ArmorSlot =  ArmorSlot;
		// The list reference itself is handed over, so later pack changes also show in the save
		// data until Deserialize replaces it.
		dataObj.PackList =  _packList;
	}
	
	public void Deserialize(CharacterSaveData dataObj){
		MainHandSlot = dataObj.MainHandSlot;
		OffHandSlot = dataObj.OffHandSlot;
		ArmorSlot = dataObj.ArmorSlot;
		_packList = dataObj.PackList;
	}
	
	private void _setStartingGear()
	{
		// Objects with other names keep whatever slots were already set, and CrawlingClaw gets no
		// gear.
		switch(gameObject.name){
			case "Skeleton":
				MainHandSlot = AspectFactory.CreateShortsword ();
				ArmorSlot = AspectFactory.CreateLeatherArmor ();
				break;
			case "Goblin":
				MainHandSlot = AspectFactory.CreateShortsword ();
				OffHandSlot = AspectFactory.CreateShield ();
				ArmorSlot = AspectFactory.CreateLeatherArmor ();
				break;
			case "Hobgoblin":
				MainHandSlot = AspectFactory.CreateLongSword ();
				OffHandSlot = AspectFactory.CreateShield ();
				ArmorSlot = AspectFactory.CreateChainMail ();
				break;	
			case "CrawlingClaw":
				break;	
	
		}		
		
		
	}
	
}

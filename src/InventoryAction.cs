using UnityEngine;

public class InventoryAction : MonoBehaviour {
	
	[Header("Set on instance")]
	public PaperDollFactory TokenFactory; 
	
	[Header("Set via script")]
	public Inventory TargetInventory;
	public Aspect TargetItem; 
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void Unequip() {
		if (TargetItem == null) {
			throw new UnityException("InventoryAction::TargetItem is null");
		}
		
		// This empties whichever item is in TargetItem's slot, so it need not be TargetItem
		// itself.
		InventorySlot slot = TargetItem.GetSlotValue ();
		TargetInventory.UnequipItem (slot);
		
		_updateToken();
	}
	
	public void Unequip(Aspect targetItem) {
		if (targetItem == null) {
			throw new UnityException("InventoryAction::TargetItem is null");
		}
		
		InventorySlot slot = targetItem.GetSlotValue ();
		TargetInventory.UnequipItem (slot);
		
		_updateToken();		
	}
	
	public void Equip() {
		if (TargetItem == null) {
			throw new UnityException("InventoryAction::TargetItem is null");
		}
		
		// The pack is searched by name, not by this exact object.
		TargetInventory.EquipItemFromPack (TargetItem.Name);	
		
		_updateToken();
	}
	
	public void Equip(Aspect targetItem) {
		if (targetItem == null) {
			throw new UnityException("InventoryAction::TargetItem is null");
		}
		
		TargetInventory.EquipItemFromPack (targetItem.Name);
		
		_updateToken();
	}
	
	
	/// <summary>
	/// The inventory's object needs TokenDataHolder and SpriteRenderer, or this throws. In combat
	/// no PlayerPartyControl is above it, and the party sprite is left alone.
	/// </summary>
	private void _updateToken() {
		// Update paper doll look
		CharacterTokenSaveData tokenData = TargetInventory.GetComponent<TokenDataHolder>().TokenData;
		Sprite effectToken = TokenFactory.ConvertFromSaveData (tokenData, TargetInventory);
		TargetInventory.GetComponent<SpriteRenderer> ().sprite = effectToken;
		
		// If gear set on party leader, update party sprite
		PlayerPartyControl pc = TargetInventory.GetComponentInParent<PlayerPartyControl>();
		// Only the leader's gear changes the party sprite.
		if (pc != null && pc.IsPartyLeader(TargetInventory.gameObject))
			pc.UpdatePartySprite();
	}
		
}

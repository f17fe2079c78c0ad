/*
 * Shows a title and a page of up to ten lettered options in UI Text, and runs an action when one
 * of the keys A–J is pressed. A static menu runs UnityEvents set in the Inspector; a dynamic menu
 * runs delegates added at runtime, such as the equip and unequip entries built from an Inventory.
 * SetupMenu records which object opened the menu, and CloseMenu hands input back to that object,
 * re-enabling its controller components and, when asked, ending its initiative turn. Options can
 * be disabled by key, which greys them out and blocks their keys.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class MenuControl : MonoBehaviour
{
    [Header("Set Components")]
    public Text MenuTitleObj;
    public Text MenuOptionObj;

    [Header("Configure")]
    public List<string> OptionTextList = new List<string>();
    public string MenuTitle;
    public List<UnityEngine.Events.UnityEvent> StaticActionList = new List<UnityEngine.Events.UnityEvent>();
    public bool IsDynamicMenu;
    public bool DeactivateEscape;
    public AudioSource MenuSelectSound;
    public bool IsConfirmation;
    /// <summary>
    /// Read by _activateLastInputController: when true, closing the menu also ends the turn of the
    /// opening object's InitiativeTracker. SetupMenu overwrites it on every call.
    /// </summary>
    private bool _endTurnAfterClose = true;

    /// <summary>
    /// Dynamic entries live in three parallel lists: DynamicActionList, OptionTextList and
    /// ActionNameList. Every add, remove and purge touches all three, so index i in one list
    /// matches index i in the others.
    /// </summary>
    private List<UnityEngine.Events.UnityAction> DynamicActionList = new List<UnityEngine.Events.UnityAction>();
    private GameObject _lastInputObject;
    /// <summary>
    /// Holds keys, not option indexes. Listed options are drawn grey and their keys are ignored.
    /// Duplicates are possible.
    /// </summary>
    private List<KeyCode> _disabledOptionList = new List<KeyCode>();
    private GameObject _initiativePlayerObj; // who "is" the menu
    private Inventory _targetInventory;

    public List<string> ActionNameList = new List<string>();

    [Header("Debug Values")]
    public int DynamicActionListCount;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        _handleInput();
    }

    public GameObject LastInputObject
    {
        set
        {
            _lastInputObject = value;
        }
    }

    /// <summary>
    /// Must run before CloseMenu, because closing reactivates lastInputObj. The title and the first
    /// page are drawn only when the matching Text components are assigned. endTurn defaults to
    /// true.
    /// </summary>
    public void SetupMenu(GameObject lastInputObj, GameObject playerObj, bool endTurn = true)
    {
        _endTurnAfterClose = endTurn;
        LastInputObject = lastInputObj;
        _initiativePlayerObj = playerObj;

        if (MenuTitleObj != null)
        {
            MenuTitleObj.text = MenuTitle;
        }

        if (MenuOptionObj != null)
        {
            DrawOptionPage(0, 10);
        }
    }

    public void RefreshMenu()
    {
        // Helper to SetupMenu with same values as last time
        DrawOptionPage(0, 10);
    }

    /// <summary>
    /// Letters restart at 'a' on each page and follow the position on the page, not the list index.
    /// With 12 options, startIndex 0 and pageSize 10, the letters a–j go to options 0–9, and
    /// because 12 exceeds 10 a next-page line is added. That hint depends only on the total count.
    /// </summary>
    public void DrawOptionPage(int startIndex = 0, int pageSize = 10)
    {
        if (OptionTextList.Count == 0)
        {
            Debug.LogError("Empty menu options text list.");
            return;
        }

        int endIndex = OptionTextList.Count - 1;

        if (startIndex > endIndex)
        {
            Debug.LogError("Trying to draw menu page beyond options.");
            return;
        }

        int paramEndIndex = startIndex + pageSize - 1;
        char menuOption = 'a';
        string paragraph = "";

        for (int i = startIndex; i <= paramEndIndex; i++)
        {
            if(i > endIndex)
            {
                break;
            }

            string textColor = "yellow";
            KeyCode optionKey = _getKeyCode(menuOption);
            // Disabling works by letter, so a disabled E greys out whichever option sits fifth on
            // the page.
            bool isDisabled = _disabledOptionList.Contains(optionKey);

            if (isDisabled)
            {
                textColor = "grey";
                paragraph += "<color=" + textColor + ">";
            }

            paragraph += $"<color={textColor}>{menuOption}.</color> {OptionTextList[i]}\n";

            if (isDisabled)
            {
                paragraph += "</color>";
            }

            menuOption++; // increments the ascii char by 1
        }

        if (OptionTextList.Count > pageSize)
        {
            paragraph += $"\n[Space] Next Page";
        }

        if (!DeactivateEscape)
        {
            paragraph += $"\n[Esc] Back";
        }

        MenuOptionObj.text = paragraph;
    }

    /// <summary>
    /// Rebuilds the option lists from the target's Inventory: each filled equipped slot in the
    /// order mainhand, offhand, armor, then every pack item. With a sword in the mainhand, an empty
    /// offhand, armor and two pack items, the keys are a sword, b armor, and c and d the pack
    /// items. Needs an InventoryAction component on this object. The stored names contain
    /// "Inventory", so selecting any of these options triggers _refreshInventoryActions.
    /// </summary>
    public void SetUpInventoryMenu(Transform targetPc, GameObject inputCaller, GameObject initiativeMember)
    {
        _purgeOptions();

        // Generate option list
        _targetInventory = targetPc.GetComponent<Inventory>();
        InventoryAction inventoryAction = GetComponent<InventoryAction>();
        inventoryAction.TargetInventory = _targetInventory;

        // Equipped items - Mainhand, Offhand, Armor
        Aspect mainhand = _targetInventory.MainHandSlot;
        if (mainhand != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(mainhand);
            };
            AddDynamicAction(menuAction, "(Mainhand) " + mainhand.Name, "InventoryAction::Unequip(Mainhand)");
        }

        Aspect offhand = _targetInventory.OffHandSlot;
        if (offhand != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(offhand);
            };
            AddDynamicAction(menuAction, "(Offhand) " + offhand.Name, "InventoryAction::Unequip(Offhand)");
        }

        Aspect armor = _targetInventory.ArmorSlot;
        if (armor != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(armor);
            };
            AddDynamicAction(menuAction, "(Armor) " + armor.Name, "InventoryAction::Unequip(Armor)");
        }

        // Items in inventory that can be equipped
        foreach (Aspect item in _targetInventory.PackList)
        {
            // The foreach variable is a fresh variable on each iteration, so each delegate equips
            // its own item.
            UnityEngine.Events.UnityAction equipAction = delegate
            {
                inventoryAction.Equip(item);
            };

            AddDynamicAction(equipAction, item.Name, "InventoryAction::Equip(PackItem)");
        }

        SetupMenu(inputCaller, initiativeMember);
    }

    /// <summary>
    /// Indexes past the end are logged and ignored.
    /// </summary>
    public void InvokeDynamicActionAt(int index)
    {
        if (index >= DynamicActionList.Count)
        {
            Debug.LogError("Index " + index + " is out of range. Attempting to activate a dynamic menu option, but that option does not have a dynamic action set for it.");
            return;
        }

        DynamicActionList[index]();
    }

    /// <summary>
    /// Unlike the dynamic case, an out-of-range index is ignored silently, so letters beyond the
    /// configured events do nothing.
    /// </summary>
    public void InvokeStaticActionAt(int index)
    {
        if (index >= StaticActionList.Count)
        {
            return;
        }

        StaticActionList[index].Invoke();
    }

    /// <summary>
    /// Builds the stored name from the first delegate in the invocation list: the target's ToString
    /// with trailing ')' removed, then "::", the method signature and ")". _isInventoryAction
    /// searches this name, so the target's text decides whether selecting the option rebuilds the
    /// inventory list.
    /// </summary>
    public void AddDynamicAction(UnityEngine.Events.UnityAction action, string optionText)
    {
        // Process the method and add as string
        System.Delegate[] delList = action.GetInvocationList();
        string method = delList[0].Method.ToString();
        string strDelegate = delList[0].Target.ToString().TrimEnd(')');
        string delName = strDelegate + "::" + method + ")";
        ActionNameList.Add(delName);

        // Add the method to list
        DynamicActionList.Add(action);
        OptionTextList.Add(optionText);
        DynamicActionListCount = DynamicActionList.Count;
    }

    /// <summary>
    /// Same as the two-argument form, except that the caller supplies the name that
    /// _isInventoryAction checks.
    /// </summary>
    public void AddDynamicAction(UnityEngine.Events.UnityAction action, string optionText, string methodStr)
    {
        ActionNameList.Add(methodStr);

        // Add the method to list
        DynamicActionList.Add(action);
        OptionTextList.Add(optionText);
        DynamicActionListCount = DynamicActionList.Count;
    }

    /// <summary>
    /// Removes the same index from all three lists. The menu is not redrawn.
    /// </summary>
    public void RemoveDynamicAction(int index)
    {
        ActionNameList.RemoveAt(index);
        DynamicActionList.RemoveAt(index);
        OptionTextList.RemoveAt(index);
        DynamicActionListCount = DynamicActionList.Count;
    }

    /// <summary>
    /// The opener's controllers are re-enabled before this menu's object is deactivated.
    /// </summary>
    public void CloseMenu()
    {
        _lastInputObject.SetActive(true);
        _activateLastInputController();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Redraws page 0. List.Remove drops only one occurrence, so a key disabled twice stays
    /// disabled after a single EnableOption.
    /// </summary>
    public void DisableOption(KeyCode optionKey)
    {
        _disabledOptionList.Add(optionKey);
        RefreshMenu();
    }

    public void EnableOption(KeyCode optionKey)
    {
        _disabledOptionList.Remove(optionKey);
        RefreshMenu();
    }

    private void _handleInput()
    {
        // Cancel
        if (Input.GetKeyDown(KeyCode.Escape) && !DeactivateEscape)
        {
            CloseMenu();
        }
        
        // Confirmation Input
        if (IsConfirmation && Input.GetKeyDown(KeyCode.Return))
        {
            _invokeActionBasedOnType(0);
        }

        // Keys A–J map to indexes 0–9 whichever page is drawn. Each key is tested separately.
        if (Input.GetKeyDown(KeyCode.A) && !_disabledOptionList.Contains(KeyCode.A))
        {
            _invokeActionBasedOnType(0);
        }

        if (Input.GetKeyDown(KeyCode.B) && !_disabledOptionList.Contains(KeyCode.B))
        {
            _invokeActionBasedOnType(1);
        }

        if (Input.GetKeyDown(KeyCode.C) && !_disabledOptionList.Contains(KeyCode.C))
        {
            _invokeActionBasedOnType(2);
        }

        if (Input.GetKeyDown(KeyCode.D) && !_disabledOptionList.Contains(KeyCode.D))
        {
            _invokeActionBasedOnType(3);
        }

        if (Input.GetKeyDown(KeyCode.E) && !_disabledOptionList.Contains(KeyCode.E))
        {
            _invokeActionBasedOnType(4);
        }

        if (Input.GetKeyDown(KeyCode.F) && !_disabledOptionList.Contains(KeyCode.F))
        {
            _invokeActionBasedOnType(5);
        }

        if (Input.GetKeyDown(KeyCode.G) && !_disabledOptionList.Contains(KeyCode.G))
        {
            _invokeActionBasedOnType(6);
        }

        if (Input.GetKeyDown(KeyCode.H) && !_disabledOptionList.Contains(KeyCode.H))
        {
            _invokeActionBasedOnType(7);
        }

        if (Input.GetKeyDown(KeyCode.I) && !_disabledOptionList.Contains(KeyCode.I))
        {
            _invokeActionBasedOnType(8);
        }

        if (Input.GetKeyDown(KeyCode.J) && !_disabledOptionList.Contains(KeyCode.J))
        {
            _invokeActionBasedOnType(9);
        }
    }

    /// <summary>
    /// Plays the select sound first, even when the index has no action. In a dynamic menu the
    /// action runs, the lists are rebuilt if it was an inventory action so equip and unequip show
    /// the new slots, and page 0 is redrawn.
    /// </summary>
    private void _invokeActionBasedOnType(int index)
    {
        MenuSelectSound.Play();
        
        if (!IsDynamicMenu)
        {
            InvokeStaticActionAt(index);
            return;
        }

        InvokeDynamicActionAt(index);

        // Refresh inventory item menu after an inventory action
        bool wasInventoryAction = _isInventoryAction(index);
        if (wasInventoryAction)
        {
            _refreshInventoryActions();
        }

        RefreshMenu();
    }

    /// <summary>
    /// Just does a naive compare of string contains to see if it is part of our
    /// inventory actions. Another option would be creating a new class to hold all
    /// this and do a more specific type compare.
    /// </summary>
    private bool _isInventoryAction(int index)
    {
        // Case-insensitive substring test on the stored name. Any name containing "inventory"
        // counts; a letter past the last option is none.
        return index < ActionNameList.Count && ActionNameList[index].ToLower().Contains("inventory");
    }

    /// <summary>
    /// Same build as SetUpInventoryMenu, but without calling SetupMenu. It relies on the
    /// _targetInventory stored there, so SetUpInventoryMenu must have run first.
    /// </summary>
    private void _refreshInventoryActions()
    {
        _purgeOptions();
        InventoryAction inventoryAction = GetComponent<InventoryAction>();
        inventoryAction.TargetInventory = _targetInventory;

        // Equipped items - Mainhand, Offhand, Armor
        Aspect mainhand = _targetInventory.MainHandSlot;
        if (mainhand != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(mainhand);
            };
            AddDynamicAction(menuAction, "(Mainhand) " + mainhand.Name, "InventoryAction::Unequip(Mainhand)");
        }

        Aspect offhand = _targetInventory.OffHandSlot;
        if (offhand != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(offhand);
            };
            AddDynamicAction(menuAction, "(Offhand) " + offhand.Name, "InventoryAction::Unequip(Offhand)");
        }

        Aspect armor = _targetInventory.ArmorSlot;
        if (armor != null)
        {
            UnityEngine.Events.UnityAction menuAction = delegate
            {
                inventoryAction.Unequip(armor);
            };
            AddDynamicAction(menuAction, "(Armor) " + armor.Name, "InventoryAction::Unequip(Armor)");
        }

        // Items in inventory that can be equipped
        foreach (Aspect item in _targetInventory.PackList)
        {
            UnityEngine.Events.UnityAction equipAction = delegate
            {
                inventoryAction.Equip(item);
            };

            AddDynamicAction(equipAction, item.Name, "InventoryAction::Equip(PackItem)");
        }
    }

    /// <summary>
    /// Enables each of the four controller types found on the opening object, which may carry
    /// several. The turn ends only when SetupMenu was given endTurn true and the object has an
    /// InitiativeTracker.
    /// </summary>
    private void _activateLastInputController()
    {
        WorldInputControl worldInput = _lastInputObject.GetComponent<WorldInputControl>();
        CombatInputControl combatInput = _lastInputObject.GetComponent<CombatInputControl>();
        MenuControl menuInput = _lastInputObject.GetComponent<MenuControl>();
        MessageDisplayControl messageInput = _lastInputObject.GetComponent<MessageDisplayControl>();
        bool wasWorld = worldInput != null;
        bool wasCombat = combatInput != null;
        bool wasMenu = menuInput != null;
        bool wasMessageDlg = messageInput != null;

        if (wasWorld)
        {
            worldInput.enabled = true;
        }

        if (wasCombat)
        {
            combatInput.enabled = true;
        }

        if (wasMenu)
        {
            menuInput.enabled = true;
        }

        if (wasMessageDlg)
        {
            messageInput.enabled = true;
        }

        InitiativeTracker initTracker = _lastInputObject.GetComponent<InitiativeTracker>();

        if (!_endTurnAfterClose)
        {
            return;
        }

        initTracker?.EndTurn(false);
    }

    /// <summary>
    /// Also clears OptionTextList, so any option text set in the Inspector is dropped along with
    /// the dynamic entries.
    /// </summary>
    private void _purgeOptions()
    {
        DynamicActionListCount = 0;
        OptionTextList.Clear();
        DynamicActionList.Clear();
        ActionNameList.Clear();
    }

    /// <summary>
    /// Only a–j have keys. Any other letter gives KeyCode.None, which input handling never checks.
    /// </summary>
    private KeyCode _getKeyCode(char alpha)
    {
        switch (alpha)
        {
            case 'a':
                return KeyCode.A;
            case 'b':
                return KeyCode.B;
            case 'c':
                return KeyCode.C;
            case 'd':
                return KeyCode.D;
            case 'e':
                return KeyCode.E;
            case 'f':
                return KeyCode.F;
            case 'g':
                return KeyCode.G;
            case 'h':
                return KeyCode.H;
            case 'i':
                return KeyCode.I;
            case 'j':
                return KeyCode.J;
            default:
                return KeyCode.None;
        }
    }
}

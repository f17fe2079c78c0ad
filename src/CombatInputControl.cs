/*
 * During the player's turn, reads keys each frame and acts for the character last given to
 * SetCurrentCharacter. A key can move the character through its CombatPlayerMover, end the turn,
 * or open the stats or inventory menu. Opening a menu disables this component, so Update stops
 * reading keys while the menu is up; the menu receives this game object. Before any key is read, a
 * character marked Asleep may lose its turn or roll to wake.
 */
using System;
using UnityEngine;

public class CombatInputControl : MonoBehaviour
{
    [Header("Set on Instance")]
    public InitiativeTracker CombatInitiative;
    public ModeSwitcher Mode;
    public MenuControl InventoryMenu;
    public StatDisplay StatPanel;
    
    [Header("Configure")]
    public int BaseAwakenDC = 15;

    private GameObject _currentPlayerCharacter;

    private void Start()
    {
    }

    private void Update()
    {
        HandleInput();
    }

    public void SetCurrentCharacter(GameObject playerCharacter)
    {
        _currentPlayerCharacter = playerCharacter;
    }

    private void HandleInput()
    {
        // Checked first, so no key, menus included, is read outside the player's turn.
        if (!CombatInitiative.IsPlayerTurn) return;

        HandleCombatMoveInput();
    }

    private void HandleCombatMoveInput()
    {
        if (_currentPlayerCharacter == null) return;

        CombatStats pcStats = _currentPlayerCharacter.GetComponent<CombatStats>();
        // A sleeping character ends the turn here and reads no keys.
        if (_isHasImmobilizingCondition(pcStats))
        {
            CombatInitiative.EndTurn();
            return;
        }
        
        var movementEngine = _currentPlayerCharacter.GetComponent<CombatPlayerMover>();
        var hotkeys = GameConfiguration.Instance;

        // Returns at once, so no other key is read in the frame the stats panel opens.
        if (Input.GetKeyDown(hotkeys.Stats))
        {
            StatPanel.gameObject.SetActive(true);
            var character = _currentPlayerCharacter.transform;
            CombatStats characterStats = character.GetComponent<CombatStats>();
            Inventory characterGear = character.GetComponent<Inventory>();
            StatPanel.StatSource = characterStats;
            StatPanel.Equipment = characterGear;
            StatPanel.DrawStats();
            StatPanel.GetComponent<MenuControl>().SetupMenu(gameObject, null, false);
            enabled = false;
            return;
        }

        var history = MessageHistory.Instance;
        // Only logs a refusal; the frame carries on to the movement keys.
        if (Input.GetKeyDown(hotkeys.Rest))
        {
            history.Record(LogLevel.Info, "You can't do that here!");
        }

        // If several direction keys go down in one frame, the last one checked wins, in order from
        // North through SouthWest, and AttemptMove runs only once.
        MoveDirection intendedDirection = MoveDirection.Wait;
        bool isMoving = false;

        if (Input.GetKeyDown(hotkeys.MoveNorth))
        {
            intendedDirection = MoveDirection.North;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveSouth))
        {
            intendedDirection = MoveDirection.South;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveEast))
        {
            intendedDirection = MoveDirection.East;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveWest))
        {
            intendedDirection = MoveDirection.West;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveNE))
        {
            intendedDirection = MoveDirection.NorthEast;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveNW))
        {
            intendedDirection = MoveDirection.NorthWest;
            isMoving = true;
        }

        if (Input.GetKeyDown(hotkeys.MoveSE))
        {
            intendedDirection = MoveDirection.SouthEast;
            isMoving = true;
        }
    
        if (Input.GetKeyDown(hotkeys.MoveSW))
        {
            intendedDirection = MoveDirection.SouthWest;
            isMoving = true;
        }

        if (isMoving)
        {
            movementEngine.AttemptMove(intendedDirection);
        }

        // Checked after movement, so a move and Wait pressed in the same frame both take effect.
        if (Input.GetKeyDown(hotkeys.Wait))
        {
            CombatInitiative.EndTurn();
        }

        if (Input.GetKeyDown(hotkeys.Inventory))
        {
            InventoryMenu.gameObject.SetActive(true);
            Transform character = _currentPlayerCharacter.transform;
            InventoryMenu.SetUpInventoryMenu(character, gameObject, _currentPlayerCharacter);
            // Unlike the stats key there is no return, so the quicksave check below still runs
            // this frame.
            enabled = false;
        }

        if (Input.GetKeyDown(hotkeys.Quicksave) || Input.GetKeyDown(hotkeys.Quickload))
        {
            MessageHistory.Instance.Record("<color=red>Cannot perform that action during combat!</color>");
        }
    }

    /// <summary>
    /// True means the character stays asleep and loses the turn; false means it is awake or was
    /// never asleep.
    /// </summary>
    private bool _isHasImmobilizingCondition(CombatStats pcStats)
    {
        return pcStats.HasCondition("Asleep") && _tryToWakeUp(pcStats);
    }

    private bool _tryToWakeUp(CombatStats pcStats)
    {
        // Outside an ambush no roll is made, so a sleeper never wakes through this path.
        if (!Mode.IsAmbushed) return true;
        
        // The integer Range excludes its upper bound, giving a roll of 1 to 20.
        int conditionCheck = UnityEngine.Random.Range(1, 21);

        Inventory equip = _currentPlayerCharacter.GetComponent<Inventory>();

        int totalChance = pcStats.WakeChance + equip.WakeChance;

        // Example: a roll of 11, with WakeChance 2 from stats and 2 from gear, gives 15. That
        // meets the default DC of 15 and wakes the character; a natural 20 always wakes.
        if (conditionCheck + totalChance >= BaseAwakenDC || conditionCheck == 20)
        {
            pcStats.RemoveCondition("Asleep");
            return false;
        }

        return true;
    }
}

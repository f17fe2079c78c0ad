/*
 * Keeps a round-robin queue of GameObjects in which the front entry acts. Ending a turn moves that
 * entry to the back, or drops it. RunNextTurn only sets a flag, so the next turn starts in the
 * following Update instead of inside the caller. Each turn is dispatched by component: AI movers
 * act on their own, a world player party waits for input, and a combat player is handed to
 * CombatInput. One class serves both the world and combat trackers, each with its own header
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InitiativeTracker : MonoBehaviour
{
    List<GameObject> _initiativeOrder = new List<GameObject>();
    /// <summary>
    /// Set by RunNextTurn and cleared at the start of _runNextInitiative, so a requested turn
    /// begins in Update and not inside the EndTurn call that asked for it.
    /// </summary>
    bool _isNextInitiativeReady;

    [Header("Only required for world initiative tracker.")]
    public WorldEncounterSpawner RandomEncoutners;

    [Header("Only required for combat initiative tracker.")]
    public CombatInputControl CombatInput;

    int _turnsComplete;

    void _dumpQueueToLog()
    {
        string debugTxt = gameObject.name + " Order:\n";
        foreach (var m in _initiativeOrder)
        {
            var stats = m.GetComponent<CombatStats>();
            string initStr = (stats == null) ? "" : stats.GetInitiative().ToString();
            debugTxt += m.name + ": " + initStr + "\n";
        }

        Debug.Log(debugTxt);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {         
		if (_isNextInitiativeReady)
		{
			_runNextInitiative();
		}
    }

    /// <summary>
    /// Refuses an object already in the queue with an error log, so one object never holds two
    /// places.
    /// </summary>
    public void Enqueue(GameObject obj)
    {
        if (_initiativeOrder == null)
        {
            _initiativeOrder = new List<GameObject>();
        }

        if (_initiativeOrder.Contains(obj))
        {
            Debug.LogError(gameObject.name + ": Duplicate object attempted to set in initiative order: " + obj.name);
            return;
        }

        _initiativeOrder.Add(obj);
    }

    /// <summary>
    /// The wandering-monster check runs before the front entry is removed, and only on player turns
    /// of a tracker with RandomEncoutners set. Normally the entry moves to the back and counts as a
    /// turn, so [A,B,C] becomes [B,C,A]. With isRemoved it is dropped and not counted. An empty
    /// queue makes the index access throw.
    /// </summary>
    public void EndTurn(bool isRemoved = false)
    {
        if (IsPlayerTurn)
        {
            RandomEncoutners?.CheckForWanderingMonsters();
        }

        var current = _initiativeOrder[0];
        _initiativeOrder.RemoveAt(0);

        if (isRemoved)
        {
            RunNextTurn();
            return;
        }

        _initiativeOrder.Add(current);
        _turnsComplete++;

        RunNextTurn();
    }

	public void OrderTrackerByInitiativeRoll()
    {
        // Highest initiative comes first, and every entry must have CombatStats. OrderByDescending
        // is stable, so tied entries keep their current relative order.
        var array = _initiativeOrder.OrderByDescending(o => o.GetComponent<CombatStats>().GetInitiative()).ToArray();

        _initiativeOrder = new List<GameObject>(array);
    }

	public bool IsPlayerTurn
	{
		get
		{
            // With an empty queue it is nobody's turn.
            if (_initiativeOrder.Count == 0) return false;
            bool isPcTurn = WorldPlayerMover.IsPlayerParty(_initiativeOrder[0]);
            bool isCharacterTurn = CombatPlayerMover.IsPlayer(_initiativeOrder[0]);
            return isPcTurn || isCharacterTurn;
		}
	}

	/// <summary>
	/// Counts the turns ended without removal since the last Initialize.
	/// </summary>
	public int TurnsComplete
	{
		get
		{
			return _turnsComplete;
		}

		
	}

    public void RunNextTurn()
    {
        _isNextInitiativeReady = true;
    }

    public void ClearQueue()
    {
        if (_initiativeOrder == null)
        {
            _initiativeOrder = new List<GameObject>();
        }

        _initiativeOrder.Clear();
    }

    public void Initialize()
    {
        ClearQueue();
        _isNextInitiativeReady = false;
        _turnsComplete = 0;
    }

	/// <summary>
	/// The first matching component decides the turn, checked in this order: world AI, combat AI,
	/// world player, combat player. The two player cases return without advancing, so the queue
	/// waits until some later caller invokes EndTurn.
	/// </summary>
	void _runNextInitiative()
	{
		_isNextInitiativeReady = false; // Prevents this NextInitiative call from repeating before we get there

        string debug = "There are " + _initiativeOrder.Count + " objects in initiative";

		if (_initiativeOrder.Count == 0)
		{
			throw new UnityException(gameObject.name + " The initiative queue is empty!");
		}

        Debug.Log(debug);
        var current = _initiativeOrder[0];

        // Skip if destroyed
		if (current == null)
		{
            EndTurn(isRemoved : true);
            return;
		}

		// Run turn
        var aiMover = current.GetComponent<WorldMobAI>();
		if (aiMover != null)
		{
			aiMover.DoTurn();
			return;
		}

        var combatAiMover = current.GetComponent<CombatMobAI>();
        if (combatAiMover != null)
        {
            combatAiMover.DoTurn();
            return;
        }

        var pcMover = current.GetComponent<WorldPlayerMover>();
        if (pcMover != null)
        {
            Debug.Log("World PC is up for initiative.");
            return;
        }

		var combatMover = current.GetComponent<CombatPlayerMover>();
		if (combatMover != null)
		{
            CombatInput.SetCurrentCharacter(current);
			return;
		}

		Debug.LogWarning(current.name + " is in initiative queue with no ability to act. Make sure they're suppopsed to be here.");

		// Nothing under that object? Run the next in initiative list
		RunNextTurn();
	}
}

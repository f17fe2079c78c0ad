/*
 * Moves an enemy party one hex at a time on the world map and animates the step. Both AttemptMove
 * overloads check occupancy, generation and walkability, then effort against the cell's move cost.
 * They either commit the step or stay put, and every outcome ends the turn through
 * WorldInitiative. A committed step updates CurrentBoardCoord and the reported map cell at once,
 * while Update slides the transform over the following frames. CanMove repeats the first three
 * checks without moving, starting combat or ending the turn. Running into the player during
 * AttemptMove starts combat.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class WorldMobMover : MonoBehaviour
{
    // Set on Instantiation
    [Header("Set on Instantiation")]

    public WorldFactory     WorldData;
    public ModeSwitcher     Mode;
    public MobPartyFactory MobParty;
    public InitiativeTracker WorldInitiative;

    // Bp Configuration
    [Header("Bp Configuration")]

    public int Mobility = 6;

    // Calculated
    [Header("Calculated")]

    public Vector2Int CurrentBoardCoord;

    /// <summary>
    /// True from a committed step until the slide reaches its destination. Update moves the
    /// transform only while this is set.
    /// </summary>
    private bool _isMoving;
    private float _startTime;
    private float _travelDistance;
    private Vector3 _startMarker;
    private Vector3 _destination;
    /// <summary>
    /// The cell that GetMapPosition reports. It is set to the candidate before the occupancy check,
    /// so other movers see this mob on the cell it is heading for. It is put back to the origin
    /// when the move is refused.
    /// </summary>
    private Vector2Int _myTargetTile;
    /// <summary>
    /// Counts turns spent building up enough effort to enter a costly cell. It is reset to 0 on
    /// every committed step.
    /// </summary>
    private int _moveEffort;

    // debug - location coordinates
    private Vector2Int DebugGridLocation;

    // Start is called before the first frame update
    void Start()
    {
        // The map position starts on the cell the mob was placed on.
        _myTargetTile = CurrentBoardCoord;
    }

    // Update is called once per frame
    void Update()
    {
        _doMovement();
    }

    /// <summary>
    /// Replaces z with -0.1 rather than adding to it, whatever z the input had.
    /// </summary>
    public static Vector3 BumpOffOfTilemap(Vector3 origin)
    {
        // Add a slight Z offset that way the combatant is above the terrain.
        return new Vector3(origin.x, origin.y, -0.1F);
    }

    public static bool IsEncounterMob(Transform testObj)
    {
        return (testObj.GetComponent<WorldMobMover>() != null);
    }

    public bool AttemptMove(MoveDirection direction)
    {
        // Waiting ends the turn without touching position or effort.
        if (direction == MoveDirection.Wait)
        {
            WorldInitiative.EndTurn(false);
            return true;
        }

        var originCoords = WorldData.GetBoardCoordOfObj(transform);
        var candidateCoords = WorldPlayerMover.GetAdjacentHexCoordinates(originCoords, direction);
        _myTargetTile = candidateCoords;

        if (_isTargetSpaceOccupied(candidateCoords))
        {
            // Hex is occupied, can't move there.
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }

        if (!WorldData.IsCellGenerated(candidateCoords))
        {
            // Hex is not generated, probably would have to walk through it, can't go there.
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }

        var cell = WorldData.GetCellDataAtBoardCoord(candidateCoords);
        if (!cell.IsWalkable())
        {
            // Cell is impassible, don't move there
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }
        // A cell costing more than Mobility plus the saved effort takes several turns to enter.
        // With Mobility 6 and cost 8, the first attempt raises effort to 1 and the second to 2.
        // The third attempt passes, since 2 + 6 is not below 8. A waiting turn still returns true.
        if ((_moveEffort + Mobility) < cell.MoveCost())
        {
            _moveEffort++;
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return true;
        }
        // The start time and both end positions for the slide are captured here. The board
        // coordinate changes immediately, before the animation finishes.
        _moveEffort = 0;
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = WorldData.GetWorldPosOfTile(candidateCoords);
        _destination = BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        WorldInitiative.EndTurn(false);
        CurrentBoardCoord = candidateCoords;
        return true;
    }

    /// <summary>
    /// Runs the same checks as the direction overload, but takes any given cell with no adjacency
    /// test. The waypoints from WorldMobAI are neighbouring cells. A target equal to the current
    /// cell ends the turn as a successful non-move.
    /// </summary>
    public bool AttemptMove(Vector2Int targetPosition)
    {
        var originCoords = WorldData.GetBoardCoordOfObj(transform);
        var candidateCoords = targetPosition;

        _myTargetTile = candidateCoords;
        if (candidateCoords == originCoords)
        {
            WorldInitiative.EndTurn(false);
            return true;
        }

        if (_isTargetSpaceOccupied(candidateCoords))
        {
            // Hex is occupied, can't move there.
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }

        if (!WorldData.IsCellGenerated(candidateCoords))
        {
            // Hex is not generated, probably would have to walk through it, can't go there.
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }

        var cell = WorldData.GetCellDataAtBoardCoord(candidateCoords);
        if (!cell.IsWalkable())
        {
            // Cell is impassible, don't move there
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return false;
        }

        if ((_moveEffort + Mobility) < cell.MoveCost())
        {
            _moveEffort++;
            _myTargetTile = originCoords;
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return true;
        }
        _moveEffort = 0;
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = WorldData.GetWorldPosOfTile(candidateCoords);
        _destination = BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        WorldInitiative.EndTurn(false);
        CurrentBoardCoord = candidateCoords;
        return true;
    }

    /// <summary>
    /// Unlike AttemptMove, this starts from CurrentBoardCoord. It passes isAttacking false, so the
    /// player's cell reads as blocked without starting combat. It ignores move cost and leaves the
    /// turn running.
    /// </summary>
    public bool CanMove(MoveDirection direction)
    {
        if (direction == MoveDirection.Wait)
        {
            return true;
        }

        var originCoords = CurrentBoardCoord;
        var candidateCoords = WorldPlayerMover.GetAdjacentHexCoordinates(originCoords, direction);
        // The target tile is set for the occupancy check, which counts this mob once on it, and put
        // back before returning, since this only checks.
        _myTargetTile = candidateCoords;

        if (_isTargetSpaceOccupied(candidateCoords, false))
        {
            // Hex is occupied, can't move there.
            _myTargetTile = originCoords;
            return false;
        }
        _myTargetTile = originCoords;

        if (!WorldData.IsCellGenerated(candidateCoords))
        {
            // Hex is not generated, probably would have to walk through it, can't go there.
            return false;
        }

        var cell = WorldData.GetCellDataAtBoardCoord(candidateCoords);
        if (!cell.IsWalkable())
        {
            // Cell is impassible, don't move there
            return false;
        }

        return true;
    }

    public Vector2Int GetMapPosition()
    {
        return _myTargetTile;
    }

    /// <summary>
    /// Position is elapsed time times MobMoveSpeed, divided by the step length. A step of 2 units
    /// at speed 4 takes 0.5 s, and at 0.25 s the mob is halfway. Vector3.Lerp clamps the fraction
    /// at 1, so the position lands exactly on the destination and the flag is cleared.
    /// </summary>
    private void _doMovement()
    {
        if (!_isMoving)
        {
            return;
        }
        // A zero-length step returns here, before the division.
        if (_travelDistance  == 0)
        {
            return;
        }
        _doSquish();
        var config = GameConfiguration.Instance;
        float distCovered = ((Time.time - _startTime) * config.MobMoveSpeed);
        float fractionCovered = distCovered / _travelDistance;
        transform.position = Vector3.Lerp(_startMarker, _destination, fractionCovered);
        if (transform.position == _destination)
        {
            _isMoving = false;
            return;
        }
    }

    /// <summary>
    /// Counts movers whose reported cell equals the target. The moving mob has already set its own
    /// cell to the target, so it is counted once, and only a second mob means occupied. A player on
    /// the target blocks the move. When isAttacking is true, it also starts combat with this mob
    /// first.
    /// </summary>
    private bool _isTargetSpaceOccupied(Vector2Int target, bool isAttacking = true)
    {
        var siblings = transform.parent;
        var count = 0;
        var recorder = MessageHistory.Instance;
        foreach (Transform child in siblings)
        {
            var mobMover = child.GetComponent<WorldMobMover>();
            if (mobMover != null)
            {
                if (mobMover.GetMapPosition() != target)
                {
                    continue;
                }
                count++;
                if (count < 2)  // 2 = itself + target
                {
                    continue;
                }
                return true;
            }

            // Did we run into the player?
            var pcMover = child.GetComponent<WorldPlayerMover>();
            if (pcMover != null)
            {
                if (pcMover.GetMapPosition() != target)
                {
                    continue;
                }
                if (!isAttacking)
                {
                    return true;
                }
                recorder.Record(LogLevel.Combat, gameObject.name + " attacks pc!");
                var pcData = child.GetComponent<PlayerPartyControl>();
                var pcBiome = WorldData.GetBiomeTypeAtMob(child);
                var mobBiome = WorldData.GetBiomeTypeAtMob(transform);
                Mode.SwitchToCombatMode(pcData, MobParty, pcBiome, mobBiome, gameObject);
                return true;
            }

        }
        return false;
    }

    /// <summary>
    /// The Squish component is optional, and SquishMe is called every frame while the slide runs.
    /// </summary>
    private void _doSquish()
    {
        var objSquish = GetComponent<Squish>();
        objSquish?.SquishMe();
    }
}

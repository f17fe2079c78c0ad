/*
 * Decides each turn for a wandering enemy party on the world map. DoTurn first removes the mob
 * when it is more than 32 board cells from the player's last known position. Next it starts combat
 * when the player is on or beside the mob's cell. Otherwise it follows stored waypoints toward the
 * player or moves at random. Waypoints come from a greedy walk that steps to the neighbour scoring
 * lowest on distance plus move cost, at most eleven cells long, with a fallback aimed at cells
 * around the player. The player is found as a sibling under the same parent, and steps go through
 * WorldMobMover, which ends the turn.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMobAI : MonoBehaviour
{
    public WorldFactory     WorldData;
    public WorldMobMover    MoveEngine;
    public ModeSwitcher     Mode;
    public MobPartyFactory  MobParty;

    /// <summary>
    /// Compared with straight-line distance in board coordinates. With the mob at (0,0), a player
    /// at (3,2) is 3.61 away and gets chased. A player at (4,1) is 4.12 away and does not.
    /// </summary>
    public int              AgroRange = 4;      // How close does the player have to be before we spot them?

    private int                 _limitCount;
    /// <summary>
    /// Cells still to walk, next one first. The list is kept across turns, so a path is still
    /// followed after the player leaves range. It is rebuilt every turn the player is in range.
    /// </summary>
    private List<Vector2Int>    _waypointList;

    // Start is called before the first frame update
    void Start()
    {
        // DoTurn also creates the list when it is null, so it works whichever of Start or the
        // first turn runs first.
        if (_waypointList == null)
        {
            _waypointList = new List<Vector2Int>();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void DoTurn()
    {
        // If nobody's around, remove this mob
        if (_isPlayerTooFar())
        {
            // Destroy only takes effect at the end of the frame, so the object is deactivated at
            // once and the turn is ended before it goes.
            gameObject.SetActive(false);
            MoveEngine.WorldInitiative.EndTurn(false);
            Destroy(gameObject);
            return;
        }

        // Attack the player if nearby
        if (_isPlayerInAdjacentSpace())
        {
            var pcTransform             = _getPlayer();
            var pcData                  = pcTransform.GetComponent<PlayerPartyControl>();
            var originalPcBiome         = WorldData.GetBiomeTypeAtMob(pcTransform);
            var originalEncounterBiome  = WorldData.GetBiomeTypeAtMob(transform);
            MessageHistory.Instance.Record(LogLevel.Combat, gameObject.name + " attacks!");
            // Combat starts without ending the turn here. The mob object itself is handed to the
            // mode switch along with both biomes.
            Mode.SwitchToCombatMode(pcData, MobParty, originalPcBiome, originalEncounterBiome, gameObject);
            return;
        }

        // The path is rebuilt each turn in range, so it follows a player who keeps moving.
        if (_isPlayerInAgroRange())
        {
            var target = _getAgroTarget();
            _buildWaypointList(target);
        }
        if (_waypointList == null)
        {
            _waypointList = new List<Vector2Int>();
        }
        if (_waypointList.Count != 0)
        {
            var targetCoord = _waypointList[0];
            // The waypoint is removed whether or not the mob actually changed cells. A refused
            // move clears the whole list, so next turn brings a new path or a random move.
            var canMove = MoveEngine.AttemptMove(targetCoord);
            _waypointList.RemoveAt(0);
            if (canMove == false)
            {
                _waypointList.Clear();
            }
        }
        else
        {
            _moveRandomly();
        }


    }

    /// <summary>
    /// Uses the position stored in WorldData, not the live player object. With the mob at (0,0) and
    /// the player last seen at (30,15), the distance is about 33.5, above 32, so the mob is
    /// removed.
    /// </summary>
    private bool _isPlayerTooFar()
    {
        var limit = 32;
        var distance = Vector2Int.Distance(MoveEngine.CurrentBoardCoord, WorldData.LastKnownPcBoardCoord);

        return distance > limit;
    }

    /// <summary>
    /// Tries up to MaxMobMoveAttempts random directions and keeps the first one CanMove accepts. If
    /// none is accepted, no move is attempted.
    /// </summary>
    private void _moveRandomly()
    {
        var canMove = false;
        var config = GameConfiguration.Instance;
        var moveDir = MoveDirection.Wait;
        for (int i = 0; i < config.MaxMobMoveAttempts; i++)
        {
            moveDir = _selectRandomDirection();
            canMove = MoveEngine.CanMove(moveDir);
            if (canMove)
            {
                break;
            }
        }
        if (canMove)
        {
            MoveEngine.AttemptMove(moveDir);
        }

    }

    private MoveDirection _selectRandomDirection()
    {
        // Random.Range with integers excludes the upper bound, so the values 1 to 9 are cast to
        // MoveDirection.
        return (MoveDirection)Random.Range(1, 10);
    }

    /// <summary>
    /// Takes the first sibling that has WorldPlayerMover. No such sibling means out of range. Both
    /// positions come from GetMapPosition, so a mover already committed to a cell counts as
    /// standing there.
    /// </summary>
    private bool _isPlayerInAgroRange()
    {
        var combatantList = transform.parent;
        WorldPlayerMover player = null;
        foreach(Transform child in combatantList)
        {

            player = child.GetComponent<WorldPlayerMover>();
            if (player != null)
            {
                break;
            }
        }

        if (player == null)
        {
            return false;
        }

        var mobPosition = MoveEngine.GetMapPosition();
        var playerPosition = player.GetMapPosition();
        return Vector2Int.Distance(mobPosition, playerPosition) <= AgroRange;
    }

    /// <summary>
    /// Repeats the range test and returns the player's transform, or null when there is no player
    /// or it is too far away.
    /// </summary>
    private Transform _getAgroTarget()
    {
        var combatantList = transform.parent;
        Transform playerTransform = null;
        WorldPlayerMover player = null;
        foreach (Transform child in combatantList)
        {
            player = child.GetComponent<WorldPlayerMover>();
            if (player != null)
            {
                playerTransform = child;
                break;
            }
        }

        if (player == null)
        {
            return null;
        }
        if (playerTransform == null)
        {
            return null;
        }
        var mobPosition = MoveEngine.GetMapPosition();
        var playerPosition = player.GetMapPosition();
        if (Vector2Int.Distance(mobPosition, playerPosition) > AgroRange)
        {
            return null;
        }
        return playerTransform.transform;
    }

    /// <summary>
    /// Tries a direct greedy path to the player's cell first. If that fails, it tries a path to the
    /// first reachable cell around it. An empty result leaves the mob wandering.
    /// </summary>
    private void _buildWaypointList(Transform target)
    {
        var startPosition = WorldData.GetBoardCoordOfObj(transform);
        var destination = WorldData.GetBoardCoordOfObj(target);

        var directPath = _getMovementWaypointList(gameObject, startPosition, destination);
        if (directPath.Count == 0)
        {
            directPath = _getPathToLocalArea(gameObject, startPosition, destination);
            WorldData.CalcSurroundingBoardCoords(destination);
        }
        _waypointList = directPath;
    }

    /// <summary>
    /// Each step is the best neighbour of the previous step. The walk stops on reaching the
    /// destination or after eleven cells, the first step plus ten more. An unfinished walk returns
    /// an empty list. A successful list always ends on the destination cell itself.
    /// </summary>
    private List<Vector2Int> _getMovementWaypointList(GameObject movingObject, Vector2Int origin, Vector2Int destination)
    {
        var waypointList = new List<Vector2Int>();
        var nextStep = _getNextTileOnPath(origin, destination);
        waypointList.Add(nextStep);

        var currentWaypointCount = 0;
        var waypointLimit = 10;
        while (nextStep != destination)
        {
            currentWaypointCount++;
            if (currentWaypointCount > waypointLimit)
            {
                break;
            }
            origin = nextStep;
            nextStep = _getNextTileOnPath(origin, destination);
            waypointList.Add(nextStep);
        }
        if (nextStep != destination)
        {
            waypointList.Clear();   // You didn't get there, discard.
        }
        return waypointList;
    }

    /// <summary>
    /// The destination is taken as soon as it is a neighbour, with no walkability check, so paths
    /// to the player end on the player's own cell. For scoring, a neighbour 2.0 from the target
    /// with cost 1 scores 3.0. That beats a neighbour 1.4 away with cost 2, which scores 3.4.
    /// </summary>
    private Vector2Int _getNextTileOnPath(Vector2Int origin, Vector2Int destination)
    {
        var bestScore = -1f;
        var nextBoardCoords = origin;

        var surroundingCoords = GameBoard.CalcSurroundingHexCoords(origin);
        // Explore origin's neighbors
        foreach (var testBoardCoords in surroundingCoords)
        {
            if (testBoardCoords == destination)
            {
                nextBoardCoords = testBoardCoords;
                bestScore = 0f;
                break;
            }
            var testCellData = WorldData.GetCellDataAtBoardCoord(testBoardCoords);
            var isWalkable = testCellData?.IsWalkable() ?? false;
            if (!isWalkable)
            {
                continue;   // Skip the rest of the loop, this tile can't be walked on.
            }

            var distanceFromTarget = Vector2Int.Distance(testBoardCoords, destination);
            var tileCost = testCellData?.MoveCost() ?? -1f;
            distanceFromTarget += tileCost;
            // Score is straight-line distance plus tile move cost; -1 marks that no walkable
            // neighbour has been found yet. With none found, the origin is returned, so the walk
            // stays put and its path is discarded.
            if ((bestScore == -1f) || (distanceFromTarget < bestScore))
            {
                // This is now the closest spot.
                bestScore = distanceFromTarget;
                nextBoardCoords = testBoardCoords;
            }
        }
        return nextBoardCoords;
    }

    /// <summary>
    /// Aims at each cell around the destination, in the order WorldData returns them, and keeps the
    /// first non-empty path.
    /// </summary>
    private List<Vector2Int> _getPathToLocalArea(GameObject movingObject, Vector2Int origin, Vector2Int destination)
    {
        var waypointList = new List<Vector2Int>();
        var surroundingCoords = WorldData.CalcSurroundingBoardCoords(destination);
        foreach (var coord in surroundingCoords)
        {
            waypointList = _getMovementWaypointList(movingObject, origin, coord);
            if (waypointList.Count != 0)
            {
                break;
            }
        }
        return waypointList;
    }

    private List<Vector2Int> _recursiveAreaSearch(GameObject movingObject, Vector2Int origin, Vector2Int destination)
    {
        var surroundingCoords = GameBoard.CalcSurroundingHexCoords(destination);
        var waypointList = new List<Vector2Int>();
        foreach (var coord in surroundingCoords)
        {
            waypointList = _getPathToLocalArea(movingObject, origin, coord);
            if (waypointList.Count != 0)
            {
                break;
            }
        }
        if (waypointList.Count == 0)
        {
            foreach (var coord in surroundingCoords)
            {
                _limitCount++;
                if (_limitCount >= AgroRange)
                {
                    break;
                }
                waypointList = _recursiveAreaSearch(movingObject, origin, coord);
                if (waypointList.Count != 0)
                {
                    break;
                }
            }
        }
        return waypointList;
    }

    private bool _isPlayerInAdjacentSpace()
    {
        var playerLocation = _getPlayerLocation();
        // The player's cell comes from its mover's GetMapPosition, while the mob's cell comes from
        // its transform through WorldData.
        var mobLocation = WorldData.GetBoardCoordOfObj(transform);
        // Adjacency is the mob's own cell or one of its six hex neighbours, including the
        // diagonal ones whose offset is (1,1) in board coordinates, about 1.41 apart.
        return playerLocation == mobLocation || GameBoard.CalcSurroundingHexCoords(mobLocation).Contains(playerLocation);
    }

    private Vector2Int _getPlayerLocation()
    {
        var playerObj = _getPlayer();
        return playerObj.GetComponent<WorldPlayerMover>().GetMapPosition();
    }

    /// <summary>
    /// Throws when no sibling has WorldPlayerMover, so every adjacency check needs the player under
    /// the same parent.
    /// </summary>
    private Transform _getPlayer()
    {
        // Go searching for the player
        var siblings = transform.parent;
        foreach (Transform child in siblings)
        {
            var playerMover = child.GetComponent<WorldPlayerMover>();
            if (playerMover != null)
            {
                return child;
            }
        }
        throw new UnityException("Can't find player??");
    }
}

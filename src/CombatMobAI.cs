/*
 * Chooses one mob's combat action each time DoTurn is called. If the closest player character is
 * in an adjacent hex, the mob attacks it. Otherwise it takes one step along a greedy path toward a
 * player, or a random step when no path is found. Player characters and other mobs are found among
 * the children of this mob's parent transform. Movement goes through CombatMobMover and attacks
 * through CombatAttack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CombatMobAI : MonoBehaviour
{
    public CombatHexGridFactory BattlegroundData;
    public CombatMobMover CombatMoveEngine;
    public ModeSwitcher Mode;
    public CombatStats Stats;
    public Inventory Pack;
    public Transform CombatObstacleParent;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;
    public AudioSource AttackSound;
    public AudioSource DamageSound;
    public AudioSource KillSound;

    /// <summary>
    /// Tile centres in world space, rebuilt by each DoTurn that does not attack; only the first
    /// entry is used.
    /// </summary>
    private List<Vector3> _waypointList;

    private void Start()
    {
        if (_waypointList == null) { _waypointList = new List<Vector3> {}; }
        Pack = GetComponent<Inventory>();
    }

    private void Update()
    {
    }

    public void DoTurn()
    {
        // When attacking, the turn ends through CombatMobMover once its nudge returns, so nothing
        // else happens this turn.
        if (_isPlayerInAdjacentSpace())
        {
            Transform defender = _getClosestPlayer();
            CombatStats defenderStats = defender.GetComponent<CombatStats>();
            Inventory defenderGear = defender.GetComponent<Inventory>();
            var mobParent = transform.parent;
            
            Vector2Int targetLocation = _getPlayerLocation(defender);
            CombatMoveEngine.Nudge(targetLocation);

            CombatAttack resolver = new ()
            {
                AttackerStats = Stats,
                DefenderStats = defenderStats,
                MobParent = mobParent,
                Mode = Mode,
                AttackerInventory = Pack,
                DefenderInventory = defenderGear,
                PlayerStatPanel = PlayerCombatPanel,
                MobStatPanel = MobCombatPanel,
                AttackSound = AttackSound,
                DamageSound = DamageSound,
                KillSound = KillSound
            };

            resolver.MeleeAttack();
            return;
        }

        // The path target is the first player sibling found, which need not be the closest player
        // checked for adjacency above.
        Transform target = _getAgroTarget();
        _buildWaypointList(target);
        if (_waypointList == null) { _waypointList = new List<Vector3>{}; }

        // Empty means the greedy search did not reach the target within its step limit.
        if (_waypointList.Count == 0)
        {
            _moveRandomly();
            return;
        }

        // Only one step is taken per turn; a refused step clears the list, which the next turn
        // rebuilds anyway.
        Vector3 nextTile = _waypointList[0];
        bool isMovedSuccessfully = CombatMoveEngine.AttemptMove(nextTile);
        _waypointList.RemoveAt(0);

        if (!isMovedSuccessfully)
        {
            _waypointList.Clear();
        }
    }

    private void _moveRandomly()
    {
        var tuning = GameConfiguration.Instance;
        // Stops at the first AttemptMove that returns true; each failed try draws a new random
        // direction.
        for (int i = 0; i < tuning.MaxMobMoveAttempts; i++)
        {
            if (CombatMoveEngine.AttemptMove(_selectRandomDirection()))
            {
                return;
            }
        }
        Debug.Log($"{gameObject.name} is unable to find a random space to move.");
    }

    private MoveDirection _selectRandomDirection()
    {
        // The integer Range gives 1 to 9 inclusive, cast straight to MoveDirection.
        return (MoveDirection)Random.Range(1, 10);
    }

    private bool _isPlayerInAdjacentSpace()
    {
        Vector2Int playerPos = _getPlayerLocation();
        Vector2Int currentPos = BattlegroundData.GetTileCoordsAtPosition(transform.position);

        // Tries every direction but Wait. Both positions are integer vectors, so a distance of 0.5
        // or less means they are equal.
        foreach (MoveDirection direction in Enum.GetValues(typeof(MoveDirection)))
        {
            if (direction == MoveDirection.Wait) continue;

            Vector2Int adjacentPos = WorldPlayerMover.GetAdjacentHexCoordinates(currentPos, direction);
            if (Vector2Int.Distance(playerPos, adjacentPos) <= 0.5f)
                return true;
        }

        return false;
    }

    private bool _isAnyMobInTargetSpace(Vector2Int hexPos)
    {
        // Every child of the parent counts, players and this mob included, so the path search
        // skips any tile one of them stands on.
        foreach (Transform mob in transform.parent)
        {
            if (Vector2Int.Distance(BattlegroundData.GetTileCoordsAtPosition(mob.position), hexPos)
                <= 0.5f)
                return true;
        }

        return false;
    }

    private Vector2Int _getPlayerLocation()
    {
        return _getClosestPlayer().GetComponent<CombatPlayerMover>().GetMapPosition();
    }

    private Vector2Int _getPlayerLocation(Transform player)
    {
        return player.GetComponent<CombatPlayerMover>().GetMapPosition();
    }

    private Transform _getClosestPlayer()
    {
        var group = transform.parent;

        // Compares straight-line world distance, not hex steps; throws if the parent holds no
        // player at all.
        float closestDistance = 1e6f;
        Transform closestPlayer = null;
        
        foreach (Transform member in group)
        {
            if (member.GetComponent<CombatPlayerMover>() != null)
            {
                float thisDistance = Vector3.Distance(transform.position, member.position);
                if (thisDistance < closestDistance)
                {
                    closestDistance = thisDistance;
                    closestPlayer = member;
                }
            }
        }

        if (closestPlayer == null)
        {
            throw new UnityException("Can't find player??");
        }
        
        return closestPlayer;
    }

    private Transform _getAgroTarget()
    {
        var party = transform.parent;
        Transform tank = null;
        CombatPlayerMover first = null;
        float closestDistance = 100000f;

        // Stops at the first child with a CombatPlayerMover within 100000 units, in child order,
        // rather than comparing all players.
        foreach (Transform member in party)
        {
            first = member.GetComponent<CombatPlayerMover>();
            if (first != null)
            {
                float thisDistance = Vector3.Distance(transform.position, member.position);
                
                if (thisDistance > closestDistance) continue;
                
                tank = member;
                closestDistance = thisDistance;
                break;
            }
        }

        if (first == null)
        {
            return null;
        }

        if (tank == null)
        {
            return null;
        }

        return tank.transform;
    }

    private void _buildWaypointList(Transform target)
    {
        Vector2Int origin = BattlegroundData.GetTileCoordsAtPosition(transform.position);
        Vector2Int destination = BattlegroundData.GetTileCoordsAtPosition(target.position);
        _waypointList = _getMovementWaypointList(gameObject, origin, destination);
    }

    private List<Vector3> _getMovementWaypointList(GameObject movingObject, Vector2Int origin, Vector2Int destination)
    {
        List<Vector3> waypoints = new List<Vector3>();
        
        // The first step is added before the loop, so when the mob is one step away the list holds
        // just the destination.
        Vector2Int workingTilePosition = _getNextTileOnPath(origin, destination);
        Vector3 nextTilePosition = BattlegroundData.GetWorldPosOfTile(workingTilePosition);
        waypoints.Add(nextTilePosition);

        // Caps the walk at 21 steps in all; a path still short of the destination is discarded
        // below, leaving an empty list.
        int maxWaypoints = 20;
        int currentWaypointCount = 0;
        while (workingTilePosition != destination)
        {
            currentWaypointCount++;
            if (currentWaypointCount > maxWaypoints) break;
            
            origin = workingTilePosition;

            workingTilePosition = _getNextTileOnPath(origin, destination);
            nextTilePosition = BattlegroundData.GetWorldPosOfTile(workingTilePosition);
            waypoints.Add(nextTilePosition);
        }

        if (workingTilePosition != destination)
        {
            waypoints.Clear();
        }

        return waypoints;
    }

    private Vector2Int _getNextTileOnPath(Vector2Int origin, Vector2Int destination)
    {
        // A value of -1 marks that no candidate has been kept yet; if every neighbour is skipped,
        // Vector2Int.zero is returned as the next tile.
        float bestDistance = -1f;
        Vector2Int bestTile = Vector2Int.zero;
        
        foreach (Vector2Int candidateLocation in BattlegroundData.GetSurroundingTiles(origin))
        {
            // The destination is taken even though occupied, since it is the target's own tile.
            if (candidateLocation == destination)
            {
                bestTile = candidateLocation;
                bestDistance = 0f;
                break;
            }

            if (CombatPlayerMover.IsTargetSpaceBlockedByObstacle(candidateLocation, CombatObstacleParent, BattlegroundData)) continue;
            if (CombatPlayerMover.IsTargetSpaceHasDamagingObstacle(candidateLocation, CombatObstacleParent, BattlegroundData)) continue;
            if (_isAnyMobInTargetSpace(candidateLocation)) continue;
            
            float thisDistance = Vector2Int.Distance(candidateLocation, destination);
            // Strict less-than keeps the earliest of equally close neighbours, in the order
            // GetSurroundingTiles yields them.
            if (bestDistance == -1f || thisDistance < bestDistance)
            {
                bestDistance = thisDistance;
                bestTile = candidateLocation;
            }
        }

        return bestTile;
    }
}

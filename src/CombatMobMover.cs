/*
 * Carries out a mob's moves in combat. AttemptMove checks the target hex for another mob or a
 * player, for damaging or blocking obstacles, for the map edge and for movement cost. It then
 * either starts a glide or refuses, and a refusal ends the turn at once. Update advances the
 * glide, or the half-way lunge that stands for a melee attack on a player, and ends the turn when
 * it finishes. The mob's map position is the tile it last aimed at, which other movers read
 * through GetMapPosition to check occupancy.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatMobMover : MonoBehaviour
{
    public CombatHexGridFactory BattlefieldData;
    public CombatStats Stats;
    public ModeSwitcher Mode;
    public Inventory Pack;
    public InitiativeTracker CombatInitiative;
    public Transform CombatObstacleParent;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;

    [Header("Set on bp")] public AudioSource MoveSound;
    public AudioSource RoughSound;
    public AudioSource AttackSound;
    public AudioSource HitSound;
    public AudioSource KillSound;

    /// <summary>
    /// _isMoving drives the glide to a new tile and _isNudging the lunge of an attack; Update
    /// advances whichever is set.
    /// </summary>
    private bool _isMoving;
    private bool _isNudging;
    private float _startTime;
    private float _travelDistance;
    private Vector3 _startMarker;
    private Vector3 _destination;
    private Vector2Int _myTargetTile;
    /// <summary>
    /// Grows by 1 for each turn lost on rough ground and adds to speed. With speed 1 against
    /// SlowCost 3, the mob fails twice (1+0, 1+1) and passes on the third try (1+2). Any move that
    /// starts resets it.
    /// </summary>
    private int _moveEffort;

    private void Start()
    {
        Pack = GetComponent<Inventory>();
    }

    private void Update()
    {
        _doMovement();
        _doNudge();
    }

    /// <summary>
    /// Needs two matches because AttemptMove sets this mob's own map position to the target before
    /// checking, so the mover itself is counted once.
    /// </summary>
    public static bool IsTargetSpaceOccupiedByMob(Vector2Int target, Transform mobParent)
    {
        int count = 0;
        foreach (Transform mob in mobParent)
        {
            var mover = mob.GetComponent<CombatMobMover>();
            if (mover == null) continue;

            if (mover.GetMapPosition() != target) continue;
            
            count++;
            if (count >= 2)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches player characters by the tile their CombatPlayerMover reports, not by transform
    /// position.
    /// </summary>
    public static bool IsTargetSpaceOccupiedByPc(Vector2Int target, Transform mobParent)
    {
        foreach (Transform mob in mobParent)
        {
            var mover = mob.GetComponent<CombatPlayerMover>();
            if (mover == null) continue;
            if (mover.GetMapPosition() != target) continue;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each refused move (occupied, blocked or too rough) puts _myTargetTile back on the current
    /// tile, so occupancy checks see where the mob stays.
    /// </summary>
    public bool AttemptMove(MoveDirection direction)
    {
        if (direction == MoveDirection.Wait)
        {
            CombatInitiative.EndTurn();
            return true;
        }

        Vector2Int currentLocation = BattlefieldData.GetTileCoordsAtPosition(transform.position);
        Vector2Int target = WorldPlayerMover.GetAdjacentHexCoordinates(currentLocation, direction);
        _myTargetTile = target;

        // Occupancy can already have started a nudge attack on a player, which ends the turn on its
        // way back; otherwise the turn ends here. Either way no further checks are made.
        if (_isTargetSpaceOccupied(target))
        {
            _myTargetTile = currentLocation;
            _isMoving = false;
            if (_isNudging) return true;
            CombatInitiative.EndTurn();
            return false;
        }

        // Damage is applied before the blocking check, so a tile that both damages and blocks
        // hurts the mob without letting it in; otherwise the move goes on.
        if (CombatPlayerMover.IsTargetSpaceHasDamagingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            ObstacleProperties obstacle = CombatPlayerMover.GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData);
            CombatAttack.ApplyObstacleDamage(Stats, obstacle, Mode);
            CombatAttack statBoxes = new()
            {
                MobParent = transform.parent, PlayerStatPanel = PlayerCombatPanel, MobStatPanel = MobCombatPanel
            };
            HitSound.Play();
            statBoxes.UpdateStatBoxes();
        }

        if (CombatPlayerMover.IsTargetSpaceBlockedByObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            _myTargetTile = currentLocation;
            _isMoving = false;
            CombatInitiative.EndTurn();
            return false;
        }

        MessageHistory history = MessageHistory.Instance;
        // With no other mob left, combat ends at once; otherwise the mob is destroyed and the turn
        // passed on. Either way the flight is the whole move.
        if (BattlefieldData.IsLocationOffMap(target))
        {
            history.Record(LogLevel.Combat, $"{gameObject.name} flees combat!");
            // The count includes this mob, so false means it is the last one; only this overload
            // passes true to SwitchToWorldMode.
            if (!_isAnyMobsLeft())
            {
                Mode.SwitchToWorldMode(true);
            }
            else
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                CombatInitiative.EndTurn();
            }
            return true;
        }

        int speedCost = 1;
        if (CombatPlayerMover.IsTargetSpaceHasSlowingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            speedCost = CombatPlayerMover.GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData).SlowCost;
        }

        // A refusal here returns true though the mob stays put, so the random mover in the AI
        // stops retrying.
        if (GetMovementSpeedTotal() + _moveEffort < speedCost)
        {
            RoughSound.Play();
            _moveEffort += 1;
            _myTargetTile = currentLocation;
            _isMoving = false;
            CombatInitiative.EndTurn();
            RoughSound.Play();
            return true;
        }

        _moveEffort = 0;

        MoveSound.Play();
        // From here Update glides the mob to the tile and ends the turn on arrival.
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(target);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        return true;
    }

    /// <summary>
    /// Takes a world position, such as a waypoint, and runs the same checks in the same order as
    /// the direction overload; nothing checks that the tile is adjacent.
    /// </summary>
    public bool AttemptMove(Vector3 targetPosition)
    {
        Vector2Int currentLocation = BattlefieldData.GetTileCoordsAtPosition(transform.position);
        Vector2Int target = BattlefieldData.GetTileCoordsAtPosition(targetPosition);
        _myTargetTile = target;

        // Aiming at the current tile counts as waiting.
        if (target == currentLocation)
        {
            CombatInitiative.EndTurn();
            return true;
        }
        
        if (_isTargetSpaceOccupied(target))
        {
            _myTargetTile = currentLocation;
            _isMoving = false;
            if (_isNudging) return true;
            CombatInitiative.EndTurn();
            return false;
        }

        if (CombatPlayerMover.IsTargetSpaceHasDamagingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            ObstacleProperties obstacle = CombatPlayerMover.GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData);
            CombatAttack.ApplyObstacleDamage(Stats, obstacle, Mode);
            CombatAttack statBoxes = new()
            {
                MobParent = transform.parent, PlayerStatPanel = PlayerCombatPanel, MobStatPanel = MobCombatPanel
            };
            statBoxes.UpdateStatBoxes();
        }
        

        if (CombatPlayerMover.IsTargetSpaceBlockedByObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            _myTargetTile = currentLocation;
            _isMoving = false;
            CombatInitiative.EndTurn();
            return false;
        }

        MessageHistory history = MessageHistory.Instance;
        if (BattlefieldData.IsLocationOffMap(target))
        {
            history.Record(LogLevel.Combat, $"{gameObject.name} flees combat!");
            if (!_isAnyMobsLeft())
            {
                Mode.SwitchToWorldMode();
            }
            else
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                CombatInitiative.EndTurn();
            }
            return true;
        }

        int speedCost = 1;
        if (CombatPlayerMover.IsTargetSpaceHasSlowingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            speedCost = CombatPlayerMover.GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData).SlowCost;
        }

        if (GetMovementSpeedTotal() + _moveEffort < speedCost)
        {
            RoughSound.Play();
            _moveEffort += 1;
            _myTargetTile = currentLocation;
            _isMoving = false;
            CombatInitiative.EndTurn();
            return true;
        }
        
        _moveEffort = 0;

        MoveSound.Play();
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(target);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        return true;
    }

    /// <summary>
    /// Fetches components lazily, so it works even if called before Start.
    /// </summary>
    public int GetMovementSpeedTotal()
    {
        if (Stats == null) Stats = GetComponent<CombatStats>();
        if (Pack == null) Pack = GetComponent<Inventory>();

        return Stats.Speed + Pack.Speed;
    }

    /// <summary>
    /// Returns the tile last aimed at, not the tile under the transform; it starts at the spawn
    /// tile, which TakeMapPositionFromTransform sets.
    /// </summary>
    public Vector2Int GetMapPosition()
    {
        return _myTargetTile;
    }

    /// <summary>
    /// Takes the tile under the transform as the map position, so a mob that has not tried a move
    /// yet is found where it stands.
    /// </summary>
    public void TakeMapPositionFromTransform()
    {
        _myTargetTile = BattlefieldData.GetTileCoordsAtPosition(transform.position);
    }

    /// <summary>
    /// Aims halfway from the mob's position to the neighbour tile's centre; from (0,0) toward (1,0)
    /// the lunge stops at (0.5,0).
    /// </summary>
    public void Nudge(MoveDirection direction)
    {
        Vector2Int myPosition = BattlefieldData.GetTileCoordsAtPosition(transform.position);
        Vector2Int targetPosition = WorldPlayerMover.GetAdjacentHexCoordinates(myPosition, direction);
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(targetPosition);
        _destination = Vector3.Lerp(_startMarker, _destination, 0.5f);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isNudging = true;
    }

    /// <summary>
    /// Same lunge as the direction overload, aimed at given tile coordinates; attacks from
    /// AttemptMove reach it through _isTargetSpaceOccupied.
    /// </summary>
    public void Nudge(Vector2Int destinationCoords)
    {
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(destinationCoords);
        _destination = Vector3.Lerp(_startMarker, _destination, 0.5f);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isNudging = true;
    }

    private void _doMovement()
    {
        if (!_isMoving) return;
        // Guards the division below when start and end coincide.
        if (_travelDistance == 0f) return;

        _doSquish();

        var tuning = GameConfiguration.Instance;
        // Fraction of the trip done: a distance of 2 at MobMoveSpeed 4 reaches 1 after 0.5 s. Lerp
        // clamps at 1, so the position lands on the destination and the equality below holds.
        float travelled = (Time.time - _startTime) * tuning.MobMoveSpeed / _travelDistance;
        transform.position = Vector3.Lerp(_startMarker, _destination, travelled);

        if (transform.position == _destination)
        {
            _isMoving = false;
            CombatInitiative.EndTurn();
            return;
        }
    }

    private bool _isTargetSpaceOccupied(Vector2Int target)
    {
        Transform parent = transform.parent;
        
        if (IsTargetSpaceOccupiedByMob(target, parent)) return true;

        if (IsTargetSpaceOccupiedByPc(target, parent))
        {
            CombatStats provokedPlayer = CombatPlayerMover.GetStatsForMobAtLocation(target, parent);
            var playerMover = provokedPlayer.gameObject.GetComponent<CombatPlayerMover>();
            // If the stats found have no CombatPlayerMover, the tile is just treated as blocked.
            if (playerMover == null)
            {
                return true;
            }

            // The nudge set here makes AttemptMove return without ending the turn; _doNudge ends
            // it when the lunge is over.
            Debug.Log("Move attack");
            Inventory defenderGear = provokedPlayer.gameObject.GetComponent<Inventory>();
            Nudge(target);
            CombatAttack resolver = new CombatAttack
            {
                AttackerStats = Stats,
                DefenderStats = provokedPlayer,
                MobParent = parent,
                Mode = Mode,
                AttackerInventory = Pack,
                DefenderInventory = defenderGear,
                PlayerStatPanel = PlayerCombatPanel,
                MobStatPanel = MobCombatPanel,
                AttackSound = AttackSound,
                DamageSound = HitSound,
                KillSound = KillSound
            };

            resolver.MeleeAttack();
            return true;
        }

        return false;
    }

    private void _doNudge()
    {
        if (!_isNudging) return;
        if (_travelDistance == 0f) return;

        _doSquish();
        // Clears _isMoving so a glide cannot run alongside the lunge.
        _isMoving = false;

        var tuning = GameConfiguration.Instance;
        float travelled = (Time.time - _startTime) * (tuning.MobMoveSpeed * 0.5f) / _travelDistance;
        transform.position = Vector3.Lerp(_startMarker, _destination, travelled);

        if (transform.position == _destination)
        {
            // The outward leg ends at the midpoint. Swapping in _startMarker as the destination
            // makes the next frame's Lerp return the start point directly, which then matches and
            // ends the nudge.
            if (_destination != _startMarker)
            {
                _destination = _startMarker;
                return;
            }

            _isNudging = false;
            CombatInitiative.EndTurn();
        }
    }

    /// <summary>
    /// Counts mob movers under the parent, this one included, so true means at least one other mob
    /// remains.
    /// </summary>
    public bool _isAnyMobsLeft()
    {
        var party = transform.parent;
        int count = 0;
        foreach (Transform member in party)
        {
            if (member.GetComponent<CombatMobMover>() == null) continue;
            count++;
            if (count >= 2) return true;
        }

        return false;
    }

    public void _doSquish()
    {
        // Squish is optional; it is called every frame while gliding or nudging.
        Squish squash = GetComponent<Squish>();
        if (squash == null) return;
        
        squash.SquishMe();
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves a player character on the combat grid: a step onto a mob attacks it, obstacles hurt, block
/// or slow, and leaving the map flees the combat. The player's turn ends when the step or nudge is
/// done.
/// </summary>
public class CombatPlayerMover : MonoBehaviour
{
    [Header("Set when Object.Instantiate")]
    public CombatHexGridFactory BattlefieldData;
    public ModeSwitcher Mode;
    public InitiativeTracker CombatInitiative;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;
    public CombatStats PlayerStats;
    public Inventory Pack;
    public Transform CombatObstacleParent;

    public AudioSource MoveSound;
    public AudioSource RoughSound;
    public AudioSource BlockedSound;
    public AudioSource DamageSound;
    public AudioSource AttackSound;
    public AudioSource KillSouund;

    private bool _isMoving;
    private bool _isNudging;
    private float _startTime;
    private float _travelDistance;
    private Vector3 _startMarker;
    private Vector3 _destination;
    private Vector2Int _myTargetTile;
    private int _moveEffort;

    private void Update()
    {
        _doMovement();
        _doNudge();
    }

    public static bool IsPlayer(GameObject obj)
    {
        if (obj == null) return false;
        return obj.GetComponent<CombatPlayerMover>() != null;
    }

    /// <summary>
    /// Only active obstacles count, because cleared ones stay in the pool where they last stood.
    /// Returns null when the tile has none.
    /// </summary>
    public static ObstacleProperties GetObstacleAtPosition(Vector2Int target, Transform obstacleParent, CombatHexGridFactory battlefieldData)
    {
        foreach (Transform obstacle in obstacleParent)
        {
            if (!obstacle.gameObject.activeSelf) continue;
            if (battlefieldData.GetTileCoordsAtPosition(obstacle.position) != target) continue;
            return obstacle.GetComponent<ObstacleProperties>();
        }

        return null;
    }

    public static bool IsTargetSpaceBlockedByObstacle(Vector2Int target, Transform obstacleParent, CombatHexGridFactory battlefieldData)
    {
        ObstacleProperties obstacle = GetObstacleAtPosition(target, obstacleParent, battlefieldData);
        return obstacle != null && obstacle.BlocksMovement;
    }

    public static bool IsTargetSpaceHasDamagingObstacle(Vector2Int target, Transform obstacleParent, CombatHexGridFactory battlefieldData)
    {
        ObstacleProperties obstacle = GetObstacleAtPosition(target, obstacleParent, battlefieldData);
        return obstacle != null && obstacle.Damage;
    }

    public static bool IsTargetSpaceHasSlowingObstacle(Vector2Int target, Transform obstacleParent, CombatHexGridFactory battlefieldData)
    {
        ObstacleProperties obstacle = GetObstacleAtPosition(target, obstacleParent, battlefieldData);
        return obstacle != null && obstacle.SlowsMovement;
    }

    /// <summary>
    /// Finds any combatant, player or mob, whose GetMapPosition is the location; the first in child
    /// order wins, and null means the tile is free.
    /// </summary>
    public static CombatStats GetStatsForMobAtLocation(Vector2Int location, Transform mobParent)
    {
        foreach (Transform combatant in mobParent)
        {
            CombatPlayerMover player = combatant.GetComponent<CombatPlayerMover>();
            CombatMobMover mob = combatant.GetComponent<CombatMobMover>();

            bool isPlayerThere = player != null && player.GetMapPosition() == location;
            bool isMobThere = mob != null && mob.GetMapPosition() == location;
            if (isPlayerThere || isMobThere)
            {
                return combatant.GetComponent<CombatStats>();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true when the character waits or starts a step. Attacks, refused steps and fleeing
    /// return false; an attack or refusal nudges toward the tile and ends the turn on the way back.
    /// A step or nudge under way is the turn's action, so a key pressed meanwhile does nothing.
    /// </summary>
    public bool AttemptMove(MoveDirection direction)
    {
        if (_isMoving || _isNudging) return false;

        if (direction == MoveDirection.Wait)
        {
            CombatInitiative.EndTurn();
            return true;
        }

        Vector2Int currentLocation = BattlefieldData.GetTileCoordsAtPosition(transform.position);
        Vector2Int target = WorldPlayerMover.GetAdjacentHexCoordinates(currentLocation, direction);

        // A party member on the tile blocks like a boulder; a mob is attacked instead of entered.
        CombatStats occupant = GetStatsForMobAtLocation(target, transform.parent);
        if (occupant != null)
        {
            if (occupant.GetComponent<CombatMobMover>() == null)
            {
                _refuseMove(target, BlockedSound);
                return false;
            }

            _attack(target, occupant);
            return false;
        }

        // Damage comes before the blocking check, so a cactus hurts and then refuses the step.
        if (IsTargetSpaceHasDamagingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            ObstacleProperties obstacle = GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData);
            CombatAttack.ApplyObstacleDamage(PlayerStats, obstacle, Mode);
            CombatAttack statBoxes = new()
            {
                MobParent = transform.parent, PlayerStatPanel = PlayerCombatPanel, MobStatPanel = MobCombatPanel
            };
            DamageSound.Play();
            statBoxes.UpdateStatBoxes();
        }

        if (IsTargetSpaceBlockedByObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            _refuseMove(target, BlockedSound);
            return false;
        }

        // Fleeing takes the whole party back to the world map, the same way a won combat does.
        if (BattlefieldData.IsLocationOffMap(target))
        {
            MessageHistory.Instance.Record(LogLevel.Combat, $"{gameObject.name} flees combat!");
            Mode.SwitchToWorldMode(true);
            return false;
        }

        int speedCost = 1;
        if (IsTargetSpaceHasSlowingObstacle(target, CombatObstacleParent, BattlefieldData))
        {
            speedCost = GetObstacleAtPosition(target, CombatObstacleParent, BattlefieldData).SlowCost;
        }

        // Effort builds up over refused tries. Example: speed 1 against SlowCost 2 is refused once,
        // then moves on the second try.
        if (GetMovementSpeedTotal() + _moveEffort < speedCost)
        {
            _moveEffort += 1;
            _refuseMove(target, RoughSound);
            return false;
        }

        _moveEffort = 0;

        MoveSound.Play();
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(target);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        // The map position changes at once, before the slide finishes, as the world party's does.
        _myTargetTile = target;
        return true;
    }

    public int GetMovementSpeedTotal()
    {
        return PlayerStats.Speed + Pack.Speed;
    }

    /// <summary>
    /// The tile the character stands on, or is sliding to; StopMovement sets it on deployment.
    /// </summary>
    public Vector2Int GetMapPosition()
    {
        return _myTargetTile;
    }

    /// <summary>
    /// Drops any slide or nudge left over from the last combat, which ended while this character
    /// was inactive, and takes the tile under the transform as the map position.
    /// </summary>
    public void StopMovement()
    {
        _isMoving = false;
        _isNudging = false;
        _myTargetTile = BattlefieldData.GetTileCoordsAtPosition(transform.position);
    }

    private void _attack(Vector2Int target, CombatStats mobStats)
    {
        _nudge(target);
        CombatAttack resolver = new CombatAttack
        {
            AttackerStats = PlayerStats,
            DefenderStats = mobStats,
            MobParent = transform.parent,
            Mode = Mode,
            AttackerInventory = Pack,
            DefenderInventory = mobStats.GetComponent<Inventory>(),
            PlayerStatPanel = PlayerCombatPanel,
            MobStatPanel = MobCombatPanel,
            AttackSound = AttackSound,
            DamageSound = DamageSound,
            KillSound = KillSouund
        };

        resolver.MeleeAttack();
    }

    private void _refuseMove(Vector2Int target, AudioSource sound)
    {
        _isMoving = false;
        _nudge(target);
        sound.Play();
    }

    private void _nudge(Vector2Int destinationCoords)
    {
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = BattlefieldData.GetWorldPosOfTile(destinationCoords);
        // Goes only halfway toward the target tile, then returns.
        _destination = Vector3.Lerp(_startMarker, _destination, 0.5f);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isNudging = true;
    }

    private void _doMovement()
    {
        if (!_isMoving) return;
        if (_travelDistance == 0f) return;

        _doSquish();

        var tuning = GameConfiguration.Instance;
        // Lerp clamps above 1, so the position lands exactly on the destination.
        float travelled = (Time.time - _startTime) * tuning.MobMoveSpeed / _travelDistance;
        transform.position = Vector3.Lerp(_startMarker, _destination, travelled);

        if (transform.position == _destination)
        {
            _isMoving = false;
            CombatInitiative.EndTurn();
        }
    }

    private void _doNudge()
    {
        if (!_isNudging) return;
        if (_travelDistance == 0f) return;

        _doSquish();
        _isMoving = false;

        var tuning = GameConfiguration.Instance;
        // Runs at half the normal speed over half the distance.
        float travelled = (Time.time - _startTime) * (tuning.MobMoveSpeed * 0.5f) / _travelDistance;
        transform.position = Vector3.Lerp(_startMarker, _destination, travelled);

        if (transform.position == _destination)
        {
            // The first arrival turns the trip back toward the start; the turn ends once home.
            if (_destination != _startMarker)
            {
                _destination = _startMarker;
                return;
            }

            _isNudging = false;
            CombatInitiative.EndTurn();
        }
    }

    private void _doSquish()
    {
        Squish squash = GetComponent<Squish>();
        if (squash == null) return;

        squash.SquishMe();
    }
}

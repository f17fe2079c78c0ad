using UnityEngine;

/*
 * Players automove to target screen positions.
 * 
 * Set the WorldData dependency in the Inspector when
 * the PlayerSelectMenu prefab is created via Object.Instantiate.
 * 
 * dependencies:
 *                WorldData
 * 
 */
public class WorldPlayerMover : MonoBehaviour
{
    [Header("Bp Configuration")]
    public int Mobility = 6;

    [Header("Set when Object.Instantiate")]
    public WorldFactory WorldData;

    // Scene dependencies
    [SerializeField] public ModeSwitcher         Mode;
    [SerializeField] public PlayerPartyControl   PartyCtl;
    [SerializeField] public InitiativeTracker    WorldInitiative;
    [SerializeField] public AudioSource          MoveSound;
    [SerializeField] public AudioSource          RoughSound;
    [SerializeField] public AudioSource          BlockedSound;

    [SerializeField] public Fov FovControl;

    // Private variables
    private bool _isMoving = false;
    private bool _isNudging = false;
    private float _startTime;
    private float _travelDistance;
    private Vector3 _startMarker;

    private Vector3 _destination;

    Vector2Int _myTargetTile;

    // how many obstacles we can pass before we need to stop movement
    int _moveEffort = 0;

    // Public
    // tracks actual current board coord
    public Vector2Int CurrentBoardCoord;
    public Vector2Int CurrentChunkCoord;

    // Start is called before the first frame update
    void Start()
    {
        // The view area is drawn once and then placed on the party; _doMovement keeps it
        // following.
        FovControl.DrawViewDistanceFromZero();
        FovControl.transform.position = transform.position;
        // The map position starts on the cell the party was placed on.
        _myTargetTile = CurrentBoardCoord;
    }

    // Update is called once per frame
    void Update()
    {
        _doMovement();
        _doNudge();
    }

    static public bool IsPlayerParty(GameObject obj)
    {
        if (obj == null) return false;
        return obj.GetComponent<WorldPlayerMover>() != null;
    }

    /* 
     * return a Vector2Int board coord that is 1 space over in
     * the specified MoveDirection.
     * 
     * In an odd row, adjacency of x goes up and to the right.
     * In an even row, adjacency of x goes up and to the left.
     */
    static public Vector2Int GetAdjacentHexCoordinates(Vector2Int origin, MoveDirection direction)
    {
        // With origin (3,4), NorthEast gives (3,5) because y is even. With origin (3,5), it gives
        // (4,6).
        Vector2Int otherPos = new Vector2Int(origin.x, origin.y);
        switch (direction)
        {
            case MoveDirection.East:
                otherPos.y++;
                break;
            case MoveDirection.North:
                otherPos.x++;
                break;
            case MoveDirection.NorthEast:
                if ( ! WorldInputControl.IsEven(origin.y) )  otherPos.x++;
                otherPos.y++;
                break;
            case MoveDirection.NorthWest:
                if ( ! WorldInputControl.IsEven(origin.y) )  otherPos.x++;
                otherPos.y--;
                break;
            case MoveDirection.South:
                otherPos.x--;
                break;
            case MoveDirection.SouthEast:
                if ( WorldInputControl.IsEven(origin.y) ) otherPos.x--;
                otherPos.y++;
                break;
            case MoveDirection.SouthWest:
                if ( WorldInputControl.IsEven(origin.y) ) otherPos.x--;
                otherPos.y--;
                break;
            case MoveDirection.West:
                otherPos.y--;
                break;
        }
        return otherPos;
    }

    /* 
     * returns true if the party moves or waits,
     * false if the move is blocked or starts a combat encounter
     */
    public bool AttemptMove(MoveDirection direction)
    {
        // Waiting changes no state and does not end the turn here.
        if (direction == MoveDirection.Wait)
        {
            return true;
        }
        Vector2Int originTile = CurrentBoardCoord;
        Vector2Int destTile = GetAdjacentHexCoordinates(originTile, direction);
        // GetMapPosition reports this tile, so it must be reset to the origin on every refused
        // move.
        _myTargetTile = destTile;
        MessageHistory myLog = MessageHistory.Instance;

        // can not have 2 mobs in the same tile, mobs can't move on top of each other
        if (_isTargetSpaceOccupied(destTile))
        {
            // combat event will occur
            _myTargetTile = originTile;
            _isMoving = false;
            return false;
        }

        if ( ! WorldData.IsCellGenerated(destTile) )
        {
            myLog.Record(LogLevel.Movement, "Can't move there.");
            _myTargetTile = originTile;
            _isMoving = false;
            Nudge(direction);
            BlockedSound.Play();
            return false;
        }
        
        BiomeCellData cell = WorldData.GetCellDataAtBoardCoord(destTile);
        string biomeName = cell.Biome.ToString();
        if ( ! cell.IsWalkable() )
        {
            myLog.Record(LogLevel.Movement, "Movement is blocked by the " + biomeName + ".");
            _myTargetTile = originTile;
            _isMoving = false;
            Nudge(direction);
            BlockedSound.Play();
            return false;
        }

        // Each refused step into costly terrain raises _moveEffort by one until effort plus party
        // speed reaches the cost. With speed 2 and cost 4, the first two tries fail and the third
        // moves.
        if (_moveEffort + _calculatePartySpeed() < cell.MoveCost())
        {
            _moveEffort++;
            myLog.Record(LogLevel.Movement, "Slow movement in the " + biomeName + ".");
            _myTargetTile = originTile;
            _isMoving = false;
            Nudge(direction);
            RoughSound.Play();
            return false;
        }

        _moveEffort = 0;
        MoveSound.Play();
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = WorldData.GetWorldPosOfTile(destTile);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);

        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isMoving = true;
        // The board coordinate changes at once, before the slide finishes, so occupancy checks
        // already see the new tile.
        CurrentBoardCoord = destTile;
        WorldData.LastKnownPcBoardCoord = destTile;
        // This must come before BuildWorldAroundPlayer, which generates and draws around
        // CurrentChunkCoord.
        CurrentChunkCoord = GameBoard.CalcChunkCoordFromCellBoardCoord(CurrentBoardCoord);
        BuildWorldAroundPlayer();
        return true;
    }

    /*
     * All mobs / encounters /shops / etc can be represented
     * as vector2Ints representing their location upon the tile grid
     */
    public Vector2Int GetMapPosition()
    {
        return _myTargetTile;
    }

    /// <summary>
    /// Drops any step or nudge under way and puts the map position, the move effort and the
    /// world's last known party cell on CurrentBoardCoord, as Start does; a load calls it.
    /// </summary>
    public void StopMovement()
    {
        _isMoving = false;
        _isNudging = false;
        _moveEffort = 0;
        _myTargetTile = CurrentBoardCoord;
        WorldData.LastKnownPcBoardCoord = CurrentBoardCoord;
    }

    public void Nudge(MoveDirection direction)
    {
        Vector2Int destTile = GetAdjacentHexCoordinates(CurrentBoardCoord, direction);
        _startTime = Time.time;
        _startMarker = transform.position;
        _destination = WorldData.GetWorldPosOfTile(destTile);
        // A nudge only travels halfway toward the refused tile.
        _destination = Vector3.Lerp(_startMarker, _destination, 0.5f);
        _destination = WorldMobMover.BumpOffOfTilemap(_destination);
        _travelDistance = Vector3.Distance(transform.position, _destination);
        _isNudging = true;
    }

    public void BuildWorldAroundPlayer()
    {
        WorldData.WorldMap.PlayerMoveChunkGeneration(CurrentChunkCoord);
        WorldData.DrawLocalArea(CurrentChunkCoord);
    }

    private int _calculatePartySpeed()
    {
        // With no CombatPlayerMover children this stays 10000, so the terrain cost never holds the
        // party back.
        int lowestSpeed = 10000;
        foreach (Transform child in transform)
        {
            CombatPlayerMover toon = child.GetComponent<CombatPlayerMover>();
            if (toon != null)
            {
                int speed = toon.GetMovementSpeedTotal();
                if (speed < lowestSpeed)
                {
                    lowestSpeed = speed;
                }
            }
        }
        return lowestSpeed;
    }

    // check all other mobs in parent container
    // to see if they are on the target tile
    private bool _isTargetSpaceOccupied(Vector2Int target)
    {
        Transform siblings = transform.parent;
        MessageHistory myLog = MessageHistory.Instance;

        // See if there is any NPC with the same coordinates as
        // the player's target destination.
        foreach (Transform child in siblings)
        {
            WorldMobMover mob = child.GetComponent<WorldMobMover>();
            if( mob != null &&
                mob.GetMapPosition() == target )
            {
                myLog.Record(LogLevel.Combat, "Player attacks!");
                MobPartyFactory mpf = child.GetComponent<MobPartyFactory>();
                BiomeType playerBiome = WorldData.GetBiomeTypeAtMob(transform);
                BiomeType mobBiome = WorldData.GetBiomeTypeAtMob(child);
                Mode.SwitchToCombatMode(PartyCtl, mpf, playerBiome, mobBiome, this.gameObject);
                return true;
            }
        }
        return false;
    }

    private void _doMovement()
    {
        // stop all movement processing if not needed
        if (!_isMoving)
        {
            return;
        }
        // Guards the division below when the start and destination are the same point.
        if (_travelDistance == 0.0f)
        {
            return;
        }

        _doSquish();

        GameConfiguration myConfig = GameConfiguration.Instance;

        float distCovered = ((Time.time - _startTime) * (myConfig.MobMoveSpeed));
        float fractionOfJourney = distCovered / _travelDistance;

        transform.position = Vector3.Lerp(
            _startMarker,
            _destination,
            fractionOfJourney);
        FovControl.transform.position = transform.position;
        
        // Vector3.Lerp clamps the fraction at 1, so the party lands exactly on the destination and
        // the turn ends only then.
        if (transform.position == _destination)
        {
            _isMoving = false;
            WorldInitiative.EndTurn(false);
            return;
        }
    }

    private void _doNudge()
    {
        if (!_isNudging)
        {
            return;
        }
        if (_travelDistance == 0.0f)
        {
            return;
        }

        _doSquish();
        // A nudge overrides any slide still in progress.
        _isMoving = false;

        GameConfiguration myConfig = GameConfiguration.Instance;

        // Nudges run at half the normal move speed.
        float distCovered = ((Time.time - _startTime) * (myConfig.MobMoveSpeed / 2.0f));
        float fractionOfJourney = distCovered / _travelDistance;

        transform.position = Vector3.Lerp(
            _startMarker,
            _destination,
            fractionOfJourney);

        if (transform.position == _destination)
        {
            // On the first arrival the destination turns back to the start point. The next
            // arrival, with both points equal, clears the nudge and ends the turn.
            if (_destination != _startMarker)
            {
                _destination = _startMarker;
            }
            else
            {
                _isNudging = false;
                WorldInitiative.EndTurn(false);
            }
        }
    }

    private void _doSquish()
    {
        Squish sq = GetComponent<Squish>();
        if (sq != null)
        {
            sq.SquishMe();
        }
    }
}

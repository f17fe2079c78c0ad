/*
 * Turns keyboard input on the world map into camera moves, menus and at most one party action per
 * player turn. Each frame, HandleInput pans and zooms the main camera first. CollectInputs then
 * either opens a menu, clears the queue or saves and loads at once, or queues action keys.
 * ProcessCommandQueue runs the oldest queued key only when the player's turn count has moved on.
 * Opening the main, stats or inventory menu disables the component, so Update stops reading keys
 * while it stays disabled. SetPlayerParty has to be called before any party-related key is
 * handled, because those handlers read the party object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WorldInputControl : MonoBehaviour
{
    // Required instances
    [Header("Required instances")]

    public Grid WorldGrid;
    /// <summary>
    /// Used only to look up the biome under the party when it rests.
    /// </summary>
    public WorldFactory WorldData;
    public Tilemap BiomeTilemap;
    public Tilemap DebugTilemap;
    public Transform MobList;
    /// <summary>
    /// Decides whether queued keys may run, and is told to end the turn when the player waits.
    /// </summary>
    public InitiativeTracker InitiativeOrder;
    public ModeSwitcher Mode;
    public MenuControl InventoryMenu;
    public StatDisplay StatPanel;
    public MenuControl MainMenu;
    public GameSave SaveControl;

    // Configuration
    [Header("Configuration")]

    public float WestCamMargin = 100f;
    /// <summary>
    /// Margins in screen pixels. A pan is refused once the party is inside the margin on the side
    /// the pan pushes it toward.
    /// </summary>
    public float EastCamMargin = 100f;
    public float NorthCamMargin = 100f;
    public float SouthCamMargin = 100f;
    /// <summary>
    /// Limits on the orthographic size, where a larger size shows more of the map. The limit is
    /// checked before each step, so the size can pass it by one frame's step. With ZoomMin 1, a
    /// size of 1.02 and a step of 0.05, it becomes 0.97, and further zoom-in is then refused.
    /// </summary>
    public float ZoomMax = 20f;
    public float ZoomMin = 1f;

    // Calculated
    private GameObject   _playerParty;
    /// <summary>
    /// Action keys waiting to run, oldest first. The queue lasts across frames, so keys pressed
    /// during the enemy's turn still run on later player turns, one per turn.
    /// </summary>
    private Queue<KeyCode> _inputQueue = new Queue<KeyCode>();
    /// <summary>
    /// Compared with InitiativeOrder.TurnsComplete so that a second queued key waits for a new turn
    /// instead of running in the same one.
    /// </summary>
    private int _lastTurnNumber = -1;
    private Vector3Int DebugTileCoords;

    // Start is called before the first frame update
    void Start()
    {
        // Availabilize the configuration
        var config = GameConfiguration.Instance;
    }

    // Update is called once per frame
    void Update()
    {
        HandleInput();
    }

    /// <summary>
    /// C# remainder keeps the sign of the dividend: -3 % 2 is -1. So negative odd numbers also give
    /// false, and negative even numbers give true.
    /// </summary>
    public static bool IsEven(int num)
    {
        return (num % 2) == 0;
    }

    /// <summary>
    /// The party's root carries the mover and party control components used here. Its first child
    /// carries the character's stats and inventory.
    /// </summary>
    public void SetPlayerParty(GameObject playerParty)
    {
        _playerParty = playerParty;
        // A new or loaded party starts with the initiative count reset, so no turn is taken yet.
        _lastTurnNumber = -1;
    }

    private void HandleInput()
    {
        // Camera keys use GetKey, so panning and zooming continue while held. Action keys use
        // GetKeyDown and fire once per press.
        MoveCamera();

        // Get inputs
        CollectInputs();
        // A menu opened by a key this frame has disabled input, so the queue waits for it.
        if (enabled) ProcessCommandQueue();
    }

    /// <summary>
    /// Keys are checked in a fixed order. Escape, the clear key and the stats key return at once,
    /// so any other key pressed in the same frame is dropped. Quicksave and quickload do not
    /// return, so movement keys in that frame still queue. Several action keys in one frame queue
    /// in the order checked, north first.
    /// </summary>
    private void CollectInputs()
    {
        var cfg = GameConfiguration.Instance;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            MainMenu.gameObject.SetActive(true);
            MainMenu.DeactivateEscape = false;
            MainMenu.SetupMenu(gameObject, _playerParty, false);
            this.enabled = false;
            return;
        }

        if (Input.GetKeyDown(cfg.ClearCommandQueue))
        {
            _inputQueue.Clear();
            return;
        }

        if (Input.GetKeyDown(cfg.Stats))
        {
            StatPanel.gameObject.SetActive(true);
            // The party's first child is the character whose CombatStats and Inventory the panel
            // shows. A party with no children throws here.
            var pcReference = _playerParty.transform.GetChild(0);
            var pcData = pcReference.GetComponent<CombatStats>();
            var pcInventory = pcReference.GetComponent<Inventory>();
            StatPanel.StatSource = pcData;
            StatPanel.Equipment = pcInventory;
            StatPanel.DrawStats();
            StatPanel.GetComponent<MenuControl>().SetupMenu(gameObject, null, false);
            this.enabled = false;
            return;
        }

        if (Input.GetKeyDown(cfg.Quicksave))
        {
            SaveControl.QuickSave();
        }

        if (Input.GetKeyDown(cfg.Quickload))
        {
            SaveControl.QuickLoad();
        }

        if (Input.GetKeyDown(cfg.MoveNorth))
        {
            _inputQueue.Enqueue(cfg.MoveNorth);
        }

        if (Input.GetKeyDown(cfg.MoveSouth))
        {
            _inputQueue.Enqueue(cfg.MoveSouth);
        }
        if (Input.GetKeyDown(cfg.MoveEast))
        {
            _inputQueue.Enqueue(cfg.MoveEast);
        }
        if (Input.GetKeyDown(cfg.MoveWest))
        {
            _inputQueue.Enqueue(cfg.MoveWest);
        }
        if (Input.GetKeyDown(cfg.MoveNE))
        {
            _inputQueue.Enqueue(cfg.MoveNE);
        }
        if (Input.GetKeyDown(cfg.MoveNW))
        {
            _inputQueue.Enqueue(cfg.MoveNW);
        }
        if (Input.GetKeyDown(cfg.MoveSE))
        {
            _inputQueue.Enqueue(cfg.MoveSE);
        }
        if (Input.GetKeyDown(cfg.MoveSW))
        {
            _inputQueue.Enqueue(cfg.MoveSW);
        }

        if (Input.GetKeyDown(cfg.Wait))
        {
            _inputQueue.Enqueue(cfg.Wait);
        }
        if (Input.GetKeyDown(cfg.Rest))
        {
            _inputQueue.Enqueue(cfg.Rest);
        }
        if (Input.GetKeyDown(cfg.Inventory))
        {
            _inputQueue.Enqueue(cfg.Inventory);
        }
    }

    /// <summary>
    /// Runs at most one command per call, and only on the player's turn after TurnsComplete has
    /// changed. For example, with TurnsComplete at 5 and two moves queued, the first move runs and
    /// 5 is stored. The second move waits until the tracker reports a different count on a player
    /// turn.
    /// </summary>
    private void ProcessCommandQueue()
    {
        // Skip out if there is nothing in the queue
        if (_inputQueue.Count == 0)
        {
            return;
        }

        // Don't process in-world movement if it's the enemy's turn
        if (!InitiativeOrder.IsPlayerTurn)
        {
            return;
        }

        // Do not process multiple keys for the same turn!
        if (InitiativeOrder.TurnsComplete == _lastTurnNumber)
        {
            return;
        }

        // Save these for next time
        _lastTurnNumber = InitiativeOrder.TurnsComplete;

        var cameraControl   = Camera.main.GetComponent<CameraCenter>();
        var playerMover     = _playerParty.GetComponent<WorldPlayerMover>();
        var config          = GameConfiguration.Instance;

        // Wait is only the default value here. It reaches the mover only if none of the eight
        // direction keys matched, and then doCameraMove stays false, so it is never sent.
        MoveDirection       moveDirection       = MoveDirection.Wait;
        var doCameraMove    = false;
        // The turn count is stored before the key is matched. Rest and inventory therefore also
        // use up this turn's slot, although neither ends the turn here.
        var moveCommand     = _inputQueue.Dequeue();



        if (moveCommand == config.MoveNorth)
        {
            moveDirection = MoveDirection.North;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveSouth)
        {
            moveDirection = MoveDirection.South;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveEast)
        {
            moveDirection = MoveDirection.East;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveWest)
        {
            moveDirection = MoveDirection.West;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveNE)
        {
            moveDirection = MoveDirection.NorthEast;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveNW)
        {
            moveDirection = MoveDirection.NorthWest;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveSE)
        {
            moveDirection = MoveDirection.SouthEast;
            doCameraMove = true;
        }
        if (moveCommand == config.MoveSW)
        {
            moveDirection = MoveDirection.SouthWest;
            doCameraMove = true;
        }
        // WorldPlayerMover decides whether the step succeeds. The camera recentres on the party
        // either way.
        if (doCameraMove)
        {
            playerMover.AttemptMove(moveDirection);
            cameraControl.MoveToObject(_playerParty.transform);
        }

        // Waiting skips the party's move and ends its turn directly through the initiative
        // tracker, without going through the mover.
        if (moveCommand == config.Wait)
        {
            cameraControl.MoveToObject(_playerParty.transform);
            InitiativeOrder.EndTurn(false);
        }

        if (moveCommand == config.Rest)
        {
            // Rest mode is set up from the biome under the party.
            var biome = WorldData.GetBiomeTypeAtMob(_playerParty.transform);
            var pc  = _playerParty.GetComponent<PlayerPartyControl>();
            Mode.SwitchToRestMode(pc, biome);
            MessageHistory.Instance.Record("Resting...");
        }

        if (moveCommand == config.Inventory)
        {
            InventoryMenu.gameObject.SetActive(true);
            var pcReference = _playerParty.transform.GetChild(0);
            // The menu gets the character, this object and the party. This component stays
            // disabled from here on.
            InventoryMenu.SetUpInventoryMenu(pcReference, gameObject, _playerParty);
            enabled = false;
        }
    }

    /// <summary>
    /// Each held pan key moves the camera by KeyboardPanSpeed times Time.deltaTime, so speed does
    /// not depend on frame rate. It first stops CameraCenter's own movement. Panning north shifts
    /// the party down the screen, so that pan checks the south margin, and each other direction
    /// checks its opposite edge.
    /// </summary>
    private void MoveCamera()
    {
        var cameraControl = Camera.main.GetComponent<CameraCenter>();
        var cfg = GameConfiguration.Instance;

        if (Input.GetKey(cfg.CameraNorth) && !_isPlayerPartyNearSouthEdge())
        {
            cameraControl.StopMoving();
            var movement = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y + (cfg.KeyboardPanSpeed * Time.deltaTime), Camera.main.transform.position.z);
            Camera.main.transform.position = movement;
        }
        if (Input.GetKey(cfg.CameraSouth) && !_isPlayerPartyNearNorthEdge())
        {
            cameraControl.StopMoving();
            var movement = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y - (cfg.KeyboardPanSpeed * Time.deltaTime), Camera.main.transform.position.z);
            Camera.main.transform.position = movement;
        }
        if (Input.GetKey(cfg.CameraWest) && !_isPlayerPartyNearEastEdge())
        {
            cameraControl.StopMoving();
            var movement = new Vector3(Camera.main.transform.position.x - (cfg.KeyboardPanSpeed * Time.deltaTime), Camera.main.transform.position.y, Camera.main.transform.position.z);
            Camera.main.transform.position = movement;
        }
        if (Input.GetKey(cfg.CameraEast) && !_isPlayerPartyNearWestEdge())
        {
            cameraControl.StopMoving();
            var movement = new Vector3(Camera.main.transform.position.x + (cfg.KeyboardPanSpeed * Time.deltaTime), Camera.main.transform.position.y, Camera.main.transform.position.z);
            Camera.main.transform.position = movement;
        }
        if (Input.GetKey(cfg.ZoomIn))
        {
            if (Camera.main.orthographicSize >= ZoomMin)
            {
                cameraControl.StopMoving();
                Camera.main.orthographicSize = Camera.main.orthographicSize - (cfg.KeyboardZoomSpeed * Time.deltaTime);
            }
        }
        if (Input.GetKey(cfg.ZoomOut))
        {
            if (Camera.main.orthographicSize <= ZoomMax)
            {
                cameraControl.StopMoving();
                Camera.main.orthographicSize = Camera.main.orthographicSize + (cfg.KeyboardZoomSpeed * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// WorldToScreenPoint gives pixels measured from the bottom-left corner. So the west and south
    /// checks compare against the margin directly.
    /// </summary>
    private bool _isPlayerPartyNearWestEdge()
    {
        return (Camera.main.WorldToScreenPoint(_playerParty.transform.position).x <= WestCamMargin);
    }

    private bool _isPlayerPartyNearEastEdge()
    {
        // For example, on a 1920-pixel-wide screen with EastCamMargin 100, the party counts as
        // near the east edge from x 1820.
        return (Camera.main.WorldToScreenPoint(_playerParty.transform.position).x >= Screen.width - EastCamMargin);
    }

    private bool _isPlayerPartyNearNorthEdge()
    {
        return (Camera.main.WorldToScreenPoint(_playerParty.transform.position).y >= Screen.height - NorthCamMargin);
    }

    private bool _isPlayerPartyNearSouthEdge()
    {
        return (Camera.main.WorldToScreenPoint(_playerParty.transform.position).y <= SouthCamMargin);
    }
}

/*
 * Moves the game between world, combat and rest modes. SwitchToCombatMode and SwitchToRestMode
 * autosave, freeze the camera at a closer zoom, build the battlefield, and place the player party
 * and obstacles. They then show the combat layer through _transition, and combat also spawns mobs
 * and starts the initiative queue. While resting, Update polls _restRoutine, which at the deadline
 * either ends the rest through SwitchFromRestMode or starts an ambush in the same arena.
 * SwitchToWorldMode and SwitchFromRestMode undo a switch, using the party stored by an earlier
 * one, while _isAmbushed, _isResting and _mobParty carry state between these calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeSwitcher : MonoBehaviour
{
    [Header("Configure")]
    public int MaxMooks = 3;
    /// <summary>
    /// Compared with a six-sided roll in _restRoutine, where an ambush happens when the roll is at
    /// most this value. The default 5 means 5 chances in 6, any value of 6 or more always ambushes,
    /// and 0 or less never does.
    /// </summary>
    public int EncounterChance = 5;

    [Header("Set on Instance")]
    public GameObject WorldParent;
    public CombatHexGridFactory CombatData;
    public Transform CombatMobParent;
    public Transform CombatObstaclesParent;
    public InitiativeTracker CombatInitiative;
    public InitiativeTracker WorldInitiative;
    public GameObject Campfire;
    public WorldEncounterSpawner EncounterGen;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;
    public MusicController MusicControl;
    public Transform GameOverHolder;
    public WorldInputControl WorldInput;
    public GameSave SaveControl;

    /// <summary>
    /// Party stored by the switch into combat or rest. The switches back read it, so they need it
    /// set.
    /// </summary>
    private PlayerPartyControl _playerParty;
    private GameObject _whoseWorldTurnIsIt;

    /// <summary>
    /// Object holding the current enemy party: the factory's object in normal combat, or the
    /// spawned encounter after an ambush. SwitchToWorldMode destroys it.
    /// </summary>
    private GameObject _mobParty;
    private float _restTime;
    private bool _isResting = false;
    private bool _isAmbushed = false;

    /// <summary>
    /// True from the start of any combat, whether entered through SwitchToCombatMode or an ambush.
    /// It is false during rests and in the world.
    /// </summary>
    public bool IsAmbushed
    {
        get
        {
            return _isAmbushed;
        }
    }

    const float REST_TIME_SEC = 12f;

    void Start()
    {

    }
    void Update()
    {
        _restRoutine();
    }

    public void SwitchToCombatMode(PlayerPartyControl playerParty, MobPartyFactory mobParty, BiomeType playerBiome, BiomeType mobBiome, GameObject whoseTurnIsIt)
    {
        // Autosave Prep
        SaveControl.AutoSave();

        // Zoom Out
        _isAmbushed = true;
        MusicControl.StartCombat();
        _playerParty = playerParty;
        _whoseWorldTurnIsIt = whoseTurnIsIt;
        _mobParty = mobParty.gameObject;

        CameraCenter cc = Camera.main.GetComponent<CameraCenter>();
        cc.StopMoving();
        cc.enabled = false;
        cc.SetLastWorldPosition();
        // Orthographic size 6 is the combat and rest zoom. SetLastWorldPosition stores the world
        // camera spot that the return switches jump back to.
        Camera.main.GetComponent<Camera>().orthographicSize = 6;

        // Assemble parties
        CombatData.BuildBattlefield(mobBiome, playerBiome);

        playerParty.DeployWholePartyToCombat();
        mobParty.SpawnRandomEncounter(MaxMooks);

        // Combat obstacles
        BiomeType obstacleBiome;

        // Integer Random.Range excludes its upper bound, so this rolls 1 to 6 and each biome is
        // chosen with equal odds.
        int biomeRoll = Random.Range(1, 6 + 1);
        bool isPlayerBiome = biomeRoll <= 3;

        if (isPlayerBiome)
        {
            obstacleBiome = playerBiome;
        }
        else
        {
            obstacleBiome = mobBiome;
        }

        _deployObstaclesToCombat(obstacleBiome);

        // The arena is shown only after mobs and obstacles exist. The initiative queue is then
        // rebuilt from every mob under CombatMobParent before the first turn runs.
        _transition(true);

        // Initiative
        CombatInitiative.ClearQueue();
        foreach (Transform mobTransform in CombatMobParent.transform)
        {
            CombatInitiative.Enqueue(mobTransform.gameObject);
        }
        CombatInitiative.OrderTrackerByInitiativeRoll();
        CombatInitiative.RunNextTurn();
    }

    public void SwitchToRestMode(PlayerPartyControl playerParty, BiomeType playerBiome)
    {
        // Autosave Prep
        SaveControl.AutoSave();

        _isAmbushed = false;
        _playerParty = playerParty;
        _whoseWorldTurnIsIt = playerParty.gameObject;
        // A finished fight leaves its turns in the combat queue; a rest takes none until an ambush.
        CombatInitiative.Initialize();

        CameraCenter cc = Camera.main.GetComponent<CameraCenter>();
        cc.StopMoving();
        cc.enabled = false;
        cc.SetLastWorldPosition();
        Camera.main.GetComponent<Camera>().orthographicSize = 6;

        Campfire.transform.position = CombatData.GetHomeSideCenter();
        Campfire.SetActive(true);

        // Generate a combat arena layout with obstacles
        _deployObstaclesToCombat(playerBiome);
        // Here obstacles are placed before the battlefield is built, and both sides use the
        // player's biome.
        CombatData.BuildBattlefield(playerBiome, playerBiome);

        // Move the players into position
        playerParty.DeployWholePartyToRest();

        // Change the scene.
        _transition(true);

        // Start the resting timer.
        // Update polls this deadline in _restRoutine. With Time.time at 100 the rest ends at 112.
        _restTime = Time.time + REST_TIME_SEC; // Add the duration to the time resting begins.
        _isResting = true;

        // Music changes
        MusicControl.StartRestMusic();
        // _deployObstaclesToCombat begins by deactivating every child of CombatObstaclesParent,
        // including any campfire obstacle there, so that one is switched back on after deployment.
        _getCampfire().SetActive(true);
    }

    public void SwitchToWorldMode(bool isCombatWin = true)
    {
        if (isCombatWin)
        {
            MusicControl.EndCombatWin();
        } else
        {
            MusicControl.EndCombatDeath();
        }

        _isAmbushed = false;
        // Relocate Characters
        _playerParty.RecallWholeParty();

        _transition(false);

        // Zoom back
        CameraCenter cc = Camera.main.GetComponent<CameraCenter>();
        cc.enabled = true;
        cc.JumpToLastWorldPosition();

        // Destroy combat enities.
        foreach (Transform child in CombatMobParent)
        {
            // Destroy only takes effect after the current frame, so deactivating first takes each
            // mob out of play at once.
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        _mobParty?.SetActive(false);
        Destroy(_mobParty);

        // Obstacles are only deactivated, not destroyed, and _getNextObstacleObj reuses those
        // inactive children for the next arena.
        _clearObstacleLayer();

        WorldInitiative.EndTurn(false);
    }

    public void SwitchFromRestMode()
    {
        _isAmbushed = false;
        // Heal Chacraters
        _playerParty.HealWholeParty(1);

        // Relocate Characters
        _playerParty.RecallWholeParty();

        _transition(false);

        // Zoom back
        CameraCenter cc = Camera.main.GetComponent<CameraCenter>();
        cc.enabled = true;
        cc.JumpToLastWorldPosition();

        // Destroy combat enities.
        foreach (Transform child in CombatMobParent)
        {
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }

        _clearObstacleLayer();

        WorldInitiative.EndTurn(false);
        _isResting = false;
    }

    private void _transition(bool toCombat)
    {
        // The stat panels are refreshed after they are shown when entering, and before they are
        // hidden when leaving.
        CombatAttack statBoxes = new CombatAttack
        {
            PlayerStatPanel = PlayerCombatPanel,
            MobStatPanel = MobCombatPanel,
            MobParent = CombatMobParent
        };


        if (toCombat)
        {
            WorldParent.SetActive(false);
            CombatData.gameObject.SetActive(true);
            PlayerCombatPanel.transform.parent.gameObject.SetActive(true);
            MobCombatPanel.transform.parent.gameObject.SetActive(true);
            statBoxes.UpdateStatBoxes();
        } else
        {
            statBoxes.UpdateStatBoxes();
            WorldParent.SetActive(true);
            CombatData.gameObject.SetActive(false);
            PlayerCombatPanel.transform.parent.gameObject.SetActive(false);
            MobCombatPanel.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Polled every frame; it does nothing until SwitchToRestMode has set _isResting and the
    /// deadline has passed. It then resolves the rest exactly once, because the flag is cleared
    /// before anything else.
    /// </summary>
    private void _restRoutine()
    {
        // Early Return
        //  if the timer is inactive return
        if (!_isResting)
        {
            return;
        }

        //  or if the timer hasn't hit 12 seconds yet return.
        if (Time.time < _restTime)
        {
            return;
        }

        // Timer Over.
        _isResting = false;
        MusicControl.StartSilence();

        // Integer Random.Range excludes its upper bound, so this is a 1 to 6 roll checked against
        // EncounterChance.
        int ambushRoll = Random.Range(1, 6 + 1);
        bool isAmbush = ambushRoll <= EncounterChance;

        if (!isAmbush)
        {
            // Normal Rest
            SwitchFromRestMode();
        } else
        {
            // Ambushed
            _isAmbushed = true;
            // No battlefield build or _transition happens on this path. The arena, obstacles and
            // combat layer from the rest stay in place, and only mobs and turn order are added.
            MessageHistory.Instance.Record(LogLevel.Combat, "Ambush!");
            MusicControl.StartCombat();
            // get and setup the next enemy party
            _mobParty = EncounterGen.GetEncounter();
            // The encounter's factory is wired to this arena's grid, parents, panels, sounds and
            // switcher before spawning, because SpawnRandomEncounter places mobs on CombatData
            // under CombatMobParent.
            MobPartyFactory mobLogic = _mobParty.GetComponent<MobPartyFactory>();
            mobLogic.AttackHitSound = EncounterGen.AttackHitSound;
            mobLogic.AttackSwingSound = EncounterGen.AttackSwingSound;
            mobLogic.BattlefieldData = CombatData;
            mobLogic.BattlefieldMobParent = CombatMobParent;
            mobLogic.BlockedSound = EncounterGen.BlockedSound;
            mobLogic.CombatInitiativeOrder = CombatInitiative;
            mobLogic.CombatObstacleParent = CombatObstaclesParent;
            mobLogic.KillSound = EncounterGen.KillSound;
            mobLogic.MobCombatPanel = MobCombatPanel;
            mobLogic.Mode = this;
            mobLogic.MoveSound = EncounterGen.MoveSound;
            mobLogic.PlayerCombatPanel = PlayerCombatPanel;
            mobLogic.RoughSound = EncounterGen.RoughSound;
            mobLogic.SpawnRandomEncounter(MaxMooks);
            // setup initiative
            CombatInitiative.ClearQueue();

            foreach (Transform mobTransform in CombatMobParent.transform)
            {
                CombatInitiative.Enqueue(mobTransform.gameObject);
            }
            CombatInitiative.OrderTrackerByInitiativeRoll();
            // prevent premature animations on turn one
            _mobParty.SetActive(false);
            CombatAttack statBoxes = new CombatAttack
            {
                PlayerStatPanel = PlayerCombatPanel,
                MobStatPanel = MobCombatPanel,
                MobParent = CombatMobParent
            };
            statBoxes.UpdateStatBoxes();
            CombatInitiative.RunNextTurn();
        }
    }

    private void _clearObstacleLayer()
    {
        foreach (Transform child in CombatObstaclesParent)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plains and Sea get no obstacles, Desert and Peaks get 1 to 8, and every other biome gets
    /// 4 to 16.
    /// </summary>
    private void _deployObstaclesToCombat(BiomeType biome)
    {
        _clearObstacleLayer();

        int obstacleCount = 0;

        bool hasNoObstacles = biome == BiomeType.Plains || biome == BiomeType.Sea;
        bool hasFewObstacles = biome == BiomeType.Desert || biome == BiomeType.Peaks;

        if (hasNoObstacles)
        {
            obstacleCount = 0;
        }
        else if (hasFewObstacles)
        {
            // Integer Random.Range excludes the upper bound, so these give 1 to 8 and 4 to 16
            // obstacles.
            obstacleCount = Random.Range(1, 8 + 1);
        }
        else
        {
            obstacleCount = Random.Range(4, 16 + 1);
        }

        for (int i = 0; i < obstacleCount; i++)
        {
            ObstacleProperties obj = _getNextObstacleObj();

            // When no inactive non-campfire obstacle is left, deployment stops early with fewer
            // obstacles than rolled.
            if (obj == null)
            {
                return;
            }

            obj.gameObject.SetActive(true);

            obj.DeployAsRandom(biome);
        }
    }

    /// <summary>
    /// Returns the first inactive child that has ObstacleProperties and is not the campfire, or
    /// null when none is left.
    /// </summary>
    private ObstacleProperties _getNextObstacleObj()
    {
        foreach (Transform child in CombatObstaclesParent)
        {
            if (!child.gameObject.activeSelf)
            {
                ObstacleProperties prop = child.GetComponent<ObstacleProperties>();
                if (prop != null)
                {
                    if (!prop.IsCampfire)
                    {
                        return prop;
                    }
                }
            }
        }
        return null;
    }

    private GameObject _getCampfire()
    {
        foreach (Transform child in CombatObstaclesParent)
        {
            ObstacleProperties prop = child.GetComponent<ObstacleProperties>();
            if (prop != null)
            {
                if (prop.IsCampfire)
                {
                    return prop.gameObject;
                }
            }
        }
        // With no campfire child under CombatObstaclesParent this throws, so SwitchToRestMode
        // stops at that point.
        throw new UnityException("Could not find campfire");
    }
}

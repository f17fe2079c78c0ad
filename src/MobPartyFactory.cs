using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds enemy parties on the combat battlefield from prefab blueprints and hands every spawned
/// mob the shared battlefield, initiative, UI panels and sounds it needs.
/// </summary>
public class MobPartyFactory : MonoBehaviour
{
    public GameObject BossBp;
    public List<GameObject> MookBpList;
    public InitiativeTracker CombatInitiativeOrder;
    public CombatHexGridFactory BattlefieldData;
    public Transform BattlefieldMobParent;
    public Transform CombatObstacleParent;
    public ModeSwitcher Mode;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;
    public AudioSource MoveSound;
    public AudioSource RoughSound;
    public AudioSource AttackSwingSound;
    public AudioSource AttackHitSound;
    public AudioSource KillSound;
    public AudioSource BlockedSound;
    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// A boss is always attempted first, then 0 to maxMooks mooks, since Random.Range with ints
    /// excludes the upper bound. With maxMooks 3 the roll is 0..3.
    /// </summary>
    public void SpawnRandomEncounter(int maxMooks)
    {
        SpawnBoss();

        int mookCount = Random.Range(0, maxMooks + 1);

        for (int i = 0; i < mookCount; i++)
        {
            SpawnRandomMook();
        }
    }

    public void SpawnBoss()
    {
        SpawnMob(BossBp);
    }

    /// <summary>
    /// Does nothing when the mook list is empty, so an encounter can be a lone boss.
    /// </summary>
    public void SpawnRandomMook()
    {
        if (MookBpList.Count == 0)
        {
            return;
        }

        int mookIndex = Random.Range(0, MookBpList.Count);
        GameObject mook = MookBpList[mookIndex];
        SpawnMob(mook);
    }

    /// <summary>
    /// Spawning is skipped silently when no free tile turns up within the attempt limit, so an
    /// encounter may have fewer mobs than were rolled.
    /// </summary>
    public void SpawnMob(GameObject blueprint)
    {
        bool isSearchOk = false;
        // get map info
        Vector2Int mapLocation = _getRandomMapLocation(out isSearchOk);

        if (!isSearchOk)
        {
            // skip spawn if no location is available
            return;
        }

        // create instance
        GameObject Mob = GameObject.Instantiate(blueprint);
        // get position

        Vector3 spawnPos = BattlefieldData.GetWorldPosOfTile(mapLocation);
        // Pulls the mob slightly toward the camera on z so it draws in front of the tiles.
        spawnPos.z = -0.1f;
        // configure stats
        // add to party

        Mob.name = blueprint.name;
        Mob.transform.parent = BattlefieldMobParent;
        Mob.transform.position = spawnPos;
        // The blueprint must carry CombatMobMover, CombatStats and CombatMobAI, or the
        // GetComponent results are null and the assignments below throw.
        CombatMobMover mover = Mob.GetComponent<CombatMobMover>();
        mover.BattlefieldData = BattlefieldData;
        mover.TakeMapPositionFromTransform();
        mover.Mode = Mode;
        mover.CombatInitiative = CombatInitiativeOrder;
        mover.PlayerCombatPanel = PlayerCombatPanel;
        mover.MobCombatPanel = MobCombatPanel;
        mover.CombatObstacleParent = CombatObstacleParent;
        mover.MoveSound = MoveSound;
        mover.RoughSound = RoughSound;
        mover.AttackSound = AttackSwingSound;
        mover.HitSound = AttackHitSound;
        mover.KillSound = KillSound;

        CombatStats stats = Mob.GetComponent<CombatStats>();
        mover.Stats = stats;
        // HP and initiative are rolled here, before ModeSwitcher enqueues the mobs and sorts by
        // initiative.
        stats.RollStartingHp();
        stats.RollInitiative();

        CombatMobAI ai = Mob.GetComponent<CombatMobAI>();
        ai.BattlegroundData = BattlefieldData;
        ai.CombatMoveEngine = mover;
        ai.Mode = Mode;
        ai.Stats = stats;
        ai.PlayerCombatPanel = PlayerCombatPanel;
        ai.MobCombatPanel = MobCombatPanel;
        ai.CombatObstacleParent = CombatObstacleParent;
        ai.AttackSound = AttackSwingSound;
        ai.DamageSound = AttackHitSound;
        ai.KillSound = KillSound;
    }

    /// <summary>
    /// Picks a random free tile in the enemy's part of the field. isOk is false when every attempt
    /// lands on a tile a combatant or an obstacle already holds.
    /// </summary>
    private Vector2Int _getRandomMapLocation(out bool isOk)
    {
        if (BattlefieldData == null)
        {
            Debug.LogError("Battlefield data is null");
        }

        // x carries the battlefield height and y the width, so the x range below runs along the
        // height.
        Vector2Int battlefieldSize = new Vector2Int(BattlefieldData.BattlefieldHeight, BattlefieldData.BattlefieldWidth);

        GameConfiguration gc = GameConfiguration.Instance;

        // add 1 to min because we can't spawn on the back-most row of the battlefield
        int minY = 1; 
        // subtract 1 off the max because we can't spawn on the front-most row of the battlefield
        int maxY = battlefieldSize.y - 1;
        // subtract an additional 1 off the max because we can't spawn on the row where the player is
        int maxX = battlefieldSize.x - 2;
        // spawn mobs only on the far third of the battlefield
        int farThird = (int)(battlefieldSize.x / 3f);
        // With a height of 12, farThird is 4 and spawnStartX is 9, and maxX is 10, so x is drawn
        // from 9..10.
        int spawnStartX = battlefieldSize.x - farThird + 1;

        for (int i = 0; i < gc.MaxMobMoveAttempts; i++)
        {
            int x = Random.Range(spawnStartX, maxX + 1);
            int y = Random.Range(minY, maxY);
            Vector2Int testLocation = new Vector2Int(x, y);

            if (CombatPlayerMover.GetStatsForMobAtLocation(testLocation, BattlefieldMobParent) == null
                && CombatPlayerMover.GetObstacleAtPosition(testLocation, CombatObstacleParent, BattlefieldData) == null)
            {
                isOk = true;
                return testLocation;
            }
        }

        isOk = false;
        return Vector2Int.zero;
    }
}

/*
 * Keeps a party's members as children of the party object, inactive while in reserve, and moves
 * them between the party and the battlefield. The first member added becomes leader, and the party
 * takes on the leader's sprite. Deploying places each member on a free random tile in a band of
 * low x, reparents it under BattlefieldMobParent and activates it. Recalling puts members back
 * under the party and deactivates them. A tile counts as taken when a child of the mob or obstacle
 * parent stands on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerPartyControl : MonoBehaviour
{
    public InitiativeTracker CombatInitiativeOrder;
    public CombatHexGridFactory BattlefieldData;
    public Transform BattlefieldMobParent;
    public Transform CombatObstacleParent;
    

    /// <summary>
    /// _partyLeader is one of the members, or null after ClearPartyLeader. PartyList is created on
    /// first use by AddPartyMember or ResetPartyList.
    /// </summary>
    private GameObject _partyLeader;
    private List<GameObject> PartyList;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// A member becomes leader only when there is no leader yet; otherwise it just joins the list.
    /// Every member is parented under the party and deactivated.
    /// </summary>
    public void AddPartyMember(GameObject partyMember)
    {
        if (_partyLeader == null)
        {
            SetPartyLeader(partyMember);
        } else
        {
            Debug.Log("Party leader is not null");
        }
        if (PartyList == null)
        {
            PartyList = new List<GameObject>();
        }
        PartyList.Add(partyMember);
        partyMember.transform.SetParent(transform);
        partyMember.SetActive(false);
    }

    public void DeployWholePartyToCombat()
    {
        // Members are placed one at a time, and each moves under BattlefieldMobParent, so later
        // members treat tiles taken by earlier ones as occupied.
        foreach(GameObject partyMember in PartyList)
        {
            _deployMemberRandomly(partyMember);
        }
    }

    public void DeployWholePartyToRest()
    {
        foreach (GameObject partyMember in PartyList)
        {
            _deployMemberRandomly(partyMember);
            // Asleep is added to every member, whether or not a tile was found for it;
            // RecallWholeParty removes it by name.
            partyMember.GetComponent<CombatStats>().AddCondition(AspectFactory.CreateAsleepCondition());
        }
    }

    /// <summary>
    /// If the leader was cleared, the first recalled member becomes leader.
    /// </summary>
    public void RecallWholeParty()
    {
        foreach(GameObject partyMember in PartyList)
        {
            _recallPartyMember(partyMember);
            partyMember.GetComponent<CombatStats>().RemoveCondition("Asleep");
        }
    }

    /// <summary>
    /// Heals a share of each member's AccumulatedWounds, rounded to an int. A single wound is
    /// cleared outright, since a small percent would round its heal down to 0. For example, 4
    /// wounds at 0.25 heal 1, leaving 3.
    /// </summary>
    public void HealWholeParty(float percent)
    {
        foreach (GameObject partyMember in PartyList)
        {
            CombatStats stats = partyMember.GetComponent<CombatStats>();
            if (stats.AccumulatedWounds == 1)
            {
                stats.AccumulatedWounds = 0;
            }
            int healAmount = Mathf.RoundToInt(stats.AccumulatedWounds * percent);
            stats.AccumulatedWounds -= healAmount;
        }
    }

    public void SetPartyLeader(GameObject newLeader)
    {
        _partyLeader = newLeader;
        UpdatePartySprite();
    }

    public GameObject GetPartyLeader()
    {
        return _partyLeader;
    }

    public void ClearPartyLeader()
    {
        _partyLeader = null;
    }

    public bool IsPartyLeader(GameObject character)
    {
        return character == _partyLeader;
    }

    /// <summary>
    /// Needs a leader with a SpriteRenderer. The sprite is copied once, so a later change to the
    /// leader's sprite shows only after this runs again.
    /// </summary>
    public void UpdatePartySprite()
    {
        Sprite partyLeaderSprite = _partyLeader.GetComponent<SpriteRenderer>().sprite;
        GetComponent<SpriteRenderer>().sprite = partyLeaderSprite;
    }

    /// <summary>
    /// Empties only the list; the leader and the members' parents and active state stay as they
    /// are.
    /// </summary>
    public void ResetPartyList()
    {
        if (PartyList == null)
        {
            PartyList = new List<GameObject>();
        } else
        {
            PartyList.Clear();
        }
    }

    private void _recallPartyMember(GameObject member)
    {
        if (_partyLeader == null)
        {
            SetPartyLeader(member);
        }
        member.transform.SetParent(transform);
        member.SetActive(false);
    }

    /// <summary>
    /// If no free tile is found, the member is left where it was. Otherwise it gets the tile's
    /// world position with z fixed at -0.1, its movement is stopped and it receives the obstacle
    /// parent. Initiative is rolled only once the member is active.
    /// </summary>
    private void _deployMemberRandomly(GameObject partyMember)
    {
        bool isValidLocationFound = false;
        Vector2Int position = _getRandomMapLocation(out isValidLocationFound);
        if (!isValidLocationFound)
        {
            Debug.LogWarning("Could not find space to deploy party member!");
            return;
        }

        partyMember.transform.SetParent(BattlefieldMobParent);
        Vector3 newPos = BattlefieldData.GetWorldPosOfTile(position);
        newPos.z = -0.1f;
        partyMember.transform.position = newPos;
        CombatPlayerMover mover = partyMember.GetComponent<CombatPlayerMover>();
        mover.StopMovement();
        mover.CombatObstacleParent = CombatObstacleParent;
        partyMember.SetActive(true);
        partyMember.GetComponent<CombatStats>().RollInitiative();
    }

    /// <summary>
    /// GameConfiguration's MaxMobMoveAttempts caps the number of random picks.
    /// </summary>
    private Vector2Int _getRandomMapLocation(out bool isOk)
    {

        // battlefieldSize.x holds BattlefieldHeight and battlefieldSize.y holds BattlefieldWidth.
        Vector2Int battlefieldSize = new Vector2Int(BattlefieldData.BattlefieldHeight, BattlefieldData.BattlefieldWidth);
        GameConfiguration settings = GameConfiguration.Instance;
        int yMin = 1;
        int yMax = battlefieldSize.y - 1;
        int spawnZoneWidth = (int)(battlefieldSize.x / 3f);
        int xMin = 1;
        // Spawns in x from 1 to a third of battlefieldSize.x, and y from 1 to battlefieldSize.y - 1.
        // For battlefieldSize.x = 12 that gives x 1..4. After MaxMobMoveAttempts occupied picks,
        // isOk is false and zero is returned.
        for (int i = 0; i < settings.MaxMobMoveAttempts; i++)
        {
            int randomX = Random.Range(xMin, spawnZoneWidth + 1);            
            int randomY = Random.Range(yMin, yMax + 1);
            Vector2Int tileCoords = new Vector2Int(randomX, randomY);
            if (!_isTileOccupied(tileCoords))
            {
                isOk = true;
                return tileCoords;
            }

        }
        Debug.Log("cannot find spot for character");
        isOk = false;
        return Vector2Int.zero;
    }

    private bool _isTileOccupied(Vector2Int tile)
    {
        return _isTileOccupiedByMob(tile) || _isTileOccupiedByObstacle(tile);
    }

    private bool _isTileOccupiedByMob(Vector2Int tile)
    {
        return _searchParentForOccupied(tile, BattlefieldMobParent);
    }

    private bool _isTileOccupiedByObstacle(Vector2Int tile)
    {
        return _searchParentForOccupied(tile, CombatObstacleParent);
    }

    /// <summary>
    /// Compares the tile under each direct child's world position with the given tile.
    /// Grandchildren are not checked, and an empty parent yields false.
    /// </summary>
    private bool _searchParentForOccupied(Vector2Int tile, Transform parent)
    {
        foreach (Transform child in parent)
        {
            Vector3 pos = child.position;
            Vector2Int childTile = BattlefieldData.GetTileCoordsAtPosition(pos);
            if (childTile == tile)
            {
                return true;
            }
        }
        return false;
    }
}

/*
 * GetPlayerParty scans only the direct children of this object, in hierarchy order, and returns
 * the first one carrying PlayerPartyControl, or null if none does. GetPartyLeader builds on it and
 * returns null when no party is found. ChangePartyLeaderName renames the leader's GameObject, so a
 * party must exist.
 */
using UnityEngine;

public class MobListControl : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public Transform GetPlayerParty()
    {
        foreach (Transform mob in this.transform)
        {
            PlayerPartyControl partyControl = mob.GetComponent<PlayerPartyControl>();

            if (partyControl != null)
            {
                return mob;
            }
        }

        return null;
    }

    public Transform GetPartyLeader()
    {
        Transform partyTransform = GetPlayerParty();

        if (partyTransform == null)
        {
            return null;
        }

        // Repeats the component check that GetPlayerParty already did on this child.
        PlayerPartyControl playerParty = partyTransform.GetComponent<PlayerPartyControl>();

        if (playerParty == null)
        {
            return null;
        }

        return playerParty.GetPartyLeader().transform;
    }

    public void ChangePartyLeaderName(string newName)
    {
        GameObject leader = GetPartyLeader().gameObject;
        leader.name = newName;
    }
}

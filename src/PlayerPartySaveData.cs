/*
 * Holds a world-map party's saved state: its position, its members' Ids, and the mover's board and
 * chunk coordinates. Deserialize writes these back onto an existing party object, rebuilds the
 * world around it, and moves the FOV and the main camera onto it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerPartySaveData
{
    public Vector3 Position;
    public List<string> PartyMemberIdList;
    public Vector2Int CurrentBoardCoord;
    public Vector2Int CurrentChunkCoord;

    public void Serialize(GameObject partyObj)
    {
        Position = partyObj.transform.position;
        PartyMemberIdList = new List<string>();
        // Only children with CombatStats are recorded, so members deployed to the battlefield, no
        // longer children of the party, are left out.
        foreach(Transform child in partyObj.transform)
        {
            CombatStats stats = child.GetComponent<CombatStats>();
            if (stats != null)
            {
                PartyMemberIdList.Add(stats.Id);
            }
        }
        WorldPlayerMover mover = partyObj.GetComponent<WorldPlayerMover>();
        CurrentBoardCoord = mover.CurrentBoardCoord;
        CurrentChunkCoord = mover.CurrentChunkCoord;
        
    }

    public void Deserialize(GameObject partyObj)
    {
        partyObj.transform.position = Position;
        WorldPlayerMover mover = partyObj.GetComponent<WorldPlayerMover>();
        mover.CurrentBoardCoord = CurrentBoardCoord;
        mover.CurrentChunkCoord = CurrentChunkCoord;
        mover.StopMovement();
        mover.BuildWorldAroundPlayer();
        mover.FovControl.transform.position = Position;
        // Only x and y follow the party; the camera keeps its own z.
        Camera.main.transform.position = new Vector3(Position.x, Position.y, Camera.main.transform.position.z);
    }
}

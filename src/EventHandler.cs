/*
 * Keeps a list of the lobby's active players keyed by guid and shows Lady events as text. Each
 * method reads the lobby through UILobby.instance. The text goes out through RpcShowEvent to the
 * object named "EventText".
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the table's events on the server and tells every player in the main scene's event text.
/// </summary>
public class EventHandler : NetworkBehaviour
{
    public List<EventPlayerInfo> playerList = new List<EventPlayerInfo>();

    /// <summary>
    /// Follows the lobby's active players, matched by guid, so a returning player keeps its entry.
    /// </summary>
    [Server]
    public void UpdatePlayerList()
    {
        List<PlayerData> players = UILobby.instance.getPlayerList().Where(p => p.isActive).ToList();
        // Entries whose guid has no active player left are dropped, so a leaving player disappears
        // from the list.
        playerList.RemoveAll(info => !players.Any(p => p.guid == info.guid));
        foreach (PlayerData player in players)
        {
            // A known guid keeps its place in the list and takes the new name and id, so a player
            // who rejoins is not moved to the end.
            int index = playerList.FindIndex(info => info.guid == player.guid);
            if (index < 0)
            {
                playerList.Add(new EventPlayerInfo { playerName = player.playerName, playerId = player.playerId, guid = player.guid });
                continue;
            }
            EventPlayerInfo entry = playerList[index];
            entry.playerName = player.playerName;
            entry.playerId = player.playerId;
            // The entry is written back, so the change reaches the list even if EventPlayerInfo is
            // a value type.
            playerList[index] = entry;
        }
    }

    [Server]
    public void NewLady()
    {
        // Ladies are joined with "and", giving for example "The Lady is now Bob and Cat".
        var ladies = UILobby.instance.getPlayerList().Where(p => p.isLady).Select(p => p.playerName);
        RpcShowEvent("The Lady is now " + string.Join(" and ", ladies));
    }

    [Server]
    public void SplitTheLadies(string firstCard, string secondCard)
    {
        RpcShowEvent("Split the Ladies: " + firstCard + " and " + secondCard + " are to be handed out");
    }

    [Server]
    public void LadySplitDone(uint firstLadyId, uint secondLadyId)
    {
        RpcShowEvent("The Ladies are " + UILobby.instance.getPlayerByPlayerId(firstLadyId).playerName
            + " and " + UILobby.instance.getPlayerByPlayerId(secondLadyId).playerName);
    }

    [ClientRpc]
    void RpcShowEvent(string text)
    {
        GameObject.Find("EventText").GetComponent<Text>().text = text;
    }
}

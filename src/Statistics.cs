/*
 * Builds one record per player from the lobby's list at call time, each holding an interaction
 * with every other player; a new call replaces all records. Three players give three records of
 * two interactions each.
 */
using System.Collections.Generic;
using Mirror;

/// <summary>
/// Keeps each player's stats for the end of the game.
/// </summary>
public class Statistics : NetworkBehaviour
{
    public List<PlayerStats> playerStats;

    [Server]
    public void InitializeStatistics()
    {
        List<PlayerData> players = UILobby.instance.getPlayerList();
        playerStats = new List<PlayerStats>();
        foreach (PlayerData player in players)
        {
            var stats = new PlayerStats
            {
                playerName = player.playerName,
                playerId = player.playerId,
                interactions = new List<Interaction>()
            };
            foreach (PlayerData other in players)
            {
                // Players are matched by playerId, so only the player's own entry is skipped.
                if (other.playerId != player.playerId)
                {
                    stats.interactions.Add(new Interaction { playerId = player.playerId, enemyId = other.playerId });
                }
            }
            playerStats.Add(stats);
        }
    }
}

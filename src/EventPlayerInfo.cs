using UnityEngine.UI;
using Mirror;
using UnityEngine;

/// <summary>
/// Represents a player's voting data for an event
/// </summary>
public struct EventPlayerInfo
{
    public string playerName;
    public uint playerId;
    public string guid;
    /// <summary>
    /// Setting this on a copy of the struct leaves the stored entry unchanged.
    /// </summary>
    public bool completed; // Has the player voted?
    public string suit; // card suit
    /// <summary>
    /// Reads as 0 until assigned, since it is a uint.
    /// </summary>
    public uint targetPlayer; // The player who is targeted by the event (player ID)
    public int votesReceived;     // Votes this player has received for a 'most votes' event
    public bool agreed;           // Whether this player has agreed to the event (for 'agree' type events)
}

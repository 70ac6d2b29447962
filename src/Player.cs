using Mirror;
using UnityEngine;

/// <summary>
/// As a struct, any copy taken from a list or dictionary is separate, so edits must be written back
/// to the collection to take effect.
/// </summary>
public struct PlayerData
{
    public string playerName;
    public uint playerId;
    public bool isReady;
    public Vector3 playerPos;
    public string placeholderQ; //placeholder variables in case I want to add more stats
    public string placeholder8;
    public bool isLady;
    public bool isActive;
    public string guid;
    public int portraitNumber;
}

/// <summary>
/// PlayerStats includes tracking: 
/// - votesReceived: Number of votes received from players.
/// - nemesis: The player ID of the person who voted for this player.
/// - target: The player ID of the person this player voted for.
/// </summary>
public struct PlayerStats //bigger than PlayerData, designed for stats storage
{
    public string playerName;
    public string title;
    public uint playerId;
    /// <summary>
    /// Nothing here ties totalDrinks to drinksGiven or drinksReceived, so each must be updated on
    /// its own.
    /// </summary>
    public int totalDrinks;
    public int drinksGiven;
    public int drinksReceived;
    public int drinksAsLady;
    public int roundsAsLady;
    public int rulesBroken;
    public int timesSnitched;
    public int votesReceived; // Total votes received
    /// <summary>
    /// Being uint, unset ids read as 0 rather than as no player.
    /// </summary>
    public uint nemesis; // Playerid of the person who voted for this player
    public uint target; // Playerid of the person this player voted for
    /// <summary>
    /// Copying a PlayerStats copies only this reference, so all copies share one list. It is null
    /// until assigned.
    /// </summary>
    public System.Collections.Generic.List<Interaction> interactions; // Detailed per-player interactions for post-game analysis
    public uint mostVotesFrom; // Playerid of the player who voted for this player most frequently
    public uint mostDrinksFrom; // Playerid of the player who gave this player the most drinks
    public uint mostVotesTo; // Playerid of the player this player voted for most frequently
    public uint mostDrinksTo; // Playerid of the player this player gave the most drinks to
}

/// <summary>
/// Represents an interaction between two players
/// </summary>
public struct Interaction
{
    public uint playerId;
    public uint enemyId;
    public int votesReceived;
    public int votesGiven;
    public int drinksReceived;
    public int drinksGiven;
}

/*
 * Runs the lobby through a fixed script on one in-process host and prints, after each step, only
 * what changed. Show rebuilds a snapshot of the table: players, name labels, panels, spawned
 * objects and Queen positions. It prints the lines that were not in the previous snapshot, which
 * it keeps in shown, so each printout depends on every step before it. The steps call UILobby
 * directly, or through a player's PlayerManager or connection. They must run in this order,
 * because later steps read the guids, Ladies and spawned objects that earlier ones set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

// The example host: builds the main scene, starts the host with the players named on the command line
// (the first is the host's own) and plays each job of the lobby once, printing the table after each step.
string[] names = args.Length > 0 ? args : new[] { "Ann", "Bob", "Cat" };
// Fewer than two names would leave names[1] and Connection(1) without a player, and more than six
// would index past the six lobby cards that Show reads as table.cards[i].
if (names.Length < 2 || names.Length > 6)
{
    Console.WriteLine("usage: dotnet run --project example -- NAME NAME [NAME ...] (2 to 6 names)");
    // A nonzero exit code reports the bad argument count to the shell.
    return 1;
}

Table table = Table.Build();
UILobby lobby = table.lobby;
// The last seat is the one that leaves and rejoins; with two names it is also names[1].
int last = names.Length - 1;

// This holds the previous snapshot; it starts empty, so the first Show prints every line.
List<string> shown = new List<string>();
// FindObjectOfType sees only active objects, and the EventHandler prefab stays inactive until it
// is spawned, so this is called only after StartGame.
string EventList() => string.Join(", ", GameObject.FindObjectOfType<EventHandler>().playerList.Select(p => p.playerName + " #" + p.playerId));

// Prints the step and each line of the table that it changed.
void Show(string step)
{
    // Each line of the snapshot is compared whole, so any changed field marks its whole line as
    // changed.
    var lines = new List<string> { "  players listed: " + lobby.playerList.Count };
    for (int i = 0; i < lobby.playerList.Count; i++)
    {
        PlayerData p = lobby.playerList[i];
        // This is null once the player's connection has closed and its object has left the world,
        // and then the object part of the line is left out.
        GameObject player = table.PlayerObject(p.playerId);
        // Join gives every player object a non-identity rotation, so an identity rotation, printed
        // as "turned", means the lobby reset it; the card at i is read by list position, because
        // the lobby's cards follow the player list's order.
        lines.Add($"  {p.playerName}: id {p.playerId}, ready {p.isReady}, active {p.isActive}, portrait {p.portraitNumber}, Lady {p.isLady}, Queen '{p.placeholderQ}', 8s '{p.placeholder8}', seat {p.playerPos}"
            + (player == null ? "" : $", object at {player.transform.position}" + (player.transform.rotation.Equals(Quaternion.identity) ? " turned" : ""))
            + $", lobby card {(table.cards[i].gameObject.activeSelf ? table.cards[i].GetComponent<Image>().sprite.name : "hidden")}");
    }
    // GetFields returns only public instance fields, so this reads the eight name labels and not
    // the private snitching window.
    var labels = typeof(ViewManager).GetFields().Select(f => (GameObject)f.GetValue(table.view)).Where(l => l.activeSelf);
    lines.Add("  labels shown: " + string.Join(", ", labels.Select(l => l.name + " = " + l.GetComponent<Text>().text)));
    lines.Add("  event text: " + table.eventText.text);
    // Child 0 of the lobby is the LobbyPanel that Table.Build adds first.
    lines.Add($"  lobby panel shown {lobby.transform.GetChild(0).gameObject.activeSelf}, quit button shown {table.quitButton.activeSelf}, loading screen shown {table.loadingScreen.activeSelf}, snitching window open {table.snitchingWindow.activeSelf}, game in progress {lobby.gameInProgress}");
    lines.Add("  spawned objects: " + string.Join(", ", lobby.spawnedObjects.Select(o => o.name + " #" + o.GetComponent<NetworkIdentity>().netId)));
    // These positions show a Queen moving to the discard pile or to a player's QueenSpot.
    foreach (string card in new[] { "Queen of Hearts", "Queen of Spades", "Queen of Clubs", "Queen of Diamonds" })
    {
        lines.Add($"  {card} at {GameObject.Find(card).transform.position}");
    }
    Console.WriteLine("=== " + step);
    // Except compares as sets: a line equal to any line of the previous snapshot is not printed,
    // and identical lines print once.
    List<string> changed = lines.Except(shown).ToList();
    Console.WriteLine(changed.Count == 0 ? "  nothing changed" : string.Join(Environment.NewLine, changed));
    shown = lines;
}

// StartHost loads the scene before anyone joins; the first name takes the host's local connection.
table.Host(names);
// Step numbers name the lobby's jobs, not the order in which they run here.
Show($"1, 2. The host starts, loads MainScene (the lobby is network object #{lobby.netId}) and {string.Join(", ", names)} join");

// ToggleReady flips only the local (host) player, the first name.
lobby.ToggleReady();
Show("3. " + names[0] + " presses ready");
lobby.ToggleReady();
Show("3. " + names[0] + " presses ready again");
// This goes through PlayerManager's command, which calls TogglePlayerReady with that player's
// netId.
table.Connection(1).identity.GetComponent<PlayerManager>().SetReady();
Show("3. " + names[1] + " presses ready");
lobby.TogglePlayerReady(999);
Show("3. TogglePlayerReady(999), an id that no player has");

// Seat i asks for portrait i + 1. With six names this is 1 to 6, all within the seven sprites.
for (int i = 0; i < names.Length; i++)
{
    lobby.SetPlayerPortrait(i + 1, table.Id(i), table.Connection(i));
}
Show("4. each player chooses the portrait of their seat's number + 1");
// Portrait 1 is held by seat 0 from the loop above, so this request is refused and the portrait
// stays the same.
lobby.SetPlayerPortrait(1, table.Id(last), table.Connection(last));
Show($"4. {names[last]} asks for portrait 1, which {names[0]} holds: refused");

// The guid is read before the connection closes, so the player can rejoin under it.
string guid = lobby.playerList[last].guid;
table.Connection(last).Disconnect();
Show($"6. {names[last]}'s connection closes in the lobby");
// This connection has no player. It is closed at the next step, before any Connection(seat)
// lookup, which reads identity.netId of each connection that it passes.
var waiting = table.Connect();
table.Join(names[last], guid);
Show($"2. {names[last]} comes back with the same guid while another client is connected with no player yet");
waiting.Disconnect();
Show("6. that client's connection closes before it has a player");

// StartGame hides the lobby panel, seats the players and spawns the EventHandler and Statistics
// objects.
lobby.StartGame();
Show("5. " + names[0] + " presses start");
lobby.AddSpawnedObjectToList(lobby.spawnedObjects[0]);
lobby.RemoveSpawnedObjectFromList(table.discardPile);
Show("9. the first spawned object is added again and the unlisted discard pile is removed: the list is unchanged");
var statistics = GameObject.FindObjectOfType<Statistics>();
Console.WriteLine("  statistics: " + string.Join(", ", statistics.playerStats.Select(s => $"{s.playerName} #{s.playerId} vs {string.Join("/", s.interactions.Select(n => n.enemyId))}")));

// The second argument is a position in the player list, not a netId.
lobby.CardAssignedToPlayer("8", 1, "8 of Hearts");
Show($"7. {names[1]} draws the 8 of Hearts");
lobby.CardAssignedToPlayer("5", 0, "5 of Clubs");
Show($"7. {names[0]} draws the 5 of Clubs: nothing changes");
lobby.CardAssignedToPlayer("Q", 0, "Queen of Hearts");
Show($"7. {names[0]} draws the Queen of Hearts");
lobby.CardAssignedToPlayer("Q", 1, "Queen of Spades");
Show($"7. {names[1]} draws the Queen of Spades: two Ladies are played");
// With two players, the Lady who draws the fourth Queen is seat 1; otherwise it is seat 2, who
// became a Lady at the step above.
int drawer = 1;
if (names.Length > 2)
{
    lobby.CardAssignedToPlayer("Q", 2, "Queen of Clubs");
    Show($"7. {names[2]} draws the Queen of Clubs: the oldest Lady, {names[0]}, loses hers");
    drawer = 2;
}

// The Lady's own Queen is read before the split, because it is one of the two Queens that she then
// hands out.
string ladysQueen = lobby.playerList[drawer].placeholderQ;
lobby.CardAssignedToPlayer("Q", drawer, "Queen of Diamonds");
Show($"8. the Lady {names[drawer]} draws the Queen of Diamonds: split the Ladies");
// The arguments are the receiver's id, then the giver's id, then the card.
lobby.LadyGivenToPlayer(table.Id(0), table.Id(drawer), ladysQueen);
Show($"8. {names[drawer]} gives the {ladysQueen} to {names[0]}");
lobby.LadyGivenToPlayer(table.Id(1), table.Id(drawer), "Queen of Diamonds");
Show($"8. {names[drawer]} gives the Queen of Diamonds to {names[1]}");

table.Connection(last).Disconnect();
Show($"6. {names[last]}'s connection closes during the game; the EventHandler lists {EventList()}");
table.Join(names[last] + " again", guid);
Show($"2. {names[last]} comes back as '{names[last]} again'; the EventHandler lists {EventList()}");

// An id that no player has gives an empty PlayerData instead of failing.
PlayerData nobody = lobby.getPlayerByPlayerId(999);
Console.WriteLine($"=== 10. getPlayerByPlayerId(999): '{nobody.playerName}' #{nobody.playerId}; getPlayerByPlayerId({table.Id(0)}): {lobby.getPlayerByPlayerId(table.Id(0)).playerName}; getPortraits(): {string.Join(", ", lobby.getPortraits().Select(s => s.name))}");

// A nonzero sceneId with netId 0 marks an unspawned scene object, which the spawn call gives a
// netId.
var deck = new GameObject("Deck").AddComponent<NetworkIdentity>();
deck.sceneId = 2;
lobby.SpawnObjectsForPlayer(NetworkServer.localConnection);
Console.WriteLine($"=== 1. SpawnObjectsForPlayer spawns the scene's new Deck object as #{deck.netId}");
// The host's quit keeps every player listed but inactive.
lobby.Disconnect();
Show($"6. {names[0]} presses quit: the host stops, server active {NetworkServer.active}");
lobby.PlayerDisconnected(lobby.playerList[last].playerId);
Show($"6. PlayerDisconnected removes {names[last]}");
return 0;

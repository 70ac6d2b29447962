/*
 * Tests of the lobby, the scene and the Lady rules. Each test builds a fresh world through Table
 * and drives UILobby as the game would: directly, through a player's command, or by closing and
 * reopening connections. The tests then check the player list, cards, labels, positions and event
 * text. Every test relies on the static world and server that Table.Build resets.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The stand-ins keep the engine's static state, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    /// <summary>
    /// Builds the table, starts the host and joins the names; the first name is the host's own
    /// player.
    /// </summary>
    public static Table Start(params string[] names)
    {
        Table table = Table.Build();
        table.Host(names);
        return table;
    }

    /// <summary>
    /// A seat is a position in the lobby's current list.
    /// </summary>
    public static PlayerData Seat(this Table table, int seat) => table.lobby.playerList[seat];

    /// <summary>
    /// Find sees only active objects and returns null otherwise, so this throws for a missing name.
    /// </summary>
    public static Vector3 At(string objectName) => GameObject.Find(objectName).transform.position;
}

public class SceneTests
{
    [Fact]
    public void OnlyTheMainSceneSpawnsItsNetworkObjectsAndClosesTheSnitchingWindow()
    {
        // Loading a scene without a host runs Start but spawns nothing and leaves the snitching
        // window open; loading the main scene through StartHost does both.
        Table table = Table.Build();
        SceneManager.LoadScene("Lobby");
        Assert.Equal(0u, table.lobby.netId);
        Assert.True(table.snitchingWindow.activeSelf);

        table.manager.StartHost();
        Assert.NotEqual(0u, table.lobby.netId);
        Assert.False(table.snitchingWindow.activeSelf);

        // The Deck is created after the host started, so only SpawnObjectsForPlayer can give it a
        // netId.
        var deck = new GameObject("Deck").AddComponent<NetworkIdentity>();
        deck.sceneId = 2;
        table.lobby.SpawnObjectsForPlayer(NetworkServer.localConnection);
        Assert.NotEqual(0u, deck.netId);
    }

    /// <summary>
    /// Row i of labels is the label of seat i, and turned lists the seats whose rotation is reset
    /// to identity: with four players, seats 1 and 3.
    /// </summary>
    [Theory]
    [InlineData(new[] { "PlayerBottomMidName", "PlayerTopMidName" }, new int[0])]
    [InlineData(new[] { "PlayerBottomMidName", "PlayerLeftName", "PlayerTopMidName", "PlayerRightName" }, new[] { 1, 3 })]
    [InlineData(new[] { "PlayerBottomLeftName", "PlayerLeftName", "PlayerTopLeftName", "PlayerTopRightName", "PlayerRightName", "PlayerBottomRightName" }, new[] { 1, 4 })]
    public void StartingTheGameSeatsEachPlayerAndShowsTheirNames(string[] labels, int[] turned)
    {
        // One name is taken per label, so two, four or six players sit.
        string[] names = new[] { "Ann", "Bob", "Cat", "Dan", "Eve", "Fay" }.Take(labels.Length).ToArray();
        Table table = Host.Start(names);
        table.lobby.StartGame();

        Assert.False(table.lobby.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(table.quitButton.activeSelf);
        Assert.True(table.loadingScreen.activeSelf);
        Assert.True(table.lobby.gameInProgress);
        // Labels are compared as sorted names, because field order and seat order differ.
        var shown = typeof(ViewManager).GetFields().Select(f => (GameObject)f.GetValue(table.view)).Where(l => l.activeSelf);
        Assert.Equal(labels.OrderBy(l => l), shown.Select(l => l.name).OrderBy(l => l));
        for (int seat = 0; seat < names.Length; seat++)
        {
            Assert.Equal(names[seat], ((GameObject)typeof(ViewManager).GetField(labels[seat]).GetValue(table.view)).GetComponent<Text>().text);
            // Each player object is moved to the seat position that the lobby stored for it.
            Assert.Equal(table.Seat(seat).playerPos, table.PlayerObject(table.Id(seat)).transform.position);
            Assert.Equal(turned.Contains(seat), table.PlayerObject(table.Id(seat)).transform.rotation.Equals(Quaternion.identity));
        }

        // The spawned objects follow the order of the Spawner's prefabs, which Build sets as
        // EventHandler then Statistics.
        Assert.Equal(new[] { "EventHandler(Clone)", "Statistics(Clone)" }, table.lobby.spawnedObjects.Select(o => o.name));
        List<PlayerStats> stats = Object.FindObjectOfType<Statistics>().playerStats;
        Assert.Equal(names, stats.Select(s => s.playerName));
        foreach (PlayerStats record in stats)
        {
            // Each record has one interaction per other player and none with the player itself.
            Assert.Equal(names.Length - 1, record.interactions.Count);
            Assert.All(record.interactions, i => Assert.Equal(record.playerId, i.playerId));
            Assert.DoesNotContain(record.playerId, record.interactions.Select(i => i.enemyId));
        }
    }

    [Fact]
    public void OnAClientStartGameHidesTheLobbyOnlyWhileAGameIsInProgress()
    {
        // Without StartHost the server is inactive, so StartGame acts as on a client: it hides the
        // lobby only when gameInProgress is already set, and it leaves the loading screen hidden.
        Table table = Table.Build();
        table.lobby.StartGame();
        Assert.True(table.lobby.transform.GetChild(0).gameObject.activeSelf);

        table.lobby.gameInProgress = true;
        table.lobby.StartGame();
        Assert.False(table.lobby.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(table.quitButton.activeSelf);
        Assert.False(table.loadingScreen.activeSelf);
    }
}

public class LobbyTests
{
    [Fact]
    public void ANewGuidJoinsAndAKnownOneRejoinsKeepingWhatItHad()
    {
        Table table = Host.Start("Ann", "Bob");
        PlayerData ann = table.Seat(0);
        Assert.True(ann.isActive);
        Assert.False(ann.isReady);
        Assert.Equal(0, ann.portraitNumber);

        // Bob becomes ready through his own command and takes portrait 2 before he leaves.
        table.Connection(1).identity.GetComponent<PlayerManager>().SetReady();
        table.lobby.SetPlayerPortrait(2, table.Id(1), table.Connection(1));
        string guid = table.Seat(1).guid;
        table.Connection(1).Disconnect();
        // Another client has connected but has no player yet; it leaves before it has one.
        var waiting = table.Connect();
        // The local connection already has a player, so Robert gets a new connection and a new
        // netId.
        uint newId = table.Join("Robert", guid).identity.netId;
        waiting.Disconnect();

        Assert.Equal(2, table.lobby.playerList.Count);
        PlayerData robert = table.Seat(1);
        // Rejoining under a known guid keeps ready and portrait, takes the new name and id, and
        // adds no entry.
        Assert.Equal(("Robert", newId, true, true, 2), (robert.playerName, robert.playerId, robert.isActive, robert.isReady, robert.portraitNumber));
    }

    [Fact]
    public void DuringAGameTheEventHandlersListFollowsThoseWhoLeaveAndRejoin()
    {
        Table table = Host.Start("Ann", "Bob", "Cat");
        table.lobby.StartGame();
        string guid = table.Seat(2).guid;
        table.Connection(2).Disconnect();
        // After StartGame the EventHandler's clone is active, so FindObjectOfType finds it.
        EventHandler events = Object.FindObjectOfType<EventHandler>();
        Assert.Equal(new[] { "Ann", "Bob" }, events.playerList.Select(p => p.playerName));

        uint newId = table.Join("Cathy", guid).identity.netId;
        // Cathy rejoins with Cat's guid and is appended with her new id, because Cat's entry was
        // dropped when her connection closed.
        Assert.Equal(new[] { "Ann", "Bob", "Cathy" }, events.playerList.Select(p => p.playerName));
        Assert.Equal((newId, guid), (events.playerList[2].playerId, events.playerList[2].guid));

        // Bob's client comes back before his old connection is seen to close: his entry is kept, renamed.
        uint robertId = table.Join("Robert", table.Seat(1).guid).identity.netId;
        // Bob's entry stays at index 1 under the new name.
        Assert.Equal(new[] { "Ann", "Robert", "Cathy" }, events.playerList.Select(p => p.playerName));
        Assert.Equal(robertId, events.playerList[1].playerId);
    }

    [Fact]
    public void TheReadyButtonFlipsTheLocalPlayerAndAnUnknownIdChangesNothing()
    {
        Table table = Host.Start("Ann", "Bob");
        // ToggleReady acts only on the host's local player, seat 0.
        table.lobby.ToggleReady();
        Assert.True(table.Seat(0).isReady);
        Assert.False(table.Seat(1).isReady);
        table.lobby.ToggleReady();
        Assert.False(table.Seat(0).isReady);

        // The copy holds the player data as it was, so equality shows that an unknown id changed
        // no entry.
        var before = table.lobby.getPlayerList().ToList();
        table.lobby.TogglePlayerReady(999);
        Assert.Equal(before, table.lobby.playerList);
    }

    [Fact]
    public void AFreePortraitIsStoredAndShownAndOneThatAnotherHoldsIsRefused()
    {
        Table table = Host.Start("Ann", "Bob");
        // A free portrait is stored and shown as the same sprite object on card 0.
        table.lobby.SetPlayerPortrait(3, table.Id(0), table.Connection(0));
        Assert.Equal(3, table.Seat(0).portraitNumber);
        Assert.Same(table.portraits[3], table.cards[0].GetComponent<Image>().sprite);
        table.lobby.SetPlayerPortrait(3, table.Id(0), table.Connection(0));
        Assert.Equal(3, table.Seat(0).portraitNumber);

        // Bob's request for Ann's portrait leaves both his number and his card's sprite unchanged.
        table.lobby.SetPlayerPortrait(3, table.Id(1), table.Connection(1));
        Assert.Equal(0, table.Seat(1).portraitNumber);
        Assert.Same(table.portraits[0], table.cards[1].GetComponent<Image>().sprite);
    }

    [Fact]
    public void QuittingOnTheHostLeavesEveryoneListedInactiveWithTheirCardsHidden()
    {
        Table table = Host.Start("Ann", "Bob", "Cat");
        // Quitting on the host closes every connection, then shuts the server down.
        table.lobby.Disconnect();
        Assert.False(NetworkServer.active);
        Assert.Equal(3, table.lobby.playerList.Count);
        Assert.All(table.lobby.playerList, p => Assert.False(p.isActive));
        Assert.All(table.cards.Take(3), c => Assert.False(c.gameObject.activeSelf));
    }

    [Fact]
    public void ARemoteConnectionClosingMarksOnlyItsPlayerAndPlayerDisconnectedRemovesOne()
    {
        Table table = Host.Start("Ann", "Bob", "Cat");
        uint bob = table.Id(1);
        string guid = table.Seat(1).guid;
        // Closing Bob's connection marks him inactive and hides only his card.
        table.Connection(1).Disconnect();
        Assert.Equal(new[] { true, false, true }, table.lobby.playerList.Select(p => p.isActive));
        Assert.Equal(new[] { true, false, true }, table.cards.Take(3).Select(c => c.gameObject.activeSelf));

        // PlayerDisconnected removes the entry, so the same guid later joins as a new player at
        // the end.
        table.lobby.PlayerDisconnected(bob);
        Assert.Equal(new[] { "Ann", "Cat" }, table.lobby.playerList.Select(p => p.playerName));
        table.Join("Bob", guid);
        Assert.Equal(new[] { "Ann", "Cat", "Bob" }, table.lobby.playerList.Select(p => p.playerName));
    }

    [Fact]
    public void ASpawnedObjectIsListedOnceAndOnlyAListedOneIsRemoved()
    {
        Table table = Host.Start("Ann");
        var listed = new GameObject("Listed");
        // Adding the same object twice lists it once.
        table.lobby.AddSpawnedObjectToList(listed);
        table.lobby.AddSpawnedObjectToList(listed);
        Assert.Equal(new[] { listed }, table.lobby.spawnedObjects);

        // Removing the discard pile, which was never listed, leaves the list as it was.
        table.lobby.RemoveSpawnedObjectFromList(table.discardPile);
        Assert.Equal(new[] { listed }, table.lobby.spawnedObjects);
        table.lobby.RemoveSpawnedObjectFromList(listed);
        Assert.Empty(table.lobby.spawnedObjects);
    }

    [Fact]
    public void TheLobbyIsReadAsACopyAndAnUnknownIdGivesAnEmptyPlayer()
    {
        Table table = Host.Start("Ann", "Bob");
        // getPlayerList returns a copy, so clearing it leaves the lobby's list of two.
        table.lobby.getPlayerList().Clear();
        Assert.Equal(2, table.lobby.playerList.Count);
        Assert.Equal("Bob", table.lobby.getPlayerByPlayerId(table.Id(1)).playerName);
        // An unknown id yields a PlayerData equal to the default.
        Assert.Equal(new PlayerData(), table.lobby.getPlayerByPlayerId(999));
        Assert.Equal(table.portraits, table.lobby.getPortraits());
    }
}

public class LadyTests
{
    /// <summary>
    /// Three players with a game started; every Lady test begins here.
    /// </summary>
    static Table Game()
    {
        Table table = Host.Start("Ann", "Bob", "Cat");
        table.lobby.StartGame();
        return table;
    }

    [Fact]
    public void AnEightIsRecordedAndAnotherValueChangesNothing()
    {
        Table table = Game();
        // The seat index is a list position; an 8 is kept as that player's placeholder8.
        table.lobby.CardAssignedToPlayer("8", 1, "8 of Hearts");
        Assert.Equal("8 of Hearts", table.Seat(1).placeholder8);

        var before = table.lobby.getPlayerList().ToList();
        // A card value other than "8" or "Q" changes no entry.
        table.lobby.CardAssignedToPlayer("5", 0, "5 of Clubs");
        Assert.Equal(before, table.lobby.playerList);
    }

    [Fact]
    public void QueensMakeLadiesAndAThirdTakesTheOldestLadysPlace()
    {
        Table table = Game();
        table.lobby.CardAssignedToPlayer("Q", 0, "Queen of Hearts");
        Assert.True(table.Seat(0).isLady);
        Assert.Equal("The Lady is now Ann", table.eventText.text);
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Spades");
        Assert.Equal(new[] { true, true, false }, table.lobby.playerList.Select(p => p.isLady));

        // With two Ladies in play, a third Queen removes the oldest Lady: Ann's placeholder is
        // cleared and her Queen goes to the discard pile.
        table.lobby.CardAssignedToPlayer("Q", 2, "Queen of Clubs");
        Assert.Equal(new[] { false, true, true }, table.lobby.playerList.Select(p => p.isLady));
        Assert.Equal("", table.Seat(0).placeholderQ);
        Assert.Equal(table.discardPile.transform.position, Host.At("Queen of Hearts"));
        Assert.Equal("The Lady is now Bob and Cat", table.eventText.text);
    }

    [Fact]
    public void WithOneLadyPlayedTheNextQueenTakesHerPlace()
    {
        Table table = Game();
        // The private field numberOfLadies is set to 1 by reflection, so a second Queen replaces
        // the single Lady instead of adding one.
        typeof(UILobby).GetField("numberOfLadies", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(table.lobby, 1);
        table.lobby.CardAssignedToPlayer("Q", 0, "Queen of Hearts");
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Spades");
        Assert.Equal(new[] { false, true, false }, table.lobby.playerList.Select(p => p.isLady));
        Assert.Equal(table.discardPile.transform.position, Host.At("Queen of Hearts"));
    }

    [Fact]
    public void ALadyWhoRejoinsUnderANewIdStillLosesHerPlaceToTheNextQueen()
    {
        Table table = Game();
        // Bob becomes the first Lady and Cat the second; Bob then rejoins under a new id.
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Hearts");
        table.lobby.CardAssignedToPlayer("Q", 2, "Queen of Spades");
        string guid = table.Seat(1).guid;
        table.Connection(1).Disconnect();
        table.Join("Bob", guid);
        table.lobby.CardAssignedToPlayer("Q", 0, "Queen of Clubs");
        // The next Queen still removes Bob as the oldest Lady, so his place is not tied to his old
        // id.
        Assert.Equal(new[] { true, false, true }, table.lobby.playerList.Select(p => p.isLady));
        Assert.Equal(table.discardPile.transform.position, Host.At("Queen of Hearts"));
    }

    [Fact]
    public void ALadyDrawingAQueenSplitsTheLadiesAndTheQueensHandedOutMakeTwoNew()
    {
        Table table = Game();
        table.lobby.CardAssignedToPlayer("Q", 0, "Queen of Hearts");
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Spades");
        // Bob, already a Lady, draws another Queen: all Ladies are cleared and both earlier Queens
        // go to the discard pile, while his own Queen and the drawn one are announced for handing
        // out.
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Diamonds");
        Assert.All(table.lobby.playerList, p => Assert.False(p.isLady));
        Assert.Equal(table.discardPile.transform.position, Host.At("Queen of Hearts"));
        Assert.Equal(table.discardPile.transform.position, Host.At("Queen of Spades"));
        Assert.Contains("Queen of Spades and Queen of Diamonds", table.eventText.text);

        // The arguments are the receiver, then the giver, then the card; the Queen is laid at the
        // receiver's QueenSpot.
        table.lobby.LadyGivenToPlayer(table.Id(2), table.Id(1), "Queen of Spades");
        Assert.True(table.Seat(2).isLady);
        Assert.Equal(table.PlayerObject(table.Id(2)).transform.GetChild(0).position, Host.At("Queen of Spades"));
        table.lobby.LadyGivenToPlayer(table.Id(0), table.Id(1), "Queen of Diamonds");
        Assert.Equal(new[] { true, false, true }, table.lobby.playerList.Select(p => p.isLady));
        Assert.Equal(table.PlayerObject(table.Id(0)).transform.GetChild(0).position, Host.At("Queen of Diamonds"));
        // The final text names the first receiver, then the second.
        Assert.Equal("The Ladies are Cat and Ann", table.eventText.text);
    }

    [Fact]
    public void TheSecondQueenGivenToTheFirstLadyMakesTheGiverTheSecondLady()
    {
        Table table = Game();
        // Bob is the only Lady when he draws the second Queen, and that still starts a split.
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Spades");
        table.lobby.CardAssignedToPlayer("Q", 1, "Queen of Diamonds");
        table.lobby.LadyGivenToPlayer(table.Id(2), table.Id(1), "Queen of Spades");
        // Giving the second Queen to the player who is already a Lady makes the giver, Bob, the
        // second Lady, holding and showing the Queen of Diamonds.
        table.lobby.LadyGivenToPlayer(table.Id(2), table.Id(1), "Queen of Diamonds");

        Assert.Equal(new[] { false, true, true }, table.lobby.playerList.Select(p => p.isLady));
        Assert.Equal("Queen of Diamonds", table.Seat(1).placeholderQ);
        Assert.Equal(table.PlayerObject(table.Id(1)).transform.GetChild(0).position, Host.At("Queen of Diamonds"));
        Assert.Equal("The Ladies are Cat and Bob", table.eventText.text);
    }
}

/*
 * Recreates the main scene's objects in code and joins players as the game's join does. Build
 * clears the world and the server, then creates the lobby, its panel and cards, the view labels,
 * the spawner's prefabs, the cards on the table and the NetworkManager. It writes private
 * serialized fields by reflection. Host must follow Build. Join uses the host's local connection
 * for the first player and a fresh connection for each later player. Id and Connection look
 * players up by their position in the lobby's list.
 */
using System;
using System.Linq;
using System.Reflection;
using Cards;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds what the main scene would hold, setting the [SerializeField] fields as the scene file would,
/// and connects players to the host as the game's join would.
/// </summary>
public class Table
{
    public UILobby lobby;
    public ViewManager view;
    public NetworkManager manager;
    /// <summary>
    /// Six cards match the most seats, and seven portraits give the default 0 plus one choice for
    /// each seat.
    /// </summary>
    public LobbyPlayerCard[] cards = new LobbyPlayerCard[6];
    public Sprite[] portraits = new Sprite[7];
    public GameObject quitButton, loadingScreen, snitchingWindow, discardPile;
    public Text eventText;
    /// <summary>
    /// Client connection ids start at 1, since id 0 is the host's local connection.
    /// </summary>
    int connectionCount;

    public static Table Build()
    {
        // Clearing the world, the scene listeners and the server first lets each test start from
        // nothing; this shared static state is why tests run one at a time.
        UnityEngine.SceneManagement.SceneManager.Clear();
        NetworkServer.Shutdown();
        var table = new Table();
        var lobbyObject = new GameObject("Lobby");
        // A nonzero sceneId marks the lobby as a scene object, so loading the scene on the host
        // gives it a netId; it stays 0 until then.
        lobbyObject.AddComponent<NetworkIdentity>().sceneId = 1;
        table.lobby = lobbyObject.AddComponent<UILobby>();
        // The panel must be the lobby's first child, since callers read it with GetChild(0).
        GameObject panel = Child("LobbyPanel", lobbyObject);
        Set(table.lobby, "readyButton", Child("ReadyButton", panel).AddComponent<Button>());
        Set(table.lobby, "startGameButton", Child("StartGameButton", panel).AddComponent<Button>());
        table.quitButton = Child("QuitGameButton", lobbyObject);
        // The quit button and loading screen start hidden; starting the game on the host shows
        // them.
        table.quitButton.SetActive(false);
        Set(table.lobby, "quitGameButton", table.quitButton.AddComponent<Button>());
        table.loadingScreen = Child("LoadingScreen", lobbyObject);
        table.loadingScreen.SetActive(false);
        Set(table.lobby, "loadingScreen", table.loadingScreen);
        // Sprites are named "portrait 0" to "portrait 6"; every card starts on portrait 0.
        for (int i = 0; i < 7; i++)
        {
            table.portraits[i] = new Sprite { name = "portrait " + i };
        }
        for (int i = 0; i < 6; i++)
        {
            GameObject card = Child("LobbyPlayerCard " + i, panel);
            table.cards[i] = card.AddComponent<LobbyPlayerCard>();
            Set(table.cards[i], "portrait", card.AddComponent<Image>());
            card.GetComponent<Image>().sprite = table.portraits[0];
        }
        Set(table.lobby, "lobbyPlayerCards", table.cards);
        // The lobby's list holds the same sprites in the same order, so portrait n is
        // portraits[n].
        table.lobby.portraitList = new System.Collections.Generic.List<Sprite>(table.portraits);

        table.view = new GameObject("ViewManager").AddComponent<ViewManager>();
        // Each public field becomes a hidden child labelled with the field's name and holding a
        // Text.
        foreach (FieldInfo label in typeof(ViewManager).GetFields())
        {
            GameObject labelObject = Child(label.Name, table.view.gameObject);
            labelObject.AddComponent<Text>();
            labelObject.SetActive(false);
            label.SetValue(table.view, labelObject);
        }
        // The window starts open; loading the main scene on the host closes it.
        table.snitchingWindow = Child("SnitchingWindow", table.view.gameObject);
        Set(table.view, "snitchingWindow", table.snitchingWindow);

        // Prefabs are kept inactive, out of the world's searches, as assets are.
        Set(new GameObject("Spawner").AddComponent<Spawner>(), "scriptPrefabs", new[] { Prefab<EventHandler>(), Prefab<Statistics>() });

        // The EventHandler finds this object by its name "EventText".
        table.eventText = new GameObject("EventText").AddComponent<Text>();
        table.discardPile = new GameObject("DiscardPile");
        // DragNDrop moves a card here by finding "DiscardPile" by name.
        table.discardPile.transform.position = new Vector3(-27.5f, 19f, 0f);
        // Each card object is named after its card and starts away from the discard pile, so a
        // move is visible.
        foreach (string cardName in new[] { "Queen of Hearts", "Queen of Spades", "Queen of Clubs", "Queen of Diamonds", "8 of Hearts" })
        {
            new GameObject(cardName).AddComponent<DragNDrop>().transform.position = new Vector3(-45f, 19f, 0f);
        }
        // The NetworkManager's constructor makes it the singleton; StartHost loads onlineScene.
        table.manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        table.manager.onlineScene = "MainScene";
        return table;
    }

    /// <summary>Starts the host, which loads "MainScene", and joins each name; the first is the host's own.</summary>
    public void Host(params string[] names)
    {
        // StartHost runs Start on every active behaviour before any player exists.
        manager.StartHost();
        foreach (string name in names)
        {
            // A fresh guid per name makes each one a new player.
            Join(name, Guid.NewGuid().ToString());
        }
    }

    /// <summary>A player's object, its connection, and its join to the lobby.</summary>
    public NetworkConnectionToClient Join(string name, string guid)
    {
        // The "Player" tag is what PlayerObject searches for.
        var player = new GameObject(name) { tag = "Player" };
        player.transform.rotation = new Quaternion(0f, 0f, 0.7071068f, 0.7071068f);
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<PlayerManager>();
        // The QueenSpot is the player's child 0, where a Queen given to that player is laid.
        Child("QueenSpot", player).transform.localPosition = new Vector3(0f, 2f, 0f);
        // The local connection has no identity until the host's own player joins, so the first
        // Join takes it and each later Join opens a new connection.
        NetworkConnectionToClient conn = NetworkServer.localConnection.identity == null
            ? NetworkServer.localConnection
            : Connect();
        // This gives the player its netId and, on the local connection, makes its PlayerManager
        // the local player.
        NetworkServer.AddPlayerForConnection(conn, player);
        // The netId passed here is the playerId that the lobby stores.
        lobby.newPlayerJoined(name, guid, conn.identity.netId);
        return conn;
    }

    /// <summary>A client's connection, taken in by the server before the client has a player.</summary>
    public NetworkConnectionToClient Connect()
    {
        // The pre-increment makes the first client id 1.
        var conn = new NetworkConnectionToClient(++connectionCount);
        // Registering the connection before it has a player makes it count as connected;
        // Disconnect removes it.
        NetworkServer.connections[conn.connectionId] = conn;
        return conn;
    }

    /// <summary>
    /// Positions shift when a player is removed from the list, so a seat index is only valid for
    /// the current list.
    /// </summary>
    public uint Id(int seat) => lobby.playerList[seat].playerId;

    /// <summary>
    /// First throws when no connection holds that player, as after its Disconnect.
    /// </summary>
    public NetworkConnectionToClient Connection(int seat) => NetworkServer.connections.Values.First(c => c.identity.netId == Id(seat));

    /// <summary>The player's object, or null once it is gone with its connection.</summary>
    public GameObject PlayerObject(uint netId) =>
        GameObject.FindGameObjectsWithTag("Player").FirstOrDefault(o => o.GetComponent<NetworkIdentity>().netId == netId);

    /// <summary>
    /// Prefabs stay inactive, so Start and FindObjectOfType skip them; Instantiate copies
    /// activeSelf, so clones stay inactive until Spawn activates them.
    /// </summary>
    static GameObject Prefab<T>() where T : NetworkBehaviour, new()
    {
        var prefab = new GameObject(typeof(T).Name);
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<T>();
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// SetParent keeps the world position; the new object sits at the origin, so its local position
    /// is the origin too.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field makes SetValue throw.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}

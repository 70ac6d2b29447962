/*
 * Keeps the lobby and table state for a Mirror-networked card game. A server-side synced roster
 * records each player's seat, ready flag, held cards, lady status, portrait and guid, and RPCs
 * carry visual changes to clients. Joins go through newPlayerJoined, which either adds an entry or
 * re-links a returning guid, then reseats everyone with PlacePlayers. StartGame on the server
 * hides the lobby on clients, writes seat positions, spawns objects and starts statistics before
 * RpcPlacePlayers moves player objects and name labels. Card events arrive through
 * CardAssignedToPlayer and LadyGivenToPlayer, which rotate the firstLady/secondLady slots and
 * notify EventHandler. Roster order doubles as the index into lobbyPlayerCards and the seat table.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Mirror;
using System.Linq;
using Cards;

public class UILobby : NetworkBehaviour
{
    [SerializeField] private Button readyButton;
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button quitGameButton;
    [SerializeField] private InputField LadyCountField;
    /// <summary>
    /// Written only by the server in StartGame; clients read it to hide the lobby on a late
    /// StartGame call, and the server uses it to decide whether roster changes must be pushed to
    /// EventHandler.
    /// </summary>
    [SyncVar] public bool gameInProgress = false;
    /// <summary>
    /// Snapshot of the roster entry holding the first lady slot; an empty PlayerData value means
    /// the slot is vacant, tested with Equals. Only its playerId and guid are used to find the live
    /// entry again.
    /// </summary>
    [SerializeField] private PlayerData firstLady;
    [SerializeField] private PlayerData secondLady;
    [SerializeField] private LobbyPlayerCard[] lobbyPlayerCards;
    [SerializeField] private GameObject loadingScreen;
    /// <summary>
    /// A value of 1 keeps a single lady slot; any other value lets secondLady be filled as well.
    /// </summary>
    [SerializeField] private int numberOfLadies = 2;
    /// <summary>
    /// Entry order is the seat index used by PlacePlayers, the lobby card index and the name-label
    /// slot, so removing an entry shifts all of these for later players.
    /// </summary>
    [SerializeField] public readonly SyncList<PlayerData> playerList = new SyncList<PlayerData>();
    public  List<PlayerData> normalPlayerList = new List<PlayerData>();
    private int playerCount;
    public static UILobby instance;
    private EventHandler eventHandler;
    private ViewManager viewManager;
    /// <summary>
    /// Scratch value shared across loop iterations in PlacePlayers; an index with no matching case
    /// keeps the previous seat's position.
    /// </summary>
    private Vector3 newPosition;
    private bool objectsSpawned;
    private GameObject playerMatch;
    public List<GameObject> spawnedObjects = new List<GameObject>();
    /// <summary>
    /// Maps guid to connection; filled only for brand-new players whose connection could be found.
    /// </summary>
    Dictionary<string, NetworkConnectionToClient> connectionToId = new Dictionary<string, NetworkConnectionToClient>(); 

    /// <summary>
    /// Server order matters: PlacePlayers must write playerPos into the roster before
    /// RpcPlacePlayers reads it on clients. On a client, only an already running game hides the
    /// lobby panel and shows the quit button.
    /// </summary>
    public void StartGame()
    {
        if (isServer)
        {
            this.RpcStartGame();
            this.PlacePlayers();
            FindObjectOfType<Spawner>().SpawnScriptObjects();
            FindObjectOfType<Statistics>().InitializeStatistics();
            gameInProgress = true;
            this.RpcPlacePlayers();
        }
        else
        {
            if (gameInProgress)
            {
                this.transform.GetChild(0).gameObject.SetActive(false);
                quitGameButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hides the first child (the lobby panel) and shows the quit button and loading screen on
    /// every client.
    /// </summary>
    [ClientRpc]
    void RpcStartGame()
    {
        this.transform.GetChild(0).gameObject.SetActive(false);
        quitGameButton.gameObject.SetActive(true);
        loadingScreen.SetActive(true);
    }

    /// <summary>
    /// Keeps this object across scene loads so the roster survives into MainScene; the two
    /// subscriptions are undone in OnDestroy.
    /// </summary>
    void Start()
    {
        instance = this;
        DontDestroyOnLoad(transform.gameObject);

        // Subscribe to the sceneLoaded event
        SceneManager.sceneLoaded += OnSceneLoaded;
        NetworkServer.OnDisconnectedEvent += OnDisconnected;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        NetworkServer.OnDisconnectedEvent -= OnDisconnected;
    }

    public void ToggleReady()
    {
        PlayerManager.localPlayer.SetReady();
    }

    /// <summary>
    /// When MainScene loads, spawns the scene's network objects before the snitching window is set
    /// up, so the setup can find spawned objects.
    /// </summary>
    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "MainScene")
        {
            Debug.Log("### spawning objects");
            NetworkServer.SpawnObjects();
            Debug.Log("### objects spawned");
            FindObjectOfType<ViewManager>().SetupSnitchingWindow();
        }
    }

    /// <summary>
    /// Runs the same scene-wide spawn as OnSceneLoaded, on demand from server code.
    /// </summary>
    [Server]
    public void SpawnObjectsForPlayer(NetworkConnection conn)
    {
        Debug.Log("Spawning objects");
        NetworkServer.SpawnObjects();
        Debug.Log("Finished spawning objects");
    }

    [Server]
    public void AddSpawnedObjectToList(GameObject gameObject)
    {
        Debug.Log("Adding object to list");
        Debug.Log(gameObject.name);
        // The Contains check keeps each object in the list at most once.
        if (!this.spawnedObjects.Contains(gameObject))
        {
            this.spawnedObjects.Add(gameObject);
        }
    }

    [Server]
    public void RemoveSpawnedObjectFromList(GameObject gameObject)
    {
        Debug.Log("Removing object from list");
        if (gameObject != null) Debug.Log(gameObject.name);
        // The null check lets destroyed or missing objects pass through without touching the list.
        if (gameObject != null && this.spawnedObjects.Contains(gameObject))
        {
            this.spawnedObjects.Remove(gameObject);
        }
    }

    /// <summary>
    /// Finds the first entry with this netId and flips isReady by rebuilding the entry, so the
    /// SyncList records the change; an unknown netId does nothing.
    /// </summary>
    [Server]
    public void TogglePlayerReady(uint netId)
    {
        for (int index = 0; index < playerList.Count; ++index)
        {
            if (playerList[index].playerId == netId)
            {
                playerList[index] = new PlayerData
                {
                    playerName = playerList[index].playerName,
                    playerId = playerList[index].playerId,
                    isReady = !playerList[index].isReady,
                    playerPos = playerList[index].playerPos,
                    placeholderQ = playerList[index].placeholderQ,
                    placeholder8 = playerList[index].placeholder8,
                    isLady = playerList[index].isLady,
                    isActive = playerList[index].isActive,
                    guid = playerList[index].guid,
                    portraitNumber = playerList[index].portraitNumber
                };
                return;
            }
        }
    }

    private bool IsEveryoneReady()
    {
        return true;
    }

    /// <summary>
    /// A guid already in the roster counts as a rejoin. The entry keeps its seat, ready flag,
    /// cards, lady flag and portrait, takes the new name and netId and becomes active again.
    /// Example: guid G returns with netId 7; its entry's playerId becomes 7 and placeholderQ is
    /// kept.
    /// </summary>
    [Server]
    public void newPlayerJoined(String name, String guid, uint netId)
    {
        bool isNew = true;
        // Looks up the joining player's connection by its identity's netId; it stays null if no
        // connection has that identity yet.
        NetworkConnectionToClient conn = NetworkServer.connections.FirstOrDefault(c => c.Value.identity != null && c.Value.identity.netId == netId).Value;
        for (int i = 0; i < playerList.Count; i++)
        {
            foreach (string knownGuid in connectionToId.Keys)
            {
                Debug.Log(knownGuid + ": " + connectionToId[knownGuid]);
            }
            if (guid == playerList[i].guid) { 
                isNew = false;
                playerList[i] = new PlayerData
                {
                    playerName = name,
                    playerId = netId,                               
                    isReady = playerList[i].isReady,
                    playerPos = playerList[i].playerPos,
                    placeholderQ = playerList[i].placeholderQ,
                    placeholder8 = playerList[i].placeholder8,
                    isLady = playerList[i].isLady,
                    isActive = true,
                    guid = playerList[i].guid,
                    portraitNumber = playerList[i].portraitNumber
                };
                // Lady snapshots are matched later by playerId, so they must follow the new netId
                // or lady removal would miss this player.
                if (firstLady.guid == guid) firstLady.playerId = netId;
                if (secondLady.guid == guid) secondLady.playerId = netId;
                break;
            }
        }
        // Newcomers start unready, active, without cards or lady status and with portrait 0.
        if (isNew)
        {
            var player = new PlayerData
            {
                playerName = name,
                playerId = netId,
                isReady = false,
                playerPos = new Vector3(0,0,0),
                placeholderQ = "",
                placeholder8 = "",
                isLady = false,
                isActive = true,
                guid = guid,
                portraitNumber = 0
            };
            playerList.Add(player);
            if (conn != null){
                connectionToId[guid] = conn;
            }
        }
        // Reseats every player, because seat coordinates depend on the total count.
        PlacePlayers();
        if (this.gameInProgress)
        {
            if (!this.eventHandler)
            {
                this.eventHandler = FindObjectOfType<EventHandler>();
            }
            // During a game, EventHandler must rebuild its player view from the changed roster.
            this.eventHandler.UpdatePlayerList();
        }
    }

    public void Disconnect()
    {
        PlayerManager.localPlayer.DisconnectGame();
    }

    /// <summary>
    /// Removes the first matching entry outright, which moves every later player down one seat and
    /// card index.
    /// </summary>
    [Server]
    public void PlayerDisconnected(uint netId)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].playerId == netId)
            {
                playerList.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Unlike PlayerDisconnected, this keeps the entry and only marks it inactive, so a reconnect
    /// with the same guid finds it in newPlayerJoined. A connection without an identity matches no
    /// entry.
    /// </summary>
    [Server]
    public void OnDisconnected(NetworkConnectionToClient conn)
    {
        Debug.Log("OnDisconnected fired");
        for (int i = 0; i < playerList.Count; i++)
        {
            if (conn.identity != null && playerList[i].playerId == conn.identity.netId)
            {
                playerList[i] = new PlayerData
                {
                    playerName = playerList[i].playerName,
                    playerId = playerList[i].playerId,
                    isReady = playerList[i].isReady,
                    playerPos = playerList[i].playerPos,
                    placeholderQ = playerList[i].placeholderQ,
                    placeholder8 = playerList[i].placeholder8,
                    isLady = playerList[i].isLady,
                    isActive = false,
                    guid = playerList[i].guid,
                    portraitNumber = playerList[i].portraitNumber
                };
                // In a running game the lobby cards are not touched; only the lobby view disables
                // the card at the same index.
                if(this.gameInProgress)
                {
                    break;
                }
                lobbyPlayerCards[i].DisablePlayerCard();
                break;
            }
        }
        if (this.gameInProgress)
        {
            if (!this.eventHandler)
            {
                this.eventHandler = FindObjectOfType<EventHandler>();
            }
            this.eventHandler.UpdatePlayerList();
        }
    }

    /// <summary>
    /// Seat coordinates come from a fixed table keyed by roster size and index: y 15.5 is the
    /// bottom row, 22.5 the top and 18.5 the sides. Example with 4 players: 0 gets (-25,15.5), 1
    /// gets (-34.5,18.5), 2 gets (-25,22.5), 3 gets (-20,18.5). With 6 players: (-30,15.5),
    /// (-34.5,18.5), (-30,22.5), (-22,22.5), (-20,18.5), (-22,15.5).
    /// </summary>
    [Server]
    public void PlacePlayers()
    {
        Debug.Log("Placing players:" + playerList.Count);
        for (int i = 0; i < playerList.Count; i++)
        {
            if (i == 0)
            {
                if(playerList.Count == 6)
                {
                    newPosition = new Vector3(-30f, 15.5f, 0);
                }
                else
                {
                    newPosition = new Vector3(-25, 15.5f, 0);
                }
                
            }
            if (i == 1)
            {
                if (playerList.Count == 2)
                {
                    newPosition = new Vector3(-25, 22.5f, 0f);
                }
                else if(playerList.Count == 3)
                {
                    newPosition = new Vector3(-30, 22.5f, 0f);
                }
                else
                {
                    newPosition = new Vector3(-34.5f, 18.5f, 0f);
                }
            }
            if (i == 2)
            {
                if (playerList.Count == 3)
                {
                    newPosition = new Vector3(-22f, 22.5f, 0f);
                }
                else if(playerList.Count == 4)
                {
                    newPosition = new Vector3(-25f, 22.5f, 0f);
                }
                else
                {
                    newPosition = new Vector3(-30f, 22.5f, 0f);
                }
            }
            if (i == 3)
            {
                if (playerList.Count == 4)
                {
                    newPosition = new Vector3(-20f, 18.5f, 0f);
                }
                else
                {
                    newPosition = new Vector3(-22f, 22.5f, 0f);
                }
            }
            if (i == 4) newPosition = new Vector3(-20f, 18.5f, 0f);
            if (i == 5) newPosition = new Vector3(-22f, 15.5f, 0f);
            Debug.Log("new position: " + newPosition);

            // Rewrites the entry with only playerPos changed so the new seat reaches clients
            // through the SyncList.
            playerList[i] = new PlayerData
            {
                playerName = playerList[i].playerName,
                playerId = playerList[i].playerId,
                isReady = playerList[i].isReady,
                playerPos = newPosition,
                placeholderQ = playerList[i].placeholderQ,
                placeholder8 = playerList[i].placeholder8,
                isLady = playerList[i].isLady,
                isActive = playerList[i].isActive,
                guid = playerList[i].guid,
                portraitNumber = playerList[i].portraitNumber
            };
        }
    }

    /// <summary>
    /// Runs on clients. It sets name labels, then matches each roster entry to a Player-tagged
    /// object by NetworkIdentity netId and moves that object to the synced seat position.
    /// </summary>
    [ClientRpc]
    void RpcPlacePlayers()
    {
        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Player");
        if (!this.viewManager)
        {
            this.viewManager = FindObjectOfType<ViewManager>();
        }
        EnablePlayerNames(playerList.Count);
        for (int i = 0; i < playerList.Count; i++)
        {
            foreach (GameObject player in gameObjects)
            {
                if(player.GetComponent<NetworkIdentity>().netId == playerList[i].playerId)
                {
                    player.transform.position = playerList[i].playerPos;
                    //Player is ahead or behind and needs flipping
                    if(playerList.Count > 3)
                    {
                        // These indexes are the two side seats at y 18.5: 1 and 3 with four
                        // players, 1 and 4 with five or six. Their rotation is reset to identity.
                        if((playerList.Count >= 5 && (i == 1 || i == 4)) || (playerList.Count == 4 && (i == 1 || i == 3)))
                        {
                            player.transform.rotation = Quaternion.identity;
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps roster size to name labels, and the mapping follows the seat table: with 4 players
    /// index 1 is left and 3 is right, and with 6 the two bottom seats use the bottom-left and
    /// bottom-right labels. A count of 0 or above 6 changes nothing, and labels are only ever
    /// switched on here.
    /// </summary>
    void EnablePlayerNames(int playerCount)
    {
        if (!this.viewManager)
        {
            this.viewManager = FindObjectOfType<ViewManager>();
        }
        Debug.Log("placing player names for player count: " + playerCount);
        switch (playerCount)
        {
            case 1:
                this.viewManager.PlayerBottomMidName.SetActive(true);
                this.viewManager.PlayerBottomMidName.GetComponent<Text>().text = playerList[0].playerName;
                Debug.Log("placing player names:" + playerList[0].playerName);
                break;
            case 2:
                this.viewManager.PlayerBottomMidName.SetActive(true);
                this.viewManager.PlayerTopMidName.SetActive(true);
                this.viewManager.PlayerBottomMidName.GetComponent<Text>().text = playerList[0].playerName;
                this.viewManager.PlayerTopMidName.GetComponent<Text>().text = playerList[1].playerName;
                Debug.Log("placing player names:" + playerList[0].playerName);
                Debug.Log("placing player names:" + playerList[1].playerName);
                break;
            case 3:
                this.viewManager.PlayerBottomMidName.SetActive(true);
                this.viewManager.PlayerTopLeftName.SetActive(true);
                this.viewManager.PlayerTopRightName.SetActive(true);
                this.viewManager.PlayerBottomMidName.GetComponent<Text>().text = playerList[0].playerName;
                this.viewManager.PlayerTopLeftName.GetComponent<Text>().text = playerList[1].playerName;
                this.viewManager.PlayerTopRightName.GetComponent<Text>().text = playerList[2].playerName;
                break;
            case 4:
                this.viewManager.PlayerBottomMidName.SetActive(true);
                this.viewManager.PlayerTopMidName.SetActive(true);
                this.viewManager.PlayerLeftName.SetActive(true);
                this.viewManager.PlayerRightName.SetActive(true);
                this.viewManager.PlayerBottomMidName.GetComponent<Text>().text = playerList[0].playerName;
                this.viewManager.PlayerLeftName.GetComponent<Text>().text = playerList[1].playerName;
                this.viewManager.PlayerTopMidName.GetComponent<Text>().text = playerList[2].playerName;
                this.viewManager.PlayerRightName.GetComponent<Text>().text = playerList[3].playerName;
                break;
            case 5:
                this.viewManager.PlayerBottomMidName.SetActive(true);
                this.viewManager.PlayerLeftName.SetActive(true);
                this.viewManager.PlayerTopLeftName.SetActive(true);
                this.viewManager.PlayerTopRightName.SetActive(true);
                this.viewManager.PlayerRightName.SetActive(true);
                this.viewManager.PlayerBottomMidName.GetComponent<Text>().text = playerList[0].playerName;
                this.viewManager.PlayerLeftName.GetComponent<Text>().text = playerList[1].playerName;
                this.viewManager.PlayerTopLeftName.GetComponent<Text>().text = playerList[2].playerName;
                this.viewManager.PlayerTopRightName.GetComponent<Text>().text = playerList[3].playerName;
                this.viewManager.PlayerRightName.GetComponent<Text>().text = playerList[4].playerName;
                break;
            case 6:
                this.viewManager.PlayerBottomLeftName.SetActive(true);
                this.viewManager.PlayerLeftName.SetActive(true);
                this.viewManager.PlayerTopLeftName.SetActive(true);
                this.viewManager.PlayerTopRightName.SetActive(true);
                this.viewManager.PlayerRightName.SetActive(true);
                this.viewManager.PlayerBottomRightName.SetActive(true);
                this.viewManager.PlayerBottomLeftName.GetComponent<Text>().text = playerList[0].playerName;
                this.viewManager.PlayerLeftName.GetComponent<Text>().text = playerList[1].playerName;
                this.viewManager.PlayerTopLeftName.GetComponent<Text>().text = playerList[2].playerName;
                this.viewManager.PlayerTopRightName.GetComponent<Text>().text = playerList[3].playerName;
                this.viewManager.PlayerRightName.GetComponent<Text>().text = playerList[4].playerName;
                this.viewManager.PlayerBottomRightName.GetComponent<Text>().text = playerList[5].playerName;
                break;
            default:
                break;
        }
        
    }

    /// <summary>
    /// index is a roster index. An "8" appends cardName to placeholder8, so several eights build up
    /// one concatenated string. A "Q" goes through the lady rules below, and any other value is
    /// ignored.
    /// </summary>
    [Server]
    public void CardAssignedToPlayer(string cardValue, int index, string cardName)
    {
        if (!this.eventHandler)
        {
            this.eventHandler = FindObjectOfType<EventHandler>();
        }
        if (cardValue == "8")
        {
            playerList[index] = new PlayerData
            {
                playerName = playerList[index].playerName,
                playerId = playerList[index].playerId,
                isReady = playerList[index].isReady,
                playerPos = playerList[index].playerPos,
                placeholderQ = playerList[index].placeholderQ,
                placeholder8 = playerList[index].placeholder8 + cardName,
                isLady = playerList[index].isLady,
                isActive = playerList[index].isActive,
                guid = playerList[index].guid,
                portraitNumber = playerList[index].portraitNumber
            };
        }
        else if (cardValue == "Q")
        {
            // A queen reaching a current lady clears both lady slots; both holders discard their
            // queens on clients, and EventHandler.SplitTheLadies gets the previous and new card
            // names. The new card is not recorded on the player here.
            if (playerList[index].isLady)
            {
                var tempCardName = playerList[index].placeholderQ;
                RemoveLadyStatus(firstLady);
                RemoveLadyStatus(secondLady);
                firstLady = new PlayerData
                {

                };
                secondLady = new PlayerData
                {

                };
                eventHandler.SplitTheLadies(tempCardName, cardName);
                return;
            }
            else
            {
                // Slot filling works as a queue of two. An empty first slot is filled first, and
                // single-lady mode replaces the first holder. Otherwise the second slot is filled,
                // or with both full the oldest holder loses status. Example: A first, B second, C
                // draws Q: A discards, first becomes B, second becomes C.
                if (firstLady.Equals(new PlayerData
                {

                }))
                {
                    firstLady = playerList[index];
                }
                else if (numberOfLadies == 1)
                {
                    RemoveLadyStatus(firstLady);
                    firstLady = playerList[index];
                }
                else if (!firstLady.Equals(new PlayerData
                {

                }) && secondLady.Equals(new PlayerData
                {

                })){
                    secondLady = playerList[index];
                }
                else
                {
                    RemoveLadyStatus(firstLady);
                    firstLady = secondLady;
                    secondLady = playerList[index];
                }
                // The snapshot stored in the slot above was taken before this update, so it still
                // reads isLady false; only its ids are used later.
                playerList[index] = new PlayerData
                {
                    playerName = playerList[index].playerName,
                    playerId = playerList[index].playerId,
                    isReady = playerList[index].isReady,
                    playerPos = playerList[index].playerPos,
                    placeholderQ = cardName,
                    placeholder8 = playerList[index].placeholder8,
                    isLady = true,
                    isActive = playerList[index].isActive,
                    guid = playerList[index].guid,
                    portraitNumber = playerList[index].portraitNumber
                };
                eventHandler.NewLady();
            }
        }
    }

    /// <summary>
    /// playerId is the recipient and currentPlayerId the acting player. If the recipient already
    /// holds the first slot and the second is empty in two-lady mode, the lady goes to the acting
    /// player instead, and switchedWithPlayer skips marking the recipient. Otherwise the recipient
    /// is marked with cardName and the card is moved to it. If both slots are already filled, or
    /// single-lady mode has a holder, the slots stay as they are but the recipient is still marked.
    /// </summary>
    [Server]
    public void LadyGivenToPlayer(uint playerId, uint currentPlayerId, string cardName)
    {
        bool switchedWithPlayer = false;
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerId == playerList[i].playerId)
            {
                if (firstLady.Equals(new PlayerData
                {

                }))
                {
                    firstLady = playerList[i];
                }
                else if (numberOfLadies != 1 && !firstLady.Equals(new PlayerData
                {

                }) && secondLady.Equals(new PlayerData
                {

                }))
                {
                    if (firstLady.playerId == playerId)
                    {
                        for (int j = 0; j < playerList.Count; j++)
                        {
                            if (playerList[j].playerId == currentPlayerId)
                            {
                                secondLady = playerList[j];
                                switchedWithPlayer = true;
                                playerList[j] = new PlayerData
                                {
                                    playerName = playerList[j].playerName,
                                    playerId = playerList[j].playerId,
                                    isReady = playerList[j].isReady,
                                    playerPos = playerList[j].playerPos,
                                    placeholderQ = cardName,
                                    placeholder8 = playerList[j].placeholder8,
                                    isLady = true,
                                    isActive = playerList[j].isActive,
                                    guid = playerList[j].guid,
                                    portraitNumber = playerList[j].portraitNumber
                                };
                                // The card is moved only after the entry is marked, so clients see
                                // the queen land on the new holder; EventHandler then learns both
                                // holders of the split.
                                moveLadyToPlayer(cardName, playerList[j].playerId);
                                eventHandler.LadySplitDone(firstLady.playerId, currentPlayerId);
                            }
                        }
                    }
                    else
                    {
                        secondLady = playerList[i];
                    }
                }

                if (switchedWithPlayer)
                {
                    break;
                }

                playerList[i] = new PlayerData
                {
                    playerName = playerList[i].playerName,
                    playerId = playerList[i].playerId,
                    isReady = playerList[i].isReady,
                    playerPos = playerList[i].playerPos,
                    placeholderQ = cardName,
                    placeholder8 = playerList[i].placeholder8,
                    isLady = true,
                    isActive = playerList[i].isActive,
                    guid = playerList[i].guid,
                    portraitNumber = playerList[i].portraitNumber
                };
                moveLadyToPlayer(cardName, playerList[i].playerId);
                // A filled second slot means two ladies now exist, so EventHandler is told the
                // split is complete.
                if (!secondLady.Equals(new PlayerData
                {

                }))
                {
                    eventHandler.LadySplitDone(firstLady.playerId, playerList[i].playerId);
                }
                break;
            }
           
        }
        
    }

    /// <summary>
    /// Copies into one shared list that is cleared on every call, so callers holding an earlier
    /// result see it overwritten.
    /// </summary>
    public List<PlayerData> getPlayerList()
    {
        normalPlayerList.Clear();
        foreach (PlayerData player in playerList)
        {
            normalPlayerList.Add(player);
        }
        return normalPlayerList;
    }

    /// <summary>
    /// An unknown netId yields an empty PlayerData, the same value that marks a vacant lady slot.
    /// </summary>
    public PlayerData getPlayerByPlayerId(uint netId)
    {
        foreach (PlayerData player in playerList)
        {
            if(player.playerId == netId)
            {
                return player;
            }
        }
        return new PlayerData
        {

        };
    }

    /// <summary>
    /// Matches by playerId, not guid. The queen name is read and sent to clients for discarding
    /// before the entry's placeholderQ and isLady are cleared.
    /// </summary>
    [Server]
    void RemoveLadyStatus(PlayerData player)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].playerId == player.playerId)
            {
                RpcDiscardPlayerCard(playerList[i].placeholderQ);
                playerList[i] = new PlayerData
                {
                    playerName = playerList[i].playerName,
                    playerId = playerList[i].playerId,
                    isReady = playerList[i].isReady,
                    playerPos = playerList[i].playerPos,
                    placeholderQ = "",
                    placeholder8 = playerList[i].placeholder8,
                    isLady = false,
                    isActive = playerList[i].isActive,
                    guid = playerList[i].guid,
                    portraitNumber = playerList[i].portraitNumber
                };
                break;
            }
        }
    }

    /// <summary>
    /// Each client looks the card up by object name and hands it to DragNDrop's discard-pile move.
    /// </summary>
    [ClientRpc]
    private void RpcDiscardPlayerCard(string cardName)
    {
        GameObject card = GameObject.Find(cardName);
        card.GetComponent<DragNDrop>().moveToDiscardPile(card);
    }

    /// <summary>
    /// Looks up the card by name and the player object by netId on the server, then sends both as
    /// GameObject RPC arguments; if no object has the netId, nothing is sent.
    /// </summary>
    [Server]
    void moveLadyToPlayer(string cardName, uint playerId)
    {
        GameObject card = GameObject.Find(cardName);

		GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        for(int i = 0; i < players.Length; i++)
        {
            if(playerId == players[i].GetComponent<NetworkIdentity>().netId)
            {
                this.RpcMoveCardToPlayer(card, players[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Snaps the card to the position and rotation of the player object's first child, which serves
    /// as the card anchor.
    /// </summary>
    [ClientRpc]
    void RpcMoveCardToPlayer(GameObject card, GameObject player)
    {
        card.transform.position = player.transform.GetChild(0).position;
        card.transform.rotation = player.transform.GetChild(0).rotation;
    }

    /// <summary>
    /// A portrait is refused only if another player already uses it, so re-choosing one's own
    /// portrait succeeds. Example: A has 3 and B asks for 3, refused; A asks for 3 again, accepted.
    /// position stays 99 when netId is not in the roster.
    /// </summary>
    public void SetPlayerPortrait(int portraitNum, uint netId, NetworkConnectionToClient conn)
    {
        bool portraitAvailable = true;
        var position = 99;
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].portraitNumber == portraitNum && playerList[i].playerId != netId)
            {
                Debug.Log("Player using the portrait: " + playerList[i].playerName);
                portraitAvailable = false;
            }
            if(netId == playerList[i].playerId)
            {
                position = i;
                Debug.Log("My Player number: " + i);
            }
        }
        
        Debug.Log("Portrait is available: " + portraitAvailable);
        if (portraitAvailable)
        {
            playerList[position] = new PlayerData
            {
                playerName = playerList[position].playerName,
                playerId = playerList[position].playerId,
                isReady = playerList[position].isReady,
                playerPos = playerList[position].playerPos,
                placeholderQ = playerList[position].placeholderQ,
                placeholder8 = playerList[position].placeholder8,
                isLady = playerList[position].isLady,
                isActive = playerList[position].isActive,
                guid = playerList[position].guid,
                portraitNumber = portraitNum
            };
            TargetPortraitResponse(conn, portraitNum, position, true);
        }
        else
        {
            TargetPortraitResponse(conn, portraitNum, position, false);
        }
    }

    /// <summary>
    /// Runs only on the client owning conn, which updates the lobby card at the requester's roster
    /// index with the result.
    /// </summary>
    [TargetRpc]
    void TargetPortraitResponse(NetworkConnection conn, int portraitNum, int currentPlayer, bool result)
    {
        lobbyPlayerCards[currentPlayer].PortraitChanged(portraitNum, result);
    }

    [SerializeField]
    public List<Sprite> portraitList;

    [SerializeField]
    public List<Sprite> ladyPortraits;

    /// <summary>
    /// Returns the serialized list itself, so changes made by callers affect this component.
    /// </summary>
    public List<Sprite> getPortraits()
    {
        return this.portraitList;
    }
}

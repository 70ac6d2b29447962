using Mirror;
using UnityEngine;

/// <summary>
/// Holds the prefabs of the game's script objects (the ones that carry the EventHandler and the Statistics).
/// </summary>
public class Spawner : MonoBehaviour
{
    [SerializeField] private GameObject[] scriptPrefabs;

    [Server]
    public void SpawnScriptObjects()
    {
        foreach (GameObject prefab in scriptPrefabs)
        {
            GameObject scriptObject = Instantiate(prefab);
            NetworkServer.Spawn(scriptObject);
            UILobby.instance.AddSpawnedObjectToList(scriptObject);
        }
    }
}

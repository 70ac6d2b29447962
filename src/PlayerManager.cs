using Mirror;
using UnityEngine;

/// <summary>
/// Sits on each player's object, tagged "Player"; its child 0 is the spot where a Queen is laid.
/// </summary>
public class PlayerManager : NetworkBehaviour
{
    public static PlayerManager localPlayer;

    public override void OnStartLocalPlayer()
    {
        localPlayer = this;
    }

    public void SetReady()
    {
        CmdSetReady();
    }

    [Command]
    void CmdSetReady()
    {
        UILobby.instance.TogglePlayerReady(netId);
    }

    public void DisconnectGame()
    {
        if (isServer)
        {
            NetworkManager.singleton.StopHost();
        }
        else
        {
            NetworkManager.singleton.StopClient();
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat's card in the lobby; the lobby holds them in its player list's order.
/// </summary>
public class LobbyPlayerCard : MonoBehaviour
{
    [SerializeField] private Image portrait;

    public void DisablePlayerCard()
    {
        gameObject.SetActive(false);
    }

    public void PortraitChanged(int portraitNum, bool result)
    {
        if (result)
        {
            portrait.sprite = UILobby.instance.getPortraits()[portraitNum];
        }
    }
}

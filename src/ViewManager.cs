using UnityEngine;

/// <summary>
/// The main scene's view: the name label of each seat, hidden until the lobby shows them, and the snitching window.
/// </summary>
public class ViewManager : MonoBehaviour
{
    public GameObject PlayerBottomMidName;
    public GameObject PlayerTopMidName;
    public GameObject PlayerTopLeftName;
    public GameObject PlayerTopRightName;
    public GameObject PlayerLeftName;
    public GameObject PlayerRightName;
    public GameObject PlayerBottomLeftName;
    public GameObject PlayerBottomRightName;
    [SerializeField] private GameObject snitchingWindow;

    public void SetupSnitchingWindow()
    {
        snitchingWindow.SetActive(false);
    }
}

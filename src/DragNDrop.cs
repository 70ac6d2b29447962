using UnityEngine;

namespace Cards
{
    /// <summary>
    /// Sits on each card's object, which is named by its card name.
    /// </summary>
    public class DragNDrop : MonoBehaviour
    {
        public void moveToDiscardPile(GameObject card)
        {
            card.transform.position = GameObject.Find("DiscardPile").transform.position;
        }
    }
}

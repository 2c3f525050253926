using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// The player's flag on the map: placed on a marker at once, or moved to it with a tween.
    /// </summary>
    public class MapFlag : MonoBehaviour
    {
        public Button button;
        [SerializeField] private float moveDuration = 1f;

        public void PlaceAt(RectTransform marker)
        {
            transform.DOKill();
            transform.position = marker.position;
        }

        public void MoveTo(RectTransform marker)
        {
            transform.DOKill();
            transform.DOMove(marker.position, moveDuration).SetEase(Ease.InOutQuad);
        }
    }
}

using System;
using TorveLix.Perudo.Commons;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// A video marker on the map; its button plays the video once the marker is shown.
    /// </summary>
    public class MapVideoView : MonoBehaviour
    {
        [SerializeField] private PerudoVideo video;
        [SerializeField] private Button button;

        public PerudoVideo Video => video;

        public void Show(Action<PerudoVideo> onPlay)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => onPlay(video));
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Lets the player's environment come either from a chooser or from the map's current position.
 * Prepare sets up a non-scrolling map and the environment chooser. Show with a callback picks
 * which source applies, depending on whether the player has reached the end of the map.
 */
using TorveLix.Perudo.Commons;
using quarefen.VSS;
using System;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI
{
    public class MapOrEnvironmentView : View<PerudoEnvironmentType>
    {
        [SerializeField]
        private MapView mapView;

        [SerializeField]
        private EnvironmentView environmentView;

        public override void Prepare(PerudoEnvironmentType initialType)
        {
            mapView.Prepare();
            mapView.SetScrollable(false);
            environmentView.Prepare(initialType);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public void Show(Action<PerudoEnvironmentType> onEnvironmentSelected)
        {
            if (mapView.PlayerReachedTheEnd)
            {
                // Once the end is reached, the flag is hidden and the choice is left to the
                // environment view, which receives the callback.
                mapView.Flag.gameObject.SetActive(false);
                environmentView.Show(onEnvironmentSelected);
            }
            else
            {
                mapView.Flag.gameObject.SetActive(true);

                environmentView.Hide();
                mapView.SetViewToFlag();
                mapView.HideVideos();
                // On this path the map decides: the callback runs at once with the map's current
                // environment, so it must not be null here.
                onEnvironmentSelected(mapView.CurrentEnvironment);
            }
        }
    }
}

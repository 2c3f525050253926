using System;
using System.Collections.Generic;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// The main navigation bar: each button raises onClick with its menu state; the centre (Play)
    /// button shows mapIcon while it leads back to the map, and leads to the game modes otherwise.
    /// </summary>
    public class MainNavView : View
    {
        [Serializable]
        public class NavButton
        {
            public MainMenuState state;
            public Button button;
        }

        [SerializeField] private List<NavButton> buttons = new List<NavButton>();
        [SerializeField] private GameObject mapIcon;

        public Action<MainMenuState> onClick;

        public override void Prepare()
        {
            base.Prepare();
            foreach (NavButton nav in buttons)
            {
                MainMenuState state = nav.state;
                nav.button.onClick.RemoveAllListeners();
                nav.button.onClick.AddListener(() => onClick?.Invoke(state));
            }
        }

        public void UpdateMainButton(bool toMap)
        {
            mapIcon.SetActive(toMap);
        }
    }
}

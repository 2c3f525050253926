/*
 * Builds one UnlockableView per entry in the avatar data asset by cloning a hidden template into a
 * container. Each item's shop request is passed up through OnShopAsked. Show reactivates the panel
 * and asks every created item to refresh.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TMPro;
using UnityEngine;


namespace TorveLix.Perudo.Menu.UI
{
    public class AvatarsPanelView : View
    {
        [SerializeField] private PerudoAvatarsData perudoAvatars;
        [SerializeField] private RectTransform container;
        [SerializeField] private UnlockableView template;

        public event System.Action<string> OnShopAsked;

        private List<UnlockableView> avatars = new List<UnlockableView>();

        public override void Prepare()
        {
            // The template is deactivated so it never shows as an item; each clone is made visible
            // by its own Show call.
            template.gameObject.SetActive(false);

            avatars.Clear();

            foreach (var data in perudoAvatars.avatars)
            {
                CreateItem(data);
            }
        }

        private void CreateItem(PerudoAvatarsData.PerudoAvatarData data)
        {
            UnlockableView view = GameObject.Instantiate<UnlockableView>(template, container, false);
            view.Prepare(data);
            view.Show();
            // Forwards the item's guid; OnShopAsked is checked at call time, so subscribers added
            // later still receive it.
            view.OnShopAsked += (guid) => { if (OnShopAsked != null) OnShopAsked(guid); };
            avatars.Add(view);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            // Items are refreshed on every Show, so unlocks made since the last Show appear.
            avatars.ForEach((a) => { a.UpdateView(); });
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

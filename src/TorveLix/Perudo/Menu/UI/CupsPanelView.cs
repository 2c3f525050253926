/*
 * Builds one UnlockableView per cup in the PerudoCups asset by cloning a hidden template into the
 * container. Each item's shop request is passed up through the panel's OnShopAsked. Prepare has to
 * run before Show, because Show only refreshes the items that Prepare built.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI {
  public class CupsPanelView : View {
    [SerializeField]
    private PerudoCups perudoCups;

    [SerializeField]
    private RectTransform container;

    [SerializeField]
    private UnlockableView template;

    public event Action<string> OnShopAsked;

    private List<UnlockableView> cups = new List<UnlockableView>();

    public override void Prepare() {
      // Clones copy the template's inactive state, so each clone becomes visible only through its
      // own Show call in CreateItem.
      template.gameObject.SetActive(false);

      cups.Clear();

      foreach (PerudoCup cup in perudoCups.cups) {
        CreateItem(cup);
      }
    }

    private void CreateItem(PerudoCup data) {
      UnlockableView view = Instantiate(template, container, false);

      view.Prepare(data);
      view.Show();

      // The item's event is relayed through the panel, so callers subscribe once on the panel
      // rather than on every cup item.
      view.OnShopAsked += guid => {
                            if (OnShopAsked != null) {
                              OnShopAsked(guid);
                            }
                          };

      cups.Add(view);
    }

    public override void Show() {
      gameObject.SetActive(true);

      cups.ForEach(c => {
                     c.UpdateView();
                   });
    }

    public override void Hide() {
      gameObject.SetActive(false);
    }
  }
}

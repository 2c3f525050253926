/*
 * Fills a container with one UnlockableView per entry in the PerudoDices asset, cloned from a
 * template that stays hidden. Shop requests from the items are passed outward through OnShopAsked.
 * Show reactivates the panel and refreshes the lock and selection state of every die built by the
 * last Prepare.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI {
  public class DicesPanelView : View {
    [SerializeField]
    private PerudoDices perudoDices;

    [SerializeField]
    private RectTransform dicesContainer;

    [SerializeField]
    private UnlockableView diceTemplate;

    public event Action<string> OnShopAsked;

    private List<UnlockableView> dices = new List<UnlockableView>();

    public override void Prepare() {
      // The template stays inactive so it never shows as an item, while each clone is shown
      // explicitly after Prepare in CreateDice.
      diceTemplate.gameObject.SetActive(false);

      dices.Clear();

      foreach (PerudoDice dice in perudoDices.dices) {
        CreateDice(dice);
      }
    }

    private void CreateDice(PerudoDice data) {
      UnlockableView view = Instantiate(diceTemplate, dicesContainer, false);

      view.Prepare(data);
      view.Show();

      // The handler reads OnShopAsked when the click happens, so subscribers added after Prepare
      // still receive requests.
      view.OnShopAsked += guid => {
                            if (OnShopAsked != null) {
                              OnShopAsked(guid);
                            }
                          };

      dices.Add(view);
    }

    public override void Show() {
      gameObject.SetActive(true);

      dices.ForEach(d => {
                      d.UpdateView();
                    });
    }

    public override void Hide() {
      gameObject.SetActive(false);
    }
  }
}

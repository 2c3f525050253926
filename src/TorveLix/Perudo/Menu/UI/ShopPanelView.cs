/*
 * Runs the sliding shop panel. Prepare caches the services it needs and builds one item view per
 * bundle from the IAP data, using the larger layout for big bundles. A purchase shows a loading
 * overlay. When it ends, the overlay is hidden and, on success, every bundle's purchased state is
 * refreshed and OnPurchasedBundle is raised. Show and Hide drive the slide animation and tell
 * IAPService when the shop is entered or left. ScrollToGuid finds the bundle that contains a given
 * item and scrolls to it.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons.UI;
using quarefen.tools;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI {
  public class ShopPanelView : View {
    #region Data

    [SerializeField]
    private PerudoServices.IAPServiceData iapData;

    #endregion

    #region UI

    [SerializeField]
    private SlideablePanel panel;

    [SerializeField]
    private ScrollRect scroll;

    [SerializeField]
    private ShopBundleItemView bundleItemTemplate;

    [SerializeField]
    private ShopBundleMaxiItemView maxiBundleItemTemplate;

    #endregion

    #region Services

    private PerudoServices.IAPService iapService;

    private PerudoServices.ProfileService profileService;

    private ScreenService screenService;

    #endregion

    /// <summary>
    /// Replaced, not cleared, by InitBundles after the old views are destroyed.
    /// </summary>
    private List<ShopBundleItemView> bundlesViews = new List<ShopBundleItemView>();

    public Action OnPurchasedBundle;

    /// <summary>
    /// The services have to be cached here, before Show, Hide or a purchase callback uses them.
    /// </summary>
    public override void Prepare() {
      GetComponent<Canvas>().worldCamera = UIUtils.Instance.uiCamera;
      iapService = Services.Instance.GetService<PerudoServices.IAPService>();
      profileService = Services.Instance.GetService<PerudoServices.ProfileService>();
      screenService = Services.Instance.GetService<ScreenService>();

      InitBundles();
    }

    /// <summary>
    /// Rebuilding destroys every previous view first, so calling this again does not duplicate
    /// bundles.
    /// </summary>
    public void InitBundles() {
      bundlesViews.ForEach(v => {
                             Destroy(v.gameObject);
                           });

      bundlesViews = new List<ShopBundleItemView>();

      iapData.unlockablePackages.ForEach(bundle => {
                                           AddBundleItem(bundle);
                                         });
    }

    private void AddBundleItem(PerudoServices.IAPServiceData.PackageContent bundle) {
      PerudoServices.LanguageService ls = Services.Instance.GetService<PerudoServices.LanguageService>();
      ShopBundleItemView itemView;

      // The choice goes by the raw guid count. A bundle listing 5 guids uses the maxi layout even
      // if some of them do not resolve to items.
      if (bundle.unlockedGuids.Count < 5) {
        itemView = Instantiate(bundleItemTemplate, scroll.content, false);
      } else {
        itemView = Instantiate(maxiBundleItemTemplate, scroll.content, false);
      }

      itemView.Prepare(bundle);
      itemView.Show();
      itemView.OnStartBuy = () => {
                              UIUtils.Instance.ShowLoadingOverlay(new LoadingOverlaySetup() { text = ls.GetString("loading_shop_info") });
                            };
      itemView.OnEndBuy = OnBuyItem;

      bundlesViews.Add(itemView);
    }

    /// <summary>
    /// The mocked store gets a 3 second delay before the overlay closes, and a real store none. On
    /// success every bundle is refreshed, not only the one bought, so any other bundle whose items
    /// are now all unlocked also switches to purchased.
    /// </summary>
    private void OnBuyItem(bool status) {
      float delay = iapData.IsIAPMocked ? 3f : 0f;

      MonobehaviourTools.DelayInvoke(
          this, () => {
                  Kilogger.Debug("SHOP PANEL VIEW :: NATIVE IAP MODAL CLOSED, Purchased : " + status);

                  UIUtils.Instance.HideLoadingOverlay(() => {
                                                        if (!status) {
                                                          return;
                                                        }

                                                        bundlesViews.ForEach(b => {
                                                                              b.UpdatePurchasedStatus();
                                                                            });

                                                        if (OnPurchasedBundle != null) {
                                                          OnPurchasedBundle();
                                                        }
                                                      });
                }, delay);
    }

    /// <summary>
    /// onToggleClose runs only when this call closes the panel, after the exit slide completes.
    /// </summary>
    public void Toggle(Action onToggleClose) {
      if (panel.isOpen) {
        Hide(onToggleClose);
      } else {
        Show();
      }
    }

    /// <summary>
    /// The early return keeps an already open panel from logging the screen again, restarting the
    /// slide or re-entering the shop.
    /// </summary>
    public override void Show() {
      if (panel.isOpen) {
        return;
      }

      screenService.SetScreen(PerudoServices.Analytics.Screens.shop, PerudoServices.Analytics.Context.shop, PerudoServices.Analytics.ScreenPreviousNavAction.click_shop_button);

      gameObject.SetActive(true);
      panel.EnterFrom(Vector3.up, null, null);

      iapService.EnterShop();
    }

    /// <summary>
    /// ExitShop and onClose wait for the exit slide to finish, not for the call to return.
    /// </summary>
    public void Hide(Action onClose) {
      if (!panel.isOpen) {
        return;
      }

      panel.ExitTo(
          Vector3.up, () => {
                        gameObject.SetActive(true);

                        iapService.ExitShop();

                        if (onClose != null) {
                          onClose();
                        }
                      }, null);
    }

    public void ScrollToGuid(string guid) {
      // We'll find the item containing the guid

      ShopBundleItemView view = null;

      foreach (ShopBundleItemView bundle in bundlesViews) {
        if (bundle.ContainsGuid(guid)) {
          view = bundle;
          break;
        }
      }

      if (view != null) {
        // Then we'll scroll to that package, shifted to the item index - 2 to focus on the middle
        float index = view.transform.GetSiblingIndex() - 2;

        // The offset of 2 and the 3 subtracted from the count turn the position into a 0 to 1
        // scroll value. For example, with 8 bundles and the match at index 5, (5 - 2) / (8 - 3) =
        // 0.6.
        float barValue = index / (view.transform.parent.childCount - 3);

        scroll.horizontalNormalizedPosition = barValue;
      }
    }

    public override void Hide() {
      Hide(null);
    }
  }
}

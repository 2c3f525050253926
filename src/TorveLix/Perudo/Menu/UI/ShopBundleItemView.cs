/*
 * Shows one in-app purchase bundle. Prepare resolves the bundle's guids into avatar, cup and dice
 * unlockables and shows the store price or a localized "not available" string. It wires the buy
 * button to IAPService, which reports the start and end of a purchase through OnStartBuy and
 * OnEndBuy. It fills the preview images from the resolved items. UpdatePurchasedStatus and
 * ContainsGuid both read the unlockables list built in Prepare, so Prepare must run first.
 * ShopBundleMaxiItemView reuses all of this and then spreads up to five items over its images.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI {
  public class ShopBundleItemView : View<IAPServiceData.PackageContent> {
    #region Data

    [Header(@"Data")]
    [SerializeField]
    private PerudoAvatarsData perudoAvatars;

    [SerializeField]
    private PerudoCups perudoCups;

    [SerializeField]
    private PerudoDices perudoDices;

    #endregion

    #region UI

    [Header(@"Bundle")]
    [SerializeField]
    private Button button;

    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private TextMeshProUGUI currencyText;

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private GameObject buyButton;

    [SerializeField]
    private GameObject purchasedInfo;

    [SerializeField]
    protected Image mainImage;

    [SerializeField]
    protected Image secondaryImage;

    [SerializeField]
    protected Image thirdImage;

    #endregion


    /// <summary>
    /// Holds only the guids that matched a known avatar, cup or die, in the bundle's order. Guids
    /// that match nothing are left out.
    /// </summary>
    protected List<PerudoUnlockable> unlockables;
    public Action OnStartBuy;
    public Action<bool> OnEndBuy;

    public override void Prepare(IAPServiceData.PackageContent data) {
      base.Prepare(data);
      InitUnlockables(data.unlockedGuids);
      UpdatePurchasedStatus();

      IAPService iapService = Services.Instance.GetService<IAPService>();

      // The price may be unknown until the store finishes initializing, so the label is written
      // again when that event fires, in addition to the immediate read further down.
      iapService.OnIAPServiceInitialized +=
          () => {
              string price = iapService.GetProductPrice(data.bundleName);

              if (!string.IsNullOrEmpty(price)) {
                currencyText.text = price;
              } else {
                LanguageService ls = Services.Instance.GetService<LanguageService>();
                currencyText.text = ls.GetString("iap_not_available");
              }
            };

      // Clearing first means a repeated Prepare leaves one buy handler, not one per call.
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(
          () => {
              if (OnStartBuy != null) {
                OnStartBuy();
              }

              iapService.BuyNonConsumable(data.bundleName, (status, unlockables) => {
                                                             if (OnEndBuy != null) {
                                                               OnEndBuy(status);
                                                             }
                                                           });
            });

      nameText.text = data.name;
      descriptionText.text = data.description;

      string priceText = iapService.GetProductPrice(data.bundleName);

      if (!string.IsNullOrEmpty(priceText)) {
        currencyText.text = priceText;
      } else {
        LanguageService ls = Services.Instance.GetService<LanguageService>();
        currencyText.text = ls.GetString("iap_not_available");
      }

      // The images are filled from a copy, because each pick removes its item. For example, with
      // [cup A, die B], the avatar slot falls back to cup A, the cup slot then takes die B, and
      // the die slot gets null and keeps its current sprite.
      List<PerudoUnlockable> tempUnlockables = new List<PerudoUnlockable>(unlockables);
      PerudoUnlockable mainUnlockable = GetUnlockableOfTypeOrFirst<PerudoAvatarsData.PerudoAvatarData>(ref tempUnlockables);

      if (mainUnlockable != null && mainUnlockable.sprite != null) {
        mainImage.sprite = mainUnlockable.sprite;
      }

      PerudoUnlockable secondaryUnlockable = GetUnlockableOfTypeOrFirst<PerudoCup>(ref tempUnlockables);

      if (secondaryUnlockable != null && secondaryUnlockable.sprite != null) {
        secondaryImage.sprite = secondaryUnlockable.sprite;
      }

      PerudoUnlockable thirdUnlockable = GetUnlockableOfTypeOrFirst<PerudoDice>(ref tempUnlockables);

      if (thirdUnlockable != null && thirdUnlockable.sprite != null) {
        thirdImage.sprite = thirdUnlockable.sprite;
      }
    }

    public void UpdatePurchasedStatus() {
      // The bundle counts as purchased when no resolved item is still locked. An empty list also
      // counts as purchased, because Exists finds nothing.
      bool isPurchased = !unlockables.Exists(u => u.IsLocked);

      button.interactable = !isPurchased;
      purchasedInfo.SetActive(isPurchased);
      buyButton.SetActive(!isPurchased);
    }

    /// <summary>
    /// Guids are checked against avatars first, then cups, then dice. The first match wins, and a
    /// guid found nowhere is silently skipped.
    /// </summary>
    protected void InitUnlockables(List<string> unlockedGuids) {
      unlockables = new List<PerudoUnlockable>();
      unlockedGuids.ForEach(guid => {
                                PerudoAvatarsData.PerudoAvatarData avatar = perudoAvatars.avatars.Find(a => a.id == guid);

                                if (avatar != null) {
                                  unlockables.Add(avatar);

                                  return;
                                }

                                PerudoCup cup = perudoCups.cups.Find(c => c.id == guid);

                                if (cup != null) {
                                  unlockables.Add(cup);

                                  return;
                                }

                                PerudoDice dice = perudoDices.dices.Find(d => d.id == guid);

                                if (dice != null) {
                                  unlockables.Add(dice);

                                  return;
                                }
                              });
    }

    /// <summary>
    /// Takes the first item of type T, or the first remaining item when none has that type, and
    /// removes it from the list. Successive calls therefore never return the same entry. Returns
    /// null once the list is empty.
    /// </summary>
    protected PerudoUnlockable GetUnlockableOfTypeOrFirst<T>(ref List<PerudoUnlockable> unlockables) {
      if (unlockables.Count == 0) {
        return null;
      }

      PerudoUnlockable toReturn = unlockables.Find(u => u is T);

      if (toReturn == null) {
        toReturn = unlockables[0];
      }

      unlockables.Remove(toReturn);

      return toReturn;
    }

    public override void Show() {
      gameObject.SetActive(true);
    }

    public override void Hide() {
      gameObject.SetActive(false);
    }

    /// <summary>
    /// Only resolved items are searched, so a guid listed in the bundle but not found in any asset
    /// returns false.
    /// </summary>
    public bool ContainsGuid(string guid) {
      foreach (PerudoUnlockable unlockable in unlockables) {
        if (unlockable.id == guid) {
          return true;
        }
      }

      return false;
    }
  }

  /// <summary>
  /// Used by ShopPanelView for bundles of five or more guids. The base Prepare fills the first
  /// three images, and this override then replaces them with up to three avatars and adds a cup and
  /// a die.
  /// </summary>
  public class ShopBundleMaxiItemView : ShopBundleItemView {
    [SerializeField]
    private Image fourthImage;

    [SerializeField]
    private Image fifthImage;

    public override void Prepare(IAPServiceData.PackageContent data) {
      base.Prepare(data);

      // With 3 avatars, 1 cup and 1 die, each of the five images gets one item. With fewer
      // avatars, the avatar slots fall back to whatever comes first, which may take the cup or die
      // before their own slots.
      List<PerudoUnlockable> tempUnlockables = new List<PerudoUnlockable>(unlockables);
      PerudoUnlockable firstAvatar = GetUnlockableOfTypeOrFirst<PerudoAvatarsData.PerudoAvatarData>(ref tempUnlockables);

      if (firstAvatar != null && firstAvatar.sprite != null) {
        mainImage.sprite = firstAvatar.sprite;
      }

      PerudoUnlockable secondAvatar = GetUnlockableOfTypeOrFirst<PerudoAvatarsData.PerudoAvatarData>(ref tempUnlockables);

      if (secondAvatar != null && secondAvatar.sprite != null) {
        secondaryImage.sprite = secondAvatar.sprite;
      }

      PerudoUnlockable thirdAvatar = GetUnlockableOfTypeOrFirst<PerudoAvatarsData.PerudoAvatarData>(ref tempUnlockables);

      if (thirdAvatar != null && thirdAvatar.sprite != null) {
        thirdImage.sprite = thirdAvatar.sprite;
      }

      PerudoUnlockable firstCup = GetUnlockableOfTypeOrFirst<PerudoCup>(ref tempUnlockables);

      if (firstCup != null && firstCup.sprite != null) {
        fourthImage.sprite = firstCup.sprite;
      }

      PerudoUnlockable firstDice = GetUnlockableOfTypeOrFirst<PerudoDice>(ref tempUnlockables);

      if (firstDice != null && firstDice.sprite != null) {
        fifthImage.sprite = firstDice.sprite;
      }
    }
  }
}

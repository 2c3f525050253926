/*
 * Shows one unlockable item, such as a cup, die or avatar, with its localized title, sprite, lock
 * or buy badge and animator state. A click selects the item when it is unlocked. When it is locked
 * but purchasable, the click raises OnShopAsked with the item's id. The view tracks the item's
 * selection changes and the language service, and removes both subscriptions in OnDestroy.
 */
using System;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI {
  public class UnlockableView : View<PerudoUnlockable> {
    /// <summary>
    /// The hashes are computed once and shared by every instance for SetBool.
    /// </summary>
    private static int ANIM_LOCKED = Animator.StringToHash("locked");
    private static int ANIM_SELECTED = Animator.StringToHash("selected");

    #region UI

    [SerializeField]
    private Button button;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private Image item;

    [SerializeField]
    private Image lockImage;

    [SerializeField]
    private Image buyImage;

    [SerializeField]
    private RuntimeAnimatorController defaultAnimator;

    [SerializeField]
    private RuntimeAnimatorController avatarController;

    #endregion

    private LanguageService langServ;

    public event Action<string> OnShopAsked;

    /// <summary>
    /// The old item's handler is removed first, so a reused view stops reacting to selection
    /// changes of the item it showed before.
    /// </summary>
    public override void Prepare(PerudoUnlockable unlockable) {
      if (viewData) {
        viewData.OnSelectionChanged -= UpdateView;
      }

      base.Prepare(unlockable);

      // Listeners are cleared first, so repeated Prepare calls keep a single click handler.
      button.onClick.RemoveAllListeners();
      // A locked item that is not purchasable does nothing on click.
      button.onClick.AddListener(
          () => {
            if (!viewData.IsLocked) {
              Select();
            } else if (viewData.isPurchasable && OnShopAsked != null) {
              OnShopAsked(viewData.id); // We ask main screen switchers to show the shop on that item
            }
          });

      if (langServ == null) {
        langServ = Services.Instance.GetService<LanguageService>();
      }

      UpdateName();

      langServ.OnLanguageChanged -= UpdateName;
      langServ.OnLanguageChanged += UpdateName;

      item.sprite = unlockable.sprite;

      // The default controller is restored first, so a view reused for a non-avatar item does not
      // keep the avatar controller.
      animator.runtimeAnimatorController = defaultAnimator;

      if (unlockable is PerudoAvatarsData.PerudoAvatarData) {
        animator.runtimeAnimatorController = avatarController;
      }

      // When the view is already active, Unity will not call OnEnable again, so it is called here
      // to subscribe to the new item now.
      if (isActiveAndEnabled) {
        OnEnable();
      }
    }

    private void OnEnable() {
      if (viewData != null) {
        viewData.OnSelectionChanged -= UpdateView;
        viewData.OnSelectionChanged += UpdateView;
      }
    }

    public void OnDestroy() {
      if (viewData) {
        viewData.OnSelectionChanged -= UpdateView;
      }
      if (langServ != null) {
        langServ.OnLanguageChanged -= UpdateName;
      }
    }

    public override void Show() {
      gameObject.SetActive(true);
      UpdateView();
    }

    public override void Hide() {
      gameObject.SetActive(false);
    }

    private void Select() {
      viewData.SetSelected();
    }

    public void UpdateView() {
      UpdateLocked();
      UpdateSelected();
    }

    /// <summary>
    /// A locked item shows either the buy badge or the lock icon depending on isPurchasable. An
    /// unlocked item shows neither. The animator is only updated while the view is active and
    /// enabled.
    /// </summary>
    public void UpdateLocked() {
      lockImage.gameObject.SetActive(viewData.IsLocked && !viewData.isPurchasable);
      buyImage.gameObject.SetActive(viewData.IsLocked && viewData.isPurchasable);

      if (isActiveAndEnabled) {
        animator.SetBool(ANIM_LOCKED, viewData.IsLocked);
      }
    }

    public void UpdateSelected() {
      if (isActiveAndEnabled) {
        animator.SetBool(ANIM_SELECTED, viewData.IsSelected);
      }
    }

    private void UpdateName() {
      title.text = langServ.GetString(viewData.name);
    }
  }
}

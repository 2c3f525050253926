/*
 * Shows a player's profile badge, with name and avatar, on a slideable panel, and refreshes it
 * when the profile's avatar or the app language changes. Prepare moves the avatar-change
 * subscription from the old profile to the new one, hooks the language event, then fills the UI;
 * OnDestroy removes both subscriptions. Enter and Exit slide the panel in from and out to the
 * right. OpenedPosition and ResetPosition tween the panel toward a target transform or back to its
 * original place, shrinking or restoring the title at the same pace.
 */
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using TMPro;
using UnityEngine;
using quarefen.VSS;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProfileBadgeView : View<Profile>
{
    [SerializeField] private SlideablePanel panel;
    [SerializeField] private RectTransform openedTarget;
    [SerializeField] private ButtonPunchable badgeButton;
    [SerializeField] private TextMeshProUGUI userName;
    [SerializeField] private Ease easingFunction;
    [SerializeField] private Image avatarImage;
    [SerializeField] private GameObject title;

    public System.Action OnBadgeClick;

    private void Awake()
    {
        // The panel starts inactive; only Show or Enter activates it.
        Hide();
        // OnBadgeClick is read at click time, so a listener assigned after Awake is still called.
        badgeButton.onClick += () =>
        {
            if (OnBadgeClick != null)
                OnBadgeClick();
        };
    }

    public override void Prepare(Profile profile)
    {
        // Detaches from the previous profile before base.Prepare runs; otherwise the old profile
        // would keep refreshing this badge.
        if (viewData != null)
        {
            viewData.OnAvatarChanged -= UpdateProfile;
        }

        base.Prepare(profile);

        // Removing before adding means preparing twice with the same profile leaves a single
        // handler.
        viewData.OnAvatarChanged -= UpdateProfile;
        viewData.OnAvatarChanged += UpdateProfile;

        LanguageService languageService = Services.Instance.GetService<LanguageService>();
        if(languageService!=null)
        {
            // Same remove-then-add pattern; this subscription is skipped when no language service
            // is registered.
            languageService.OnLanguageChanged -= UpdateProfile;
            languageService.OnLanguageChanged += UpdateProfile;
        }

        UpdateProfile();
    }

    private void OnDestroy()
    {
        if (viewData != null)
        {
            viewData.OnAvatarChanged -= UpdateProfile;
        }

        // During teardown the services instance may already be gone, so its existence is checked
        // before the lookup.
        if (Services.Instance)
        {
            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            if (languageService != null)
            {
                languageService.OnLanguageChanged -= UpdateProfile;
            }
        }
    }

    private void UpdateProfile()
    {
        // Default profiles show the localized "unknown_pirate" string instead of a stored name; it
        // is looked up on each refresh so a language change shows up.
        if (viewData.IsDefaultProfile)
        {
            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            userName.text = languageService.GetString("unknown_pirate");
        }
        else{
            userName.text = viewData.UserName;
        }
        
        avatarImage.sprite = viewData.AvatarData.sprite;
        Debug.Log("Name set : "+userName.text);
    }

    public override void Show()
    {
        panel.gameObject.SetActive(true);
    }

    public override void Hide()
    {
        panel.gameObject.SetActive(false);
    }

    public void Enter()
    {
        Show();
        panel.EnterFrom(Vector3.right);
    }
    public void Exit()
    {
        panel.ExitTo(Vector3.right,null, Hide);
    }

    /// <summary>
    /// Scale tweens to openedTarget's x scale and position to its world position, while the title
    /// shrinks to zero over the same time.
    /// </summary>
    public void OpenedPosition(float time)
    {
        MoveTo(openedTarget.localScale.x, openedTarget.position, time);
        title.transform.DOKill();
        title.transform.DOScale(0, time).SetEase(easingFunction);
    }
    public void ResetPosition(float time)
    {
        // Returns to unit scale at the panel's recorded originalPos and grows the title back to
        // full size.
        MoveTo(1, panel.originalPos, time);
        title.transform.DOKill();
        title.transform.DOScale(1, time).SetEase(easingFunction);
    }

    private void MoveTo(float scale, Vector3 position, float time)
    {
        // Stops running tweens on the panel first, so a reset started mid-open does not compete
        // with the open tweens.
        panel.transform.DOKill();
        panel.transform.DOScale(scale, time).SetEase(easingFunction);
        panel.transform.DOMove(position, time, false).SetEase(easingFunction);
    }

}

/*
 * Runs the profile menu as a state machine over ProfileMenuState. The menu has a badge that stays
 * on screen and a sliding main panel whose page is profile, achievements, dice, cups or avatars.
 * Prepare must run first: it activates the object, fetches ProfileService, wires the panel buttons
 * and the badge click to SetState, and forwards shop requests from the dice, cups and avatars
 * panels through OnShopAsked. The state hooks then move the badge, slide the main panel in or out
 * and flip it to the right page, where the ShowX methods keep one page active at a time. Profile
 * data reaches the views through LoadedProfile, both in Prepare and on each login.
 */
using System;
using quarefen.statemachine;
using quarefen.VSS;
using UnityEngine;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;

namespace TorveLix.Perudo.Menu.UI
{
    public class ProfileController : StateMachine<ProfileMenuState>
    {
        public event Action<String> OnShopAsked;

        /// <summary>
        /// Null until Prepare runs, which is why OnDestroy checks it before unsubscribing.
        /// </summary>
        ProfileService profileService;
        [SerializeField]
        Canvas canvas;
        [SerializeField]
        ProfileBadgeView profileBadge;
        [SerializeField]
        SlideablePanel mainPanel;
        [SerializeField]
        ProfilePanelView profilePanel;
        [SerializeField]
        AchievementsPanelView achievementsPanel;
        [SerializeField]
        DicesPanelView dicesPanel;
        [SerializeField]
        CupsPanelView cupsPanel;
        [SerializeField]
        AvatarsPanelView avatarsPanel;

        /// <summary>
        /// Duration passed to the badge position animations on each state change that moves the
        /// badge.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        float openingTime = .5F;

        //Events
        public Action onOpen;

        private void Awake()
        {
            gameObject.SetActive(false); // init : cache l'UI en attendant l'init
        }

        public void Prepare()
        {
            canvas.worldCamera = UIUtils.Instance.uiCamera; // Il a besoin d'être setté pour le local hit
            gameObject.SetActive(true);


            profileService = Services.Instance.GetService<ProfileService>();

            // Removing before adding keeps a single LoadedProfile subscription even if Prepare
            // runs more than once.
            profileService.OnLogin -= LoadedProfile;
            profileService.OnLogin += LoadedProfile;

            profilePanel.OnLogoutButton += () =>
            {
                profileService.Logout(null);
            };

            profilePanel.OnAchievementsButton += () =>
            {
                SetState(ProfileMenuState.Achievements);
            };

            profilePanel.OnCupButton += () =>
            {
                SetState(ProfileMenuState.Cups);
            };

            profilePanel.OnDicesButton += () =>
            {
                SetState(ProfileMenuState.Dices);
            };

            profilePanel.OnLoginButton += () =>
            {
                profileService.LoginAndGetProfile((success) =>
                {
                    Kilogger.Info("PROFILE VIEW :: LOGIN " + success);
                }, ConnectPath.organic, true);
            };

            // Assigned with = rather than +=, so it replaces any earlier badge handler. From
            // Profile a click reports the avatar screen and goes to Avatars. From any other state,
            // such as Badge or Cups, it reports the profile screen and goes back to Profile.
            profileBadge.OnBadgeClick = () =>
            {
                ScreenService ss = Services.Instance.GetService<ScreenService>();
                switch (CurrentState)
                {
                    case ProfileMenuState.Profile:
                        ss.SetScreen(Screens.avatar_selection, Context.menu, ScreenPreviousNavAction.click_avatar_button);
                        SetState(ProfileMenuState.Avatars);
                        break;
                    default:
                        ss.SetScreen(Screens.profile, Context.menu, ScreenPreviousNavAction.click_profile_button);
                        SetState(ProfileMenuState.Profile);
                        break;
                }
            };


            achievementsPanel.Prepare();

            dicesPanel.Prepare();
            dicesPanel.OnShopAsked += (guid) =>
            {
                // Each panel's shop request is passed on with its guid unchanged, and the null
                // check skips the call when nothing is subscribed.
                if (OnShopAsked != null)
                    OnShopAsked(guid);
            };

            cupsPanel.Prepare();
            cupsPanel.OnShopAsked += (guid) =>
            {
                if (OnShopAsked != null)
                    OnShopAsked(guid);
            };

            avatarsPanel.Prepare();
            avatarsPanel.OnShopAsked += (guid) =>
            {
                if (OnShopAsked != null)
                    OnShopAsked(guid);
            };

            mainPanel.Hide();

            // Fills the panel and badge with whatever profile the service holds now, without
            // waiting for a login event.
            LoadedProfile();
        }

        private void LoadedProfile()
        {
            profilePanel.Prepare(profileService.Profile);
            profileBadge.Prepare(profileService.Profile);
        }
        /// <summary>
        /// Show brings the badge in with the main panel hidden, while Hide only takes the badge out
        /// and leaves the panel as it is.
        /// </summary>
        public void Show()
        {
            profileBadge.Enter();
            mainPanel.Hide();
        }
        public void Hide()
        {
            profileBadge.Exit();
        }
        private void OnDestroy()
        {
            if (profileService != null)
            {
                profileService.OnLogin -= LoadedProfile;
            }
        }
        public void ToBadge()
        {
            SetState(ProfileMenuState.Badge);
        }

        /// <summary>
        /// Always resets the page to profile, so reopening never lands on the page that was open
        /// last.
        /// </summary>
        public void MainEnter()
        {
            mainPanel.EnterFrom(Vector3.right);
            ShowProfile();
        }

        public void MainExit()
        {
            mainPanel.ExitTo(Vector3.right);
        }

        public void ShowProfile()
        {
            // The profile page is switched through its GameObject rather than its Show method,
            // which would also report the profile screen.
            profilePanel.gameObject.SetActive(true);
            achievementsPanel.Hide();
            dicesPanel.Hide();
            cupsPanel.Hide();
            avatarsPanel.Hide();
        }

        public void ShowAchievements()
        {
            profilePanel.gameObject.SetActive(false);
            achievementsPanel.Show();
            dicesPanel.Hide();
            cupsPanel.Hide();
            avatarsPanel.Hide();
        }

        public void ShowDices()
        {
            profilePanel.gameObject.SetActive(false);
            achievementsPanel.Hide();
            dicesPanel.Show();
            cupsPanel.Hide();
            avatarsPanel.Hide();
        }

        public void ShowCups()
        {
            profilePanel.gameObject.SetActive(false);
            achievementsPanel.Hide();
            dicesPanel.Hide();
            cupsPanel.Show();
            avatarsPanel.Hide();
        }

        public void ShowAvatars()
        {
            profilePanel.gameObject.SetActive(false);
            achievementsPanel.Hide();
            dicesPanel.Hide();
            cupsPanel.Hide();
            avatarsPanel.Show();
        }

        #region States Logic
        private void Badge_EnterState()
        {
            // PreviousState is empty only for the first state ever set, so that first entry skips
            // the badge reset and the slide-out.
            if (!PreviousState.HasValue) //to be sure bagde is in correct position on start
                return;
            profileBadge.ResetPosition(openingTime);
            MainExit();
        }

        /// <summary>
        /// Badge is the closed state, so leaving it for any other state slides the main panel in on
        /// the profile page and raises onOpen.
        /// </summary>
        private void Badge_ExitState()
        {
            MainEnter();

            if (onOpen != null)
            {
                onOpen();
            }
        }

        /// <summary>
        /// Only Profile puts the badge in its opened position, while each sub-page resets it.
        /// </summary>
        private void Profile_EnterState()
        {
            profileBadge.OpenedPosition(openingTime);
        }

        private void Achievements_EnterState()
        {
            profileBadge.ResetPosition(openingTime);
            // Besides flipping to the achievements page, this also passes
            // UpdateAchievementsLastSeen to the flip.
            mainPanel.Flip(ShowAchievements, achievementsPanel.UpdateAchievementsLastSeen);
        }
        /// <summary>
        /// Returning to Profile from a sub-page is handled per transition because
        /// Profile_EnterState does not flip the panel. Entering Profile from Badge gets its page
        /// from MainEnter instead.
        /// </summary>
        private void Achievements_Profile_Transition()
        {
            mainPanel.Flip(ShowProfile);
        }

        private void Dices_EnterState()
        {
            profileBadge.ResetPosition(openingTime);
            mainPanel.Flip(ShowDices);
        }
        private void Dices_Profile_Transition()
        {
            mainPanel.Flip(ShowProfile);
        }

        private void Cups_EnterState()
        {
            profileBadge.ResetPosition(openingTime);
            mainPanel.Flip(ShowCups);
        }
        private void Cups_Profile_Transition()
        {
            mainPanel.Flip(ShowProfile);
        }

        private void Avatars_EnterState()
        {
            profileBadge.ResetPosition(openingTime);
            mainPanel.Flip(ShowAvatars);
        }
        private void Avatars_Profile_Transition()
        {
            mainPanel.Flip(ShowProfile);
        }
        #endregion
    }
}

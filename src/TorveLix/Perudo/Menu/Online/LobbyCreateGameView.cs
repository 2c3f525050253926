/*
 * Edits the settings for a new online game and hands them to OnCreate once they pass checks.
 * OnlineGameSettings is the shared state. Awake wires each widget to write into it, Prepare
 * supplies it together with the popups and services and fills the buddy list, and UpdateSettings
 * pushes it back into the widgets. Two tabs switch between an open game, set by name, password,
 * ranked flag, player count and karma, and an invitation game, where up to five buddies are
 * picked.
 */
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Commons.Data;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using quarefen.tools;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.Online
{
    /// <summary>
    /// Serializable settings data edited by LobbyCreateGameView. The field initializers are the
    /// defaults a new instance starts with, such as two players and an empty password.
    /// </summary>
    [Serializable]
    public class OnlineGameSettings
    {
        public enum GameType
        {
            Open,
            Invite
        }

        public GameType gameType;
        public string gameName = string.Empty;
        public KarmaLevel karmaLevel;
        public bool isRanked;
        public bool isPrivate;
        public int firstPlayer = 1;
        public int playersCount = 2;
        public int playerClock = 600;
        public string password = string.Empty;
        /// <summary>
        /// UpdateToSelectedBuddies replaces this whole list with the ids of the currently selected
        /// buddies.
        /// </summary>
        public List<int> inviteIds = new List<int>();
    }

    public class LobbyCreateGameView : View<OnlineGameSettings>
    {
        [SerializeField]
        private TMP_InputField gameName;

        [SerializeField]
        private Button createButton;

        [SerializeField]
        private TextMeshProUGUI startButtonText;

        [SerializeField]
        private TextMeshProUGUI inviteButtonText;


        [Header("Ranked toggles")]
        [SerializeField]
        private Toggle rankedToggle;

        [SerializeField]
        private AudioClip onClip, offClip;


        [Header("Game type tabs")]
        [SerializeField]
        private Toggle openSettingsTab;

        [SerializeField]
        private Toggle invitationSettingsTab;

        [SerializeField]
        private GameObject openSettings;

        [SerializeField]
        private GameObject invitationSettings;


        [Header("Open Game options")]
        [SerializeField]
        private PlayerCountSprites playerCountSprites;

        [SerializeField]
        private Button playerCountButtons;

        [SerializeField]
        private Image playerCountImage;

        [SerializeField]
        private Toggle passwordToggle;
        
        [SerializeField]
        private GameObject passwordPanel;

        [SerializeField]
        private TMP_InputField passwordField;

        [SerializeField]
        private Button KarmaButton;

        [SerializeField]
        private KarmaToggle karmaToggle;
        
        [SerializeField]
        private AudioClip buttonClip;

        /// <summary>
        /// Invoked with the settings only after the create button's checks pass.
        /// </summary>
        public Action<OnlineGameSettings> OnCreate;



        private PlayerCountPopup playerCountPopup;
        private PopupView popupView;

        private ProfileService profileService;


        [Header("Invitation game")]
        [SerializeField]
        private ScrollRect buddiesScroll;

        [SerializeField]
        private LobbyPlayerView buddyViewTemplate;

        [SerializeField]
        private GameObject noBuddiesMsg;

        private PlayersService playersService;
        /// <summary>
        /// One view per buddy, kept unique by globalId.
        /// </summary>
        private List<LobbyPlayerView> buddiesViews = new List<LobbyPlayerView>();

        /// <summary>
        /// These listeners read viewData, profileService, playerCountPopup and popupView, so
        /// Prepare must have run before the user interacts with any widget.
        /// </summary>
        private void Awake()
        {
            // Open Games fields
            gameName.onEndEdit.AddListener(text => viewData.gameName = text);

            // The toggle is inverted: on means no password. isPrivate is therefore its negation,
            // the password panel shows only when the toggle is off, and its sounds are swapped
            // compared with the ranked toggle.
            passwordToggle.onValueChanged.AddListener(state =>
            {
                viewData.isPrivate = !state;
                passwordPanel.SetActive(viewData.isPrivate);
                AudioManager.Instance.PlayShortOneShot(state ? offClip : onClip);
            });

            passwordField.onEndEdit.AddListener(text => viewData.password = text);

            rankedToggle.onValueChanged.AddListener(state =>
            {
                viewData.isRanked = state;
                rankedToggle.animator.SetBool(TOGGLE_STATE, state);
                AudioManager.Instance.PlayShortOneShot(state ? onClip : offClip);
            });

            // The popup result becomes both the stored player count and the key for the count
            // sprite. The cancel callback does nothing, so the previous count stays.
            playerCountButtons.onClick.AddListener(() => playerCountPopup.Show(result =>
            {
                viewData.playersCount = result;
                playerCountImage.sprite = playerCountSprites[result];
            }, () => { }));

            KarmaButton.onClick.AddListener(() =>
            {
                // Moves to the next level and keeps advancing while it is above the player's own
                // karma, so the stored minimum never exceeds the profile's karma. The loop ends
                // only when Next reaches such a level.
                var karmaLevel = viewData.karmaLevel.Next();

                while (karmaLevel > profileService.Profile.Karma)
                {
                    karmaLevel = karmaLevel.Next();
                }

                viewData.karmaLevel = karmaLevel;

                karmaToggle.SetSelectedLevel(viewData.karmaLevel);
            });

            // Game type switch tabs
            openSettingsTab.onValueChanged.AddListener(isOn => SwitchGameType(isOn));
            // The language service is fetched once here and captured by the create handler.
            var ls = Services.Instance.GetService<LanguageService>();
            // The checks run in order. For a private open game with an empty password, a password
            // alert comes first, and the empty-name check runs when that alert is confirmed.
            // Otherwise an empty name alone is reported. Either alert path returns without calling
            // OnCreate, and the name check applies to invitation games too.
            createButton.onClick.AddListener(() =>
            {
                if (viewData.gameType == OnlineGameSettings.GameType.Open && viewData.isPrivate && viewData.password == string.Empty)
                {
                    var missingPasswordAlert = new PopupViewData()
                    {
                        message = ls.GetString("feedback_password_game"),
                        popupType = quarefen.VSS.defaults.PopupType.alert,
                        yesText = ls.GetString("ok"),
                        titleText = ls.GetString("error")
                    };

                    popupView.Prepare(missingPasswordAlert);
                    popupView.Show((value) =>
                    {
                        // Running the name check from the password alert's confirm callback lets
                        // both problems be reported in turn.
                        if (viewData.gameName == string.Empty)
                        {
                            var emptyNameAlert = new PopupViewData()
                            {
                                message = ls.GetString("feedback_empty_game_name"),
                                popupType = quarefen.VSS.defaults.PopupType.alert,
                                yesText = ls.GetString("ok"),
                                titleText = ls.GetString("error")
                            };

                            popupView.Prepare(emptyNameAlert);
                            popupView.Show(value2 =>
                            {

                            }, () =>
                            {

                            });
                        }
                        return;
                    }, null);
                    return;
                }
                else if (viewData.gameName == string.Empty)
                {
                    var emptyNameAlert = new PopupViewData()
                    {
                        message = ls.GetString("feedback_empty_game_name"),
                        popupType = quarefen.VSS.defaults.PopupType.alert,
                        yesText = ls.GetString("ok"),
                        titleText = ls.GetString("error")
                    };

                    popupView.Prepare(emptyNameAlert);
                    popupView.Show(value =>
                    {

                    }, () =>
                    {

                    });
                    return;
                }

                if (OnCreate != null) OnCreate(viewData);
                 
                
            });
        }



        /// <summary>
        /// Stores the popups that the button handlers use and looks up the services. Handlers are
        /// removed before being added, so repeated calls leave one subscription each. It then syncs
        /// the buddy views with the current player list, resets the game name to the profile
        /// default and pushes all settings into the widgets.
        /// </summary>
        public void Prepare(OnlineGameSettings data, PlayerCountPopup playerCountPopup, PopupView popupView)
        {
            base.Prepare(data);

            this.playerCountPopup = playerCountPopup;
            this.popupView = popupView;
            profileService = Services.Instance.GetService<ProfileService>();

            playersService = Services.Instance.GetService<PlayersService>();

            playersService.OnBuddyAdded -= AddBuddyView;
            playersService.OnBuddyAdded += AddBuddyView;

            playersService.OnBuddyRemoved -= RemoveBuddyView;
            playersService.OnBuddyRemoved += RemoveBuddyView;

            playersService.OnPlayersUpdated -= UpdateBuddiesViews;
            playersService.OnPlayersUpdated += UpdateBuddiesViews;

            UpdateBuddiesViews(playersService.players);

            profileService.OnLogin -= UpdateGameName;
            profileService.OnLogin += UpdateGameName;

            // UpdateGameName overwrites any stored game name with the profile-based default, both
            // on this call and on each login.
            UpdateGameName();
            UpdateSettings();
        }

        public void OnDestroy()
        {
            // Unsubscribing is skipped when the service locator or a service reference is no
            // longer available.
            if (Services.Instance != null)
            {
                if (playersService)
                {
                    playersService.OnBuddyAdded -= AddBuddyView;
                    playersService.OnBuddyRemoved -= RemoveBuddyView;
                    playersService.OnPlayersUpdated -= UpdateBuddiesViews;
                }

                if (profileService)
                {
                    profileService.OnLogin -= UpdateGameName;
                }
            }
        }

        /// <summary>
        /// Stale views are removed before new ones are added. FindAll returns a separate list, so
        /// RemoveBuddyView can remove from buddiesViews while that list is walked.
        /// </summary>
        private void UpdateBuddiesViews(LobbyPlayerList players)
        {
            // Remove views of no more buddies
            buddiesViews
                .FindAll(view => !players.Exists(player => player.IsBuddy && player.globalId == view.globalId))
                .ForEach(view =>
                {
                    RemoveBuddyView(view);
                });

            // Add views of new buddies
            players.ForEach(player =>
            {
                // Only buddies that have no view yet are added; non-buddies and known globalIds
                // are skipped.
                if (!player.IsBuddy || buddiesViews.Exists(view => player.globalId == view.globalId)) return;

                AddBuddyView(player);
            });
        }

        private void AddBuddyView(LobbyPlayer player)
        {
            // This method is also subscribed to OnBuddyAdded, so it ignores ids that already have
            // a view.
            if (buddiesViews.Exists(v => player.globalId == v.globalId)) return;

            var view = Instantiate(buddyViewTemplate, buddiesScroll.content, false);
            view.Prepare(player);
            // Each click flips this view's selection and then recomputes the invite list and the
            // selection limit for all views.
            view.OnClick += () =>
            {
                view.IsSelected = !view.IsSelected;
                UpdateToSelectedBuddies();
            };
            view.Show();
            view.IsSelectable = true;

            buddiesViews.Add(view);
            noBuddiesMsg.SetActive(false);
        }

        /// <summary>
        /// Handler for OnBuddyRemoved. An id with no view is ignored.
        /// </summary>
        private void RemoveBuddyView(int globalId)
        {
            var targetView = buddiesViews.Find(v => v.globalId == globalId);
            if (targetView == null) return;

            RemoveBuddyView(targetView);
        }

        private void RemoveBuddyView(LobbyPlayerView view)
        {
            buddiesViews.Remove(view);
            Destroy(view.gameObject);

            // The no-buddies message reappears once the last view is removed.
            noBuddiesMsg.SetActive(buddiesViews.Count <= 0);
        }

        private void UpdateToSelectedBuddies()
        {
            // Example: with four buddies selected, every view stays selectable. Selecting a fifth
            // makes all views unselectable, including the selected ones.
            var selectedPlayers = buddiesViews.FindAll(v => v.IsSelected);

            // Selected players can only be 5
            buddiesViews.ForEach(v => v.IsSelectable = selectedPlayers.Count < 5);

            // Save invite info
            viewData.inviteIds = selectedPlayers.ConvertAll(p => p.globalId);

            // Change the text button at the bottom
            createButton.interactable = selectedPlayers.Count > 0;

            // With nothing selected, the create button is disabled and its text says that no
            // player is selected.
            var ls = Services.Instance.GetService<LanguageService>();
            if (selectedPlayers.Count == 0)
            {
                inviteButtonText.text = ls.GetString("no_player_selected");
            }
            else
            {
                inviteButtonText.text = ls.GetString("invite");
            }
        }

        private void UpdateGameName()
        {
            var languageService = Services.Instance.GetService<LanguageService>();
            // The default name is built from the "default_game_name" string and the profile's user
            // name. It is written both to the settings and to the input field.
            viewData.gameName = languageService.GetString("default_game_name", profileService.Profile.UserName);
            gameName.text = viewData.gameName;
        }   

        /// <summary>
        /// Pushes each stored setting into its widget. Setting isOn on a toggle can fire its Awake
        /// listener, which writes the same value back and may play its sound.
        /// </summary>
        private void UpdateSettings()
        {
            gameName.text = viewData.gameName;
            rankedToggle.isOn = viewData.isRanked;
            passwordToggle.isOn = !viewData.isPrivate;
            passwordPanel.SetActive(viewData.isPrivate);
            passwordField.text = viewData.password;
            playerCountImage.sprite = playerCountSprites[viewData.playersCount];
            karmaToggle.SetSelectedLevel(viewData.karmaLevel);
        }

        /// <summary>
        /// Shows the panel for the chosen type and switches the bottom button text. An open game
        /// can be created at once, while an invitation game rechecks the buddy selection, which
        /// disables creation when no buddy is selected.
        /// </summary>
        private void SwitchGameType(bool isOpen)
        {
            viewData.gameType = isOpen ? OnlineGameSettings.GameType.Open : OnlineGameSettings.GameType.Invite;

            openSettings.SetActive(isOpen);
            // Each tab's animator is driven only while that tab is active in the hierarchy.
            if (openSettingsTab.gameObject.activeInHierarchy)
                openSettingsTab.animator.SetBool(TOGGLE_STATE, isOpen);

            invitationSettings.SetActive(!isOpen);
            if (invitationSettingsTab.gameObject.activeInHierarchy)
                invitationSettingsTab.animator.SetBool(TOGGLE_STATE, !isOpen);

            inviteButtonText.gameObject.SetActive(!isOpen);
            startButtonText.gameObject.SetActive(isOpen);

            if (isOpen)
            {
                createButton.interactable = true;
            }
            else
            {
                UpdateToSelectedBuddies();
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            // Turning the open tab on fires its listener if the tab was off, which switches to an
            // open game first. The explicit call below then applies the stored game type, which
            // covers the case where the tab was already on and no listener ran.
            openSettingsTab.isOn = true;
            SwitchGameType(viewData.gameType == OnlineGameSettings.GameType.Open);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        internal void Toggle(bool state)
        {
            if (state)
            {
                Show();
                // The click sound plays only when the view opens.
                AudioManager.Instance.PlayShortOneShot(buttonClip);
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Hash of the animator's "isOn" parameter, computed once and used for both tab toggles and
        /// the ranked toggle.
        /// </summary>
        private static int TOGGLE_STATE = Animator.StringToHash("isOn");
    }
}

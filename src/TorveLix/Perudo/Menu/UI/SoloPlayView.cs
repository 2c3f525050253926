/*
 * Collects the settings for a solo game: player count, difficulty and environment, which the
 * player changes through popups and a map picker. Prepare stores the popups and applies the
 * initial values, and the buttons wired in Awake open those popups. Show attaches the play button.
 * On submit, the settings are completed with a player list, made of the local profile followed by
 * AI opponents, and handed to the onSubmit callback.
 */
using System;
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Commons.Data;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI {
  /// <summary>
  /// Input for Prepare. The popups come from the caller and are reused, not created by this view.
  /// </summary>
  public class SoloPlayViewData {
    public DifficultyPopup difficultyPopup;
    public PlayerCountPopup playerCountPopup;
    public int initialPlayerCount;
    public PerudoDifficulty initialDifficulty;
    public PerudoEnvironmentType initialEnvironment;
    public Profile localPlayerProfile;
  }

  /// <summary>
  /// The result passed to onSubmit. SubmitGame fills players, while the other fields are kept up to
  /// date as the player makes choices.
  /// </summary>
  public class SoloGameSettings {
    public int playerCount;
    public PerudoDifficulty difficulty;
    public List<PlayerGraphicData> players;
    public PerudoEnvironmentType environment;
  }

  public class SoloPlayView : FormView<SoloPlayViewData, SoloGameSettings> {
    #region Data

    [Header(@"Data")]
    [SerializeField]
    private PlayerCountSprites playerCountSprites;

    [SerializeField]
    private DifficultySprites difficultySprites;

    [SerializeField]
    private AIProfiles aiProfiles;

    [SerializeField]
    private PerudoColors playerColors;

    #endregion

    #region UI

    [Header(@"UI")]
    [SerializeField]
    private MapOrEnvironmentView mapOrEnvironment;

    [SerializeField]
    private Button difficultyButton;

    [SerializeField]
    private Image difficultyImage;

    [SerializeField]
    private Button playerCountButton;

    [SerializeField]
    private Image playerCountImage;

    [SerializeField]
    private Button playButton;

    #endregion

    private DifficultyPopup difficultyPopup;

    private PlayerCountPopup playerCountPopup;

    private SoloGameSettings gameSettings;

    #region Lifecycle

    /// <summary>
    /// The handlers read the popup fields when clicked, so they work once Prepare has stored the
    /// popups. A click before Prepare would find them unset.
    /// </summary>
    private void Awake() {
      playerCountButton.onClick.AddListener(() => {
                                              playerCountPopup.Show(pc => {
                                                                      UpdatePlayerCount(pc);
                                                                    }, null);
                                            });

      difficultyButton.onClick.AddListener(() => {
                                             difficultyPopup.Show(d => {
                                                                    UpdateDifficulty(d);
                                                                  }, null);
                                           });
    }

    #endregion

    #region Popup view controls

    /// <summary>
    /// A new settings object is created on each Prepare, so choices from an earlier session do not
    /// carry over. The two Update calls also refresh the button images.
    /// </summary>
    public override void Prepare(SoloPlayViewData data) {
      gameSettings = new SoloGameSettings();

      viewData = data;

      mapOrEnvironment.Prepare(data.initialEnvironment);

      playerCountPopup = data.playerCountPopup;
      difficultyPopup = data.difficultyPopup;

      UpdatePlayerCount(data.initialPlayerCount);
      UpdateDifficulty(data.initialDifficulty);
    }

    public override void Show(Action<SoloGameSettings> onSubmit, Action onCancel) {
      gameObject.SetActive(true);

      mapOrEnvironment.Show(environment => {
                              gameSettings.environment = environment;
                            });

      // Listeners are cleared first, so each Show leaves only one submit handler bound to its own
      // callback.
      playButton.onClick.RemoveAllListeners();
      playButton.onClick.AddListener(() => {
                                       if (onSubmit != null) {
                                         SubmitGame(onSubmit);
                                       }
                                     });
    }

    public override void Hide() {
      gameObject.SetActive(false);
    }

    /// <summary>
    /// The player list is rebuilt on every submit, so pressing play twice does not add the players
    /// twice.
    /// </summary>
    private void SubmitGame(Action<SoloGameSettings> onSubmit) {
      gameSettings.players = new List<PlayerGraphicData>();

      ProfileService profileService = Services.Instance.GetService<ProfileService>();

      gameSettings.players.Add(
          new PlayerGraphicData {
                                    avatar = profileService.Profile.Avatar,
                                    color = playerColors[0],
                                    aiProfile = null,
                                    isLocalPlayer = true,
                                    name = profileService.Profile.UserName,
                                    startDiceCount = 5,
                                    playerId = 0,
                                    cup = profileService.Profile.Cup,
                                    dice = profileService.Profile.Die
                                });

      // The local player always takes id 0, color 0 and AI slot 0, and AIs take ids 1 to
      // playerCount - 1 with matching profile and color indexes. For example, playerCount 4 uses
      // AI profiles 1, 2 and 3. Both the profiles list and playerColors therefore need at least
      // playerCount entries.
      for (int i = 1; i < gameSettings.playerCount; i++) {
        AIProfile ai = aiProfiles.profiles[i];
        gameSettings.players.Add(new PlayerGraphicData {
                                                           avatar = ai.avatar,
                                                           aiProfile = ai,
                                                           color = playerColors[i],
                                                           isLocalPlayer = false,
                                                           name = ai.nickName,
                                                           startDiceCount = 5,
                                                           playerId = i,
                                                           cup = ai.cup,
                                                           dice = ai.dice
                                                       });
      }

      if (onSubmit != null) {
        onSubmit(gameSettings);
      }
    }

    /// <summary>
    /// The sprite table is indexed by the count itself, so it needs an entry for every count the
    /// popup can return.
    /// </summary>
    public void UpdatePlayerCount(int playerCount) {
      gameSettings.playerCount = playerCount;
      playerCountImage.sprite = playerCountSprites[playerCount];
    }

    /// <summary>
    /// The difficulty is stored and its sprite shown together, keeping the button in step with the
    /// setting.
    /// </summary>
    public void UpdateDifficulty(PerudoDifficulty difficulty) {
      gameSettings.difficulty = difficulty;
      difficultyImage.sprite = difficultySprites[difficulty];
    }

    #endregion
  }
}

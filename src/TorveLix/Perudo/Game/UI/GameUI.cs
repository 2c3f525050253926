/*
 * Drives the in-game HUD. Prepare resets every sub-panel and stores the sound manager, and the
 * game flow then calls show methods that play a sound, run a panel or tween, and pass a completion
 * callback through, so the game moves on only after each animation ends. Screen anchors for every
 * player are keyed by player id: InitAvatarsPosition creates them during Prepare and
 * UpdateAvatarsPosition fills them from world positions. Bid, dudo, calza and avatar moves read
 * those anchors, so any id they receive must have come from GameUIData.players, or the dictionary
 * lookup throws KeyNotFoundException.
 */
using TorveLix.Perudo.Game.Sound;
using TorveLix.Perudo.PerudoServices;
using quarefen.tools;
using quarefen.VSS;
using quarefen.VSS.defaults;
using static TorveLix.Perudo.Game.RulesEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class GameUI : View<GameUIData>
    {
        /// <summary>
        /// Hashed once so SetBool skips a string lookup on each call; the HUD Animator needs a bool
        /// parameter with this name.
        /// </summary>
        protected static int ANIM_CHAT_OPEN = Animator.StringToHash("isChatOpen");

        [SerializeField] Animator mainHUD = null;

        [Header("Panels")]
        [SerializeField] RevealAvatarPanel revealAvatarPanel = null;
        [SerializeField] AvatarsPanel avatarsPanel = null;
        [SerializeField] LastBidUI lastBidUI = null;
        [SerializeField] DieValueUI dieValueUI = null;
        [SerializeField] DiceNumberUI diceNumberUI = null;
        [SerializeField] PassAndPlayPanel passAndPlayPanel = null;
        [SerializeField] DudoPanel dudoPanel = null;
        [SerializeField] DudoResultPanel dudoResultPanel = null;
        [SerializeField] CalzaPanel calzaPanel = null;
        [SerializeField] RollPanel rollPanel = null;
        [SerializeField] PalaficoPanel palaficoPanel = null;
        [SerializeField] EndGamePanel endGamePanel = null;
        [SerializeField] DiceCountPanel diceCountPanel = null;
        [SerializeField] BidDisplayPanel bidDisplayPanel = null;
        [SerializeField] GameObject fastForwardPanel = null;
        [SerializeField] ClockPanel localClockPanel = null;
        [SerializeField] TextPopup textPopup = null;

        [Header("Buttons")]
        [SerializeField] Button dudoButton = null;
        [SerializeField] Button calzaButton = null;
        [SerializeField] Button bidButton = null;
        [SerializeField] Button optionsButton = null;

        [Header("Prefabs")]
        [SerializeField] PopupView popupTemplate = null;

        /// <summary>
        /// Screen-space dice and avatar anchors for each player id; the entries are created empty
        /// in Prepare and changed in place by UpdateAvatarsPosition.
        /// </summary>
        Dictionary<int, PlayerScreenPosition> playersScreenPositions = new Dictionary<int, PlayerScreenPosition>();

        public AvatarsPanel AvatarsPanel { get => avatarsPanel; }
        public ClockPanel LocalClockPanel { get => localClockPanel; }
        /// <summary>
        /// Assigned at the end of Prepare and null before that, so bid, dudo, calza and palafico
        /// calls need Prepare to have run first.
        /// </summary>
        public GameSoundManager soundManager { get; private set; }

        #region Interface view
        /// <summary>
        /// Raised from the options button listener, which checks for subscribers when the click
        /// happens, so handlers added after wiring are still called.
        /// </summary>
        public event Action OnOptionsButton;

        /// <summary>
        /// base.Prepare runs first, then every panel is reset to hidden or initial state, so the
        /// HUD starts a game with no leftover bid, popup or result on screen.
        /// </summary>
        public override void Prepare(GameUIData data)
        {
            base.Prepare(data);
            InitAvatarsPosition(data.players);
            avatarsPanel.Init(data);
            diceNumberUI.Init(dieValueUI);
            lastBidUI.Clear();
            HideBidUI();
            passAndPlayPanel.Hide();
            calzaPanel.Hide();
            dudoPanel.Init();
            dudoResultPanel.Init();
            palaficoPanel.Hide();
            rollPanel.Hide();
            endGamePanel.Init();
            diceCountPanel.Init();
            bidDisplayPanel.Init();

            WireOptionsButton();
            // Hidden here; other code can turn it on through the LocalClockPanel property.
            localClockPanel.gameObject.SetActive(false);
            soundManager = data.soundManager;
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
        #endregion

        #region Chat
        internal void ChatEnabled(bool state)
        {
            mainHUD.SetBool(ANIM_CHAT_OPEN, state);
        }
        #endregion

        #region Options button
        /// <summary>
        /// Clearing before adding means calling this again, as Prepare does, never stacks a second
        /// handler on the button.
        /// </summary>
        public void WireOptionsButton()
        {
            optionsButton.onClick.RemoveAllListeners();
            optionsButton.onClick.AddListener(() =>
            {
                if(OnOptionsButton != null)
                {
                    OnOptionsButton.Invoke();
                }
            });
            optionsButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Undoes WireOptionsButton: it removes the listener and hides the button until it is wired
        /// again.
        /// </summary>
        public void UnwireOptionsButton()
        {
            optionsButton.onClick.RemoveAllListeners();
            optionsButton.gameObject.SetActive(false);
        }
        #endregion

        #region Fast forward panel
        public void SetFastForward(bool active)
        {
            fastForwardPanel.SetActive(active);
        }
        #endregion

        #region Kill player
        public void OnKillPlayer(int deadPlayerId)
        {
            avatarsPanel.KillPlayer(deadPlayerId);
        }
        #endregion

        #region BidUI

        public void ClearLastBid()
        {
            lastBidUI.Clear();
        }

        /// <summary>
        /// The callback runs synchronously as soon as the label has been updated.
        /// </summary>
        public void SetLastBid(int diceNumber, int dieValue, Action callback)
        {
            lastBidUI.SetLastBid(diceNumber, dieValue);
            callback?.Invoke();
        }

        /// <summary>
        /// Each action button's listeners are replaced, so only the callbacks from the latest call
        /// respond. The bid listener reads the current number and value when the click happens, so
        /// changes the player makes after Show are the ones confirmed.
        /// </summary>
        public void ShowBidUI(BidOptions bidOptions, bool canDudo, bool canCalza, Action<int, int> onBidConfirmed, Action onCalza, Action onDudo)
        {
            // Displaying Action Buttons
            calzaButton.gameObject.SetActive(canCalza);
            calzaButton.onClick.RemoveAllListeners();
            calzaButton.onClick.AddListener(() =>
            {
                onCalza?.Invoke();
            });
            dudoButton.gameObject.SetActive(canDudo);
            dudoButton.onClick.RemoveAllListeners();
            dudoButton.onClick.AddListener(() =>
            {
                onDudo?.Invoke();
            });

            // Displaying Bid buttons
            bidButton.gameObject.SetActive(true);
            bidButton.onClick.RemoveAllListeners();
            bidButton.onClick.AddListener(() =>
            {
                onBidConfirmed(diceNumberUI.CurrentNumber, dieValueUI.CurrentValue);
            });

            diceNumberUI.Show(bidOptions);
            dieValueUI.Show(bidOptions);
        }

        /// <summary>
        /// The three bid animations differ only in where the bid flies from. Each one plays the bet
        /// sound and then, when bidDisplayPanel finishes, sets the last bid and runs the callback.
        /// This one starts from the bidding player's dice anchor.
        /// </summary>
        public void ShowBidAnimFromPlayer(int diceNumber, int dieValue, int playerId, Action callback)
        {
            soundManager.PlayBet(0);
            bidDisplayPanel.ShowFromPosition(diceNumber, dieValue, playersScreenPositions[playerId].dices, () =>
            {
                SetLastBid(diceNumber, dieValue, callback);
            });
        }

        public void ShowBidAnimFromOutside(int diceNumber, int dieValue, Action callback)
        {
            soundManager.PlayBet(0);
            bidDisplayPanel.ShowFromOutside(diceNumber, dieValue, () =>
            {
                SetLastBid(diceNumber, dieValue, callback);
            });
        }

        public void ShowBidAnimFromPov(int diceNumber, int dieValue, Action callback)
        {
            soundManager.PlayBet(0);
            bidDisplayPanel.ShowFromPov(diceNumber, dieValue, () =>
            {
                SetLastBid(diceNumber, dieValue, callback);
            });
        }

        /// <summary>
        /// Hides both pickers and all three action buttons; their listeners stay attached until the
        /// next ShowBidUI replaces them.
        /// </summary>
        public void HideBidUI()
        {
            dieValueUI.Hide();
            diceNumberUI.Hide();
            calzaButton.gameObject.SetActive(false);
            bidButton.gameObject.SetActive(false);
            dudoButton.gameObject.SetActive(false);
        }
        #endregion Bid

        #region Avatars Positions
        /// <summary>
        /// Assigning by index means a duplicate id overwrites its entry instead of throwing, and
        /// ids missing from the list keep any entry they already had.
        /// </summary>
        public void InitAvatarsPosition(List<PlayerGraphicData> players)
        {
            foreach (var player in players)
            {
                playersScreenPositions[player.playerId] = new PlayerScreenPosition();
            }
        }

        /// <summary>
        /// Each key must already have an entry from InitAvatarsPosition, because the indexer read
        /// throws for unknown ids. Positions are projected through Camera.main, so the anchors are
        /// correct only for the camera pose at the time of this call.
        /// </summary>
        public void UpdateAvatarsPosition(Dictionary<int, Graphics.PlayerPositionForUI> positions)
        {
            foreach (KeyValuePair<int, Graphics.PlayerPositionForUI> p in positions)
            {
                playersScreenPositions[p.Key].dices = Camera.main.WorldToScreenPoint(p.Value.dices.position);
                playersScreenPositions[p.Key].avatar = Camera.main.WorldToScreenPoint(p.Value.avatar.position);
            }
            avatarsPanel.UpdateAvatarPositions(playersScreenPositions);
        }
        #endregion

        #region Avatars moves
        /// <summary>
        /// Uses the dice anchor stored by the last UpdateAvatarsPosition call.
        /// </summary>
        public void PlaceAvatarOnDices(int playerId, Action callback)
        {
            avatarsPanel.MoveAvatarTo(playerId, playersScreenPositions[playerId].dices, callback);
        }
        #endregion


        public void Pass(PlayerGraphicData playerSettings, Action onPass)
        {
            passAndPlayPanel.Show(playerSettings, onPass);
        }

        public void SetPlayer(int id)
        {
            avatarsPanel.ChangePlayer(id);
        }

        public void Dudo(GameMode gameMode, PlayerGraphicData caller, PlayerGraphicData previous, Action callback)
        {
            soundManager.PlayDudoVoice(0);
            soundManager.PlayDudoImpact(0.4f);
            dudoPanel.Show(callback, gameMode, caller, previous);
        }

        /// <summary>
        /// The loser is chosen from dudoData.dudoSuccess: when it is true the previous bidder
        /// loses, otherwise the caller does. A "-1" popup then rises over the loser's dice after
        /// the result panel ends, and callback runs only once that popup has faded.
        /// </summary>
        public void DudoResult(DudoData dudoData, PlayerGraphicData caller, PlayerGraphicData previous, Action callback)
        {
            Vector3 looserDicesPos;
            if(dudoData.dudoSuccess)
            {
                soundManager.PlayDudoVoicesWin(0);
                looserDicesPos = playersScreenPositions[previous.playerId].dices;
            }
            else
            {
                soundManager.PlayCalzaVoicesLose(0);
                looserDicesPos = playersScreenPositions[caller.playerId].dices;
            }
            dudoResultPanel.Show(dudoData, caller, previous, () =>
            {
                textPopup.Show("-1", looserDicesPos, callback);
            });
                
        }

        /// <summary>
        /// Prepare has to come before Show so the panel displays this data. It also sets the state
        /// that CalzaResult later reads through IsSuccess.
        /// </summary>
        public void Calza(GameCalzaPanelData data, Action callback)
        {
            soundManager.PlayCalzaVoice(0);
            soundManager.PlayCalzaImpact(0.4f);
            calzaPanel.Prepare(data);
            calzaPanel.Show(callback);
        }

        /// <summary>
        /// The outcome comes from calzaPanel.IsSuccess rather than from calzaData, so Calza must
        /// have prepared the panel first. Success with dieWon shows "+1", success without it shows
        /// no popup, and failure shows "-1" over calzaData.playerId's dice.
        /// </summary>
        public void CalzaResult(CalzaData calzaData, Action callback)
        {
            if(calzaPanel.IsSuccess)
            {
                soundManager.PlayCalzaVoicesWin(0);
                if(calzaData.dieWon)
                    calzaPanel.ShowResult(() =>
                    {
                        textPopup.Show("+1", playersScreenPositions[calzaData.playerId].dices, callback);
                    });
                else
                    calzaPanel.ShowResult(callback);
            }
            else
            {
                soundManager.PlayCalzaVoicesLose(0);
                calzaPanel.ShowResult(() =>
                {
                    textPopup.Show("-1", playersScreenPositions[calzaData.playerId].dices, callback);
                });
            }
        }

        public void AskForRoll(PlayerGraphicData player, Action callback)
        {
            rollPanel.Show(player, callback);
        }

        public void ShowPalafico(PlayerGraphicData playerSettings, Action callback)
        {
            soundManager.PlayPalaficoVoice(0);
            palaficoPanel.Show(playerSettings, callback);
        }

        public void ShowEndGame(List<PlayerGameOverData> gameOverPlayers, Action callback)
        {
            endGamePanel.Show(gameOverPlayers, soundManager, callback);
        }

        public void ShowRevealAvatar(PlayerGraphicData player, Action callback)
        {
            revealAvatarPanel.Show(player, callback);
        }

        public void HideRevealAvatar(Action callback)
        {
            revealAvatarPanel.Hide(callback);
        }

        internal void ShowDiceCount()
        {
            diceCountPanel.Show();
        }

        /// <summary>
        /// A zero count updates silently; any other count, for example 3, also plays the punch.
        /// </summary>
        internal void UpdateDiceCount(int diceCount, int dieValue)
        {
            diceCountPanel.UpdateInfos(diceCount, dieValue);
            if(diceCount != 0)
            { diceCountPanel.Punch(); }
        }

        /// <summary>
        /// Adds to the count and enlarges it to 1.2 scale; UnScaleDiceCount returns it to normal.
        /// </summary>
        internal void IncreaseDiceCount(int diceCount)
        {
            diceCountPanel.AddCount(diceCount);
            diceCountPanel.ScaleCount(1.2f);
        }

        internal void UnScaleDiceCount()
        {
            diceCountPanel.UnScaleCount();
        }

        /// <summary>
        /// Resets before marking, so passing false just clears the marks. palaficoPlayer is read
        /// only when the flag is true.
        /// </summary>
        internal void RefreshPalafico(bool isAPlayerPalafico, PlayerGameData palaficoPlayer)
        {
            avatarsPanel.ResetPalafico();
            if (isAPlayerPalafico)
            {
                avatarsPanel.SetPalafico(palaficoPlayer.id);
            }
        }

        internal void HideDiceCount()
        {
            diceCountPanel.Hide();
        }

        internal void OnUpdateAvatarReveal()
        {
            revealAvatarPanel.Punch();
        }

        /// <summary>
        /// Creates a new popup from the template on each call, with text looked up by language
        /// keys. The callback runs on every path: before OpenMainMenu when the player chooses to
        /// leave, straight away when they decline, and from the second handler as well.
        /// </summary>
        public void PromptLeaveGamePopup(Action callback)
        {
            PopupView popupView = Instantiate(popupTemplate);
            LanguageService languageService = Services.Instance.GetService<LanguageService>();
            PopupViewData popupData = new PopupViewData()
            {
                message = languageService.GetString("back_menu"),
                yesText = languageService.GetString("yes"),
                noText = languageService.GetString("no"),
                popupType = PopupType.dialog,
                titleText = languageService.GetString("game_lost")
            };
            popupView.Prepare(popupData);
            popupView.Show((leave) =>
            {
                if (leave)
                {
                    callback?.Invoke();
                    ApplicationManager.Instance.OpenMainMenu();
                }
                else
                {
                    callback?.Invoke();
                }
            }, () =>
            {
                callback?.Invoke();
            });
        }
    }

    #region POCO
    /// <summary>
    /// Input to Prepare: players decides which ids get screen anchors and soundManager feeds every
    /// sound call. gameId is not read in this class.
    /// </summary>
    public class GameUIData
    {
        public long gameId;
        public List<PlayerGraphicData> players;
        public GameSoundManager soundManager;
    }
    #endregion
}

/*
 * Runs the end-of-game sequence. Show fades in a dark background, builds one ranked stats row per
 * player and pops up the winner. After the popup and a further wait, it slides the winner to the
 * left and the stats panel in from the right. The quit button slides both panels away and fades
 * the background, then hides the panel and invokes the caller's callback. Init should run first so
 * the panel and both sub-panels start hidden, and all timing comes from the serialized durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quarefen.VSS;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Game.Sound;
using DG.Tweening;
using quarefen.tools;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo
{
    namespace Game
    {
        namespace UI
        {
            public class EndGamePanel : MonoBehaviour
            {
                [Header("Background")]
                [SerializeField] private Image background;

                [Header("Winner popup")]
                [SerializeField] private RectTransform winnerPopup;
                [SerializeField] private RectTransform winnerPopupLeftTarget;
                [SerializeField] private Image winnerFeedback;
                [SerializeField] private Image winnerFlare;
                [SerializeField] private AvatarPanel winnerAvatar;
                [SerializeField] private Button quitButton;

                [Header("Stats panel")]
                [SerializeField] private RectTransform statsPanel;
                [SerializeField] private RectTransform statsContent;
                [SerializeField] private EndGameResultLine statsLineTemplate;

                [Range(0f, 5f), SerializeField] private float popupDuration = 1f;
                [Range(0f, 5f), SerializeField] private float slideDuration = 0.4f;
                [Range(0f, 5f), SerializeField] private float winnerDuration = 2f;
                [Range(0f, 1f), SerializeField] private float backgroundOpacity = 0.75f;

                private List<PlayerGraphicData> playersSettings;
                private List<PlayerGameData> playersDatas;

                public void Init()
                {
                    gameObject.SetActive(false);
                    winnerPopup.gameObject.SetActive(false);
                    statsPanel.gameObject.SetActive(false);
                }

                /// <summary>
                /// gameOverPlayers must not be empty, since First() picks the popup's player and
                /// throws on an empty list. The popup uses the list's first entry as given, while
                /// PopulateStats ranks by score on its own copy, so the caller's order decides who
                /// is shown as winner.
                /// </summary>
                public void Show(List<PlayerGameOverData> gameOverPlayers, GameSoundManager soundManager, Action callback)
                {
                    gameObject.SetActive(true);

                    //Set the background black
                    background.color = Color.black * 0;
                    background.DOFade(backgroundOpacity, slideDuration);

                    //Fill down the players stats
                    PopulateStats(gameOverPlayers);

                    // This lambda runs only after the popup's scale tween completes and
                    // winnerDuration more has passed. With the defaults that is 1 s + 2 s before
                    // the slide.
                    ShowWinner(gameOverPlayers.First().playerSettings,
                        soundManager,
                        () => {
                            MoveWinnerToLeft();
                            ShowStats();
                        });

                    // Clearing first keeps repeated Show calls from stacking ClosePanels handlers,
                    // each of which would invoke its own callback.
                    quitButton.onClick.RemoveAllListeners();
                    quitButton.onClick.AddListener(() => ClosePanels(callback));
                }

                /// <summary>
                /// The lines of an earlier Show are removed from statsContent before a new set is
                /// added; the template stays.
                /// </summary>
                private void PopulateStats(List<PlayerGameOverData> gameOverPlayers)
                {
                    // Destroy takes effect at the end of the frame, so removing rows while
                    // iterating is fine. The check spares children that are not result rows, and
                    // the template itself.
                    foreach (Transform line in statsContent)
                        if (line.GetComponent<EndGameResultLine>() && line != statsLineTemplate.transform)
                            Destroy(line.gameObject);

                    //1. Sort to display the stats
                    gameOverPlayers = gameOverPlayers.OrderByDescending(player => player.score).ToList();

                    //2. Build a line for each player and fill
                    int position = 1;
                    gameOverPlayers.ForEach(player => {
                        // Passing false keeps the template's local layout values under
                        // statsContent. position++ hands 1 to the first row and then counts up.
                        EndGameResultLine stat = Instantiate(statsLineTemplate, statsContent, false);
                        stat.Prepare(position++, player);
                        stat.Show();
                    });
                }

                private void ShowWinner(PlayerGraphicData winner, GameSoundManager soundManager, Action callback)
                {
                    // The win sound plays only when the winner is the local player.
                    if(winner.isLocalPlayer)
                    {
                        soundManager.PlayWinGame();
                    }
                    winnerAvatar.Prepare(winner);
                    winnerPopup.gameObject.SetActive(true);
                    winnerPopup.localPosition = Vector3.zero;
                    // From() tweens from scale 0 up to the popup's current scale. The continuation
                    // is chained on completion and then delayed by winnerDuration.
                    winnerPopup.DOScale(0, popupDuration).From().SetEase(Ease.OutBack)
                        .OnComplete(() => this.DelayInvoke(callback, winnerDuration));

                    // The avatar grows from 0.3 over 1.3 × popupDuration, so it settles after the
                    // popup itself.
                    winnerAvatar.transform.DOScale(0.3f, popupDuration*1.3f).From().SetEase(Ease.OutBack);

                    winnerFeedback.gameObject.SetActive(true);
                    winnerFeedback.transform.localScale = Vector3.zero;
                    // The feedback grows from 0 to 3 over 1.5 × popupDuration while fading in over
                    // popupDuration.
                    winnerFeedback.transform.DOScale(3f, popupDuration*1.5f).SetEase(Ease.OutBack);
                    winnerFeedback.DOFade(1, popupDuration);

                    winnerFlare.gameObject.SetActive(true);
                    winnerFlare.DOFade(1 ,popupDuration);
                }

                private void MoveWinnerToLeft()
                {
                    //Move it to the left
                    winnerPopup.DOMove(winnerPopupLeftTarget.position, slideDuration*2).SetEase(Ease.InOutSine);

                    //Make the shockwave to dissapear
                    winnerFeedback.transform.DOScale(2f, slideDuration).SetEase(Ease.InBack);
                    // The feedback shrinks from 3 to 2 as it fades, both over slideDuration.
                    winnerFeedback.DOFade(0, slideDuration);

                    //Make the flare to dissapear
                    winnerFlare.DOFade(0, slideDuration);
                }

                private void ShowStats()
                {
                    statsPanel.gameObject.SetActive(true);
                    // The anchored position is set to zero first, so From() slides the panel from
                    // X 2000 back to 0 over twice slideDuration.
                    statsPanel.anchoredPosition = Vector2.zero;
                    statsPanel.DOAnchorPosX( 2000f , slideDuration*2).From().SetEase(Ease.OutSine);
                }

                /// <summary>
                /// Both panels slide out over slideDuration, but only the winner tween's completion
                /// hides the panel and invokes the callback. The stats tween only deactivates the
                /// stats panel.
                /// </summary>
                private void ClosePanels(Action callback)
                {
                    //Background fade
                    background.DOFade(0, slideDuration).SetEase(Ease.InOutSine);

                    //Winner panel: slide to the left
                    winnerPopup.DOMoveX(-2000f, slideDuration).SetEase(Ease.InCubic).OnComplete(() => {
                        Hide();
                        statsPanel.gameObject.SetActive(false);
                        callback?.Invoke();
                    });

                    //Stats panel: slide to the right
                    statsPanel.DOAnchorPosX(2000f, slideDuration).SetEase(Ease.InCubic).OnComplete(() => {
                        statsPanel.gameObject.SetActive(false);
                    });
                }

                /// <summary>
                /// Only this GameObject is deactivated. The popup's position and the stats rows
                /// stay as they are until the next Show resets the popup and rebuilds the rows.
                /// </summary>
                public void Hide()
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}

/*
 * Drives a scripted tutorial opponent on top of AIPlayerManager. It reads per-round, per-turn
 * entries from confData to force rolls, decisions and dialog popups, and falls back to
 * GenerateRoll or Profile.MakeDecision when an entry is absent or rejected. Roll chains the
 * welcome or palafico popup, then the roll popup, then the roll. StartTurn opens the decision
 * popup and after a delay returns ComputeDecision, and EndTurn waits for that popup to close
 * before calling back. The fields turn and round index confData together with game.CurrentRound,
 * and CheckIndex guards those lookups.
 */
using System.Collections.Generic;
using UnityEngine;
using quarefen.VSS;
using VSS = quarefen.VSS;
using quarefen.tools;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Game.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using quarefen.services.analytics;
using System;
public class ScriptablePlayerManager : AIPlayerManager {


    /// <summary>
    /// Script read as roundsConf[game.CurrentRound].turnsConf[turn]; it also holds the localization
    /// keys for the welcome, palafico, two-player and end dialogs.
    /// </summary>
    public ScriptablePlayerConf confData;
    /// <summary>
    /// Index of this player's next entry within the current round; EndTurn advances it and
    /// ResetTurnNumber sets it back to 0 when the round changes.
    /// </summary>
    private int  turn;
    /// <summary>
    /// Round number last seen by ResetTurnNumber, used only to detect a round change.
    /// </summary>
    private int round;

    /// <summary>
    /// False while a decision popup is open; EndTurn polls it before calling back.
    /// </summary>
    private bool popupHasBeenClosed = true;

    //PLAYER METHODS
    public override void StartTurn(Action<GameEvent> onPlay)
    {
        // Sets turn back to 0 if game.CurrentRound has moved on since the last call, so the entry
        // read below belongs to the new round.
        ResetTurnNumber();

        gameUI.PlaceAvatarOnDices(playerData.id, () => {
            // The decision popup gets no callback, so the delayed decision below does not wait for
            // it; EndTurn waits for the popup instead.
            ShowDecisionDialog(null);
            gameGraphic.PlayerStartGlance(playerData.id);

            // After a delay of 2 the cup closes and the decision, scripted or from Profile, is
            // passed to onPlay.
            MonobehaviourTools.DelayInvoke(this, () => {
                gameGraphic.PlayerCloseCup(playerData.id);
                if (onPlay != null)
                {
                    onPlay(ComputeDecision());                    
                }

            }, 2);
        });
    }



    public override void EndTurn(GameEvent gameEvent, Action callback)
    {
        if(CheckIndex())
        {
            // The entry is read before TweakGameCurrentRound and turn++ because both change the
            // indices it is looked up with.
            ScriptablePlayerRoundConf roundTweakedEvent = confData.roundsConf[game.CurrentRound].turnsConf[turn];
            // TweakGameCurrentRound compares turn with 2 before the increment, so round 0 ends
            // after its third entry (turns 0, 1 and 2).
            TweakGameCurrentRound();
            turn++;

            if (roundTweakedEvent.showDecisionDialog)
            {
                // Waits for the popup opened by ShowDecisionDialog; if no popup was opened the
                // flag is still true and the callback runs at once.
                MonobehaviourTools.WaitUntil(this, () => popupHasBeenClosed, callback);
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }
        else
        {
            // Without a valid entry the counters still advance, so the round 0 jump and the turn
            // numbering keep pace with play.
            TweakGameCurrentRound();
            turn++;
            if (callback != null)
            {
                callback();
            }

        }
    }

    public override void HandleGameOverWon(List<PlayerGameOverData> list, Action callback)
    {
        ShowEndDialog(callback);
    }

    public override void KillPlayer(Action callback)
    {
        Show2PlayerDialog(callback);
    }

    public override void Roll(Action<RollEvent> callback)
    {
        if (callback != null)
        {
            ResetTurnNumber();

            // Each step runs in the previous one's callback: welcome or palafico popup, then roll
            // popup, then the roll is built.
            ShowSpecialDialog(() => {
                ShowRollDialog(() => {
                    // The && short-circuit matters: RetrieveRoll indexes confData without a bounds
                    // check, so it may run only after IsThereRollDataToRetrieve has passed
                    // CheckIndex.
                    if (IsThereRollDataToRetrieve() && RetrieveRoll() != null)
                    {

                        callback(new RollEvent
                        {
                            playerId = this.Id,
                            roll = RetrieveRoll()
                        });
                    }
                    else
                    {
                        callback(new RollEvent
                        {
                            playerId = this.Id,
                            roll = GenerateRoll()
                        });

                    }
                });

            });
        }
    }

    /// SCRIPTABLE OBJECT INTERFACE FOR ROLL

    private bool IsThereRollDataToRetrieve()
    {
        bool result = false;
        // An out-of-range round or turn yields false, which sends Roll to GenerateRoll.
        if(CheckIndex())
        {
            result = confData.roundsConf[game.CurrentRound].turnsConf[turn].rollIsForced;
        }
        return result;
    }

    private TableRoll RetrieveRoll()
    {
        // The configured table is indexed by player id, not by position in ActivePlayers, so
        // handRolls needs an entry at every id that can still be active.
        TableRoll retrievedRoll = confData.roundsConf[game.CurrentRound].turnsConf[turn].tableRoll;


        TableRoll roll = new TableRoll
        {
            handRolls = new List<HandRoll>()
        };

        // Only active players get a hand, and each gets the first diceCount configured dice; e.g.
        // a player with id 2 and 3 dice left receives handRolls[2].dices[0..2]. Each hand's size
        // then equals p.diceCount, which RulesEngine's roll check requires.
        foreach (PlayerGameData p in game.ActivePlayers)
        {


            List<int> dices = new List<int>();

            for (int i = 0; i < p.diceCount; i++)
            {
                dices.Add(retrievedRoll.handRolls[p.id].dices[i]);
            }
           

            roll.handRolls.Add(new HandRoll
            {
                id = p.id,
                dices = dices
            });

        }

        return roll;
    }

    /// SCRIPTABLE OBJECT INTERFACE FOR DECISION USING

    private bool IsThereDecisionDataToRetrieve()
    {
        bool result = false;
        if (CheckIndex())
        {
            result = confData.roundsConf[game.CurrentRound].turnsConf[turn].decisionIsForced;
        }
        return result;
    }

    private GameEvent ComputeDecision()
    {
        if(IsThereDecisionDataToRetrieve())
        {
            // Options are tried in list order, and the first one that CheckIfSetDecisionIsLegit
            // accepts is played.
            int maxEventOptions = confData.roundsConf[game.CurrentRound].turnsConf[turn].gameEventConf.Count;

            GameEvent retrievedDecision;
            bool decisionIsLegit = false;
            
            for (int i = 0; i < maxEventOptions; i++ )
            {
                retrievedDecision = RetrieveDecision(i);
                // When RetrieveDecision returns null, decisionIsLegit is still false, because any
                // true value has already returned.
                if(retrievedDecision != null)
                {
                    decisionIsLegit = CheckIfSetDecisionIsLegit(retrievedDecision);
                }

                if(decisionIsLegit)
                {
                    return retrievedDecision;
                }

            }

            // If every option is rejected, or the list is empty, the turn falls back to the
            // profile's own decision.
            return Profile.MakeDecision();

        }
        else
        {
            return Profile.MakeDecision();
        }

    }
    private GameEvent RetrieveDecision(int decision)
    {
        // The caller must have passed CheckIndex, and decision must be a valid index into
        // gameEventConf.
        GameEventConf decisionEvent = confData.roundsConf[game.CurrentRound].turnsConf[turn].gameEventConf[decision];
        // Only Bid, Dudo and Calza map to events; any other configured type yields null, and
        // ComputeDecision skips it.
        switch (decisionEvent.decisionEventType)
        {
            case GameEventType.Bid:
                return PrepareBid(decisionEvent.bidEvent);
            case GameEventType.Dudo:
                return new DudoEvent
                {
                    playerId = this.Id,
                };
            case GameEventType.Calza:
                return new CalzaEvent
                {
                    playerId = this.Id,
                };
            default:
                return null;
        }
    }

    private bool CheckIfSetDecisionIsLegit(GameEvent gameEvent)
    {
        // Each case calls the same Can* check that the matching RulesEngine.ProcessEvent runs
        // first, so a rejected option is dropped here and the next one is tried.
        switch (gameEvent.EventType)
        {
            case GameEventType.Bid:
                BidEvent bidEvent = gameEvent as BidEvent;

                if (bidEvent.diceCount == -1 || rulesEngine.CanBid(this.Id, bidEvent.dieValue, bidEvent.diceCount, game))
                {
                    return true;
                }
                else
                {
                    Kilogger.Error("SCRIPTABLE PLAYER MANAGER ::  CANNOT BID THIS");
                    return false;
                }




            case GameEventType.Dudo:
                if (rulesEngine.CanDudo(this.Id, game))
                {
                    return true;
                }
                else
                {
                    Kilogger.Error("SCRIPTABLE PLAYER MANAGER ::  CANNOT DUDO");
                    return false;
                }
            case GameEventType.Calza:
                if (rulesEngine.CanCalza(this.Id, game))
                {
                    return true;
                }
                else
                {
                    Kilogger.Error("SCRIPTABLE PLAYER MANAGER ::  CANNOT CALZA");
                    return false;
                }
            default:
                Kilogger.Error("SCRIPTABLE PLAYER MANAGER ::  CANNOT ROLL AT DECISION TIME");
                return false;
        }


    }
    private GameEvent PrepareBid(BidEvent bidEventData)
    {

        BidEvent newBidEvent = new BidEvent();
        newBidEvent.playerId = Id;
        newBidEvent.dieValue = bidEventData.dieValue;
        newBidEvent.diceCount = bidEventData.diceCount;

        
        // A diceCount of -1 means the count is derived from game.lastBid, so a bid must already be
        // on the table; any other count is copied as is.
        if(bidEventData.diceCount == -1)
        {
            // Examples: after five 4s, pacos gives Mathf.CeilToInt(5/2f) = 3 and another face
            // gives 6; after three pacos, pacos gives 4 and another face gives 2*3+1 = 7. These
            // match CanBid's minimums. A face higher than the last one must keep the same count,
            // so count+1 with a higher face fails CanBid and ComputeDecision moves on.
            if(game.lastBid.dieValue != 1) //PLAYER HAS OPEN
            {
                if (bidEventData.dieValue == 1) //WANT PACOS AS DICEVALUE
                {
                    newBidEvent.diceCount = Mathf.CeilToInt(game.lastBid.diceCount / 2f);
                }
                else
                {
                    newBidEvent.diceCount = game.lastBid.diceCount + 1;
                }
            }
            else //PLAYER HAS PACOS
            {
                if (bidEventData.dieValue == 1)
                {
                    newBidEvent.diceCount = game.lastBid.diceCount + 1;
                }
                else
                {
                    newBidEvent.diceCount = 2 * game.lastBid.diceCount + 1;
                }
            }
        }

        return newBidEvent;

    }


    /// SCRIPTABLE OBJECT INTERFACE FOR DIALOG DISPLAYING

    private void CreateDialogPopup(string text, PlayerGraphicData playerGraphicData, Action callback)
    {
        // A text equal to the literal "KEY IS NULL" opens no popup: the flag is set and the
        // callback runs at once, as if a popup had closed.
        if(text == "KEY IS NULL")
        {
            popupHasBeenClosed = true;
            if(callback!= null)
            {
                callback();
            }
          
        }else
        gameUIManager.GameTutoUI.DisplayDialogPopup(new DialogPopupViewData
        {
            dialog = text,
            player = playerGraphicData
        }, () => {
            // Setting the flag on close releases EndTurn's wait; the callback runs only after the
            // player dismisses the popup.
            popupHasBeenClosed = true;
            if (callback != null)
            {
                callback();
            }
           
        });
    }

    private void ShowDecisionDialog(Action callback)
    {
        string decisionDialog = RetrieveDecisionDialog();
        if(decisionDialog != null)
        {
            // Cleared here and set again when the popup closes, or at once when there is none.
            // EndTurn waits on this flag.
            popupHasBeenClosed = false;
            CreateDialogPopup(decisionDialog, playerGraphicData,  callback);
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
           
        }

    }

    private string RetrieveDecisionDialog()
    {
        string key = null;

        // key stays null when the entry is out of range or showDecisionDialog is off. It is still
        // passed to GetString, whose result decides whether ShowDecisionDialog opens a popup.
        if(CheckIndex())
        {
            ScriptablePlayerRoundConf gameEvent = confData.roundsConf[game.CurrentRound].turnsConf[turn];

            if (gameEvent.showDecisionDialog == true)
            {
                key = gameEvent.decisionDialog;
            }
        }
        LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
        return ls.GetString(key);
       
    }

    private void ShowRollDialog(Action callback)
    {
        string rollDialog = RetrieveRollDialog();

        if(rollDialog != null)
        {
            // The roll popup uses the counselor graphic and does not clear popupHasBeenClosed, so
            // EndTurn never waits on it.
            CreateDialogPopup(rollDialog, gameUIManager.GameTutoUI.counselor, callback);
        }
        else
        {
            if(callback != null)
            {
                callback();
            }
        }
       
    }

    private string RetrieveRollDialog()
    {
        string key = null;

        if (CheckIndex())
        {
            ScriptablePlayerRoundConf gameEvent = confData.roundsConf[game.CurrentRound].turnsConf[turn];
            if (gameEvent.showRollDialog == true)
            {
                key = gameEvent.rollDialog;
            }
        }

        LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
        return ls.GetString(key);
    }

    


    //// GLOBAL DIALOG 



    private void ShowSpecialDialog(Action callback)
    {
        TutoUI ui = gameUIManager.GameTutoUI;
        // Only the first roll of the game, round 0 turn 0, shows the welcome; every later roll
        // tries the palafico popup.
        if (game.CurrentRound == 0 && turn == 0)
        {
            ShowWelcomeDialog(callback);

        }
        else
        {
            ShowPalaficoDialog(callback);
        }
    }

    private void ShowWelcomeDialog(Action callback)
    {
        TutoUI ui = gameUIManager.GameTutoUI;
        LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();

        CreateDialogPopup(ls.GetString(confData.welcomeDialog), ui.counselor, callback);
    }


    private void ShowPalaficoDialog(Action callback)
    {
        TutoUI ui = gameUIManager.GameTutoUI;
       
        // Shown once per TutoUI: the flag lives on ui and is set before the popup opens, so later
        // palafico rounds skip it.
        if (game.IsAPlayerPalafico && ui.palaficoDialogHasBeenShown == false)
        {
            ui.palaficoDialogHasBeenShown = true;
            LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
            CreateDialogPopup(ls.GetString(confData.palaficoDialog), ui.counselor, callback);
            AnalyticsService analytics = VSS.Services.Instance.GetService<AnalyticsService>();
            ProfileService profileService = VSS.Services.Instance.GetService<ProfileService>();
            ScreenService screenService = VSS.Services.Instance.GetService<ScreenService>();
            // Tutorial step 5 is reported and TutoAdvancement moves to tuto_end when the popup
            // opens, not when it closes.
            analytics.SendEvent(new TutorialStep
            {
                stepId = StepId.palafico_mechanics,
                stepSequenceNumber = 5,
                stepStatus = StepStatus.completed,
                timeOnStep = screenService.currentGameChrono.Time,
                isTutoComplete = profileService.Profile.IsTutoComplete
            });

            TutoAdvancement.currentTutoStep = StepId.tuto_end;
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    private void Show2PlayerDialog(Action callback)
    {
        TutoUI ui = gameUIManager.GameTutoUI;
        // Runs at the first death; the flag on ui stops later deaths from showing it again.
        if(game.DeadPlayers.Count > 0 && ui.twoPlayersDialogHasBeenShown == false)
        {
            ui.twoPlayersDialogHasBeenShown = true;

            // Player id 0 picks the branch. If that player is dead, the lose popup is followed by
            // the leave-tutorial prompt, which receives callback; otherwise the win popup runs
            // callback on close.
            if(game.DeadPlayers.Find(p => p.id == 0) != null)
            {
                LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
                CreateDialogPopup(ls.GetString(confData.twoPlayerLoseDialog), ui.counselor, () =>
                {
                    ui.PromptLeaveTutoPopup(new DialogPopupViewData
                    {
                        dialog = ls.GetString(confData.endLoseDialog),
                        player = ui.counselor

                    }, callback);
                });
                
            }
            else
            {
                LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
                CreateDialogPopup(ls.GetString(confData.twoPlayerWinDialog), ui.counselor, callback);
            }
        }
        else
        {
            if(callback != null)
            {
                callback();
            }
        }

    }

    private void ShowEndDialog(Action callback)
    {
        TutoUI ui = gameUIManager.GameTutoUI;
        // Needs at least two dead players and fires once per TutoUI.
        if (game.DeadPlayers.Count > 1 && ui.endDialogHasBeenShown == false)
        {
            ui.endDialogHasBeenShown = true;
            AnalyticsService analytics = VSS.Services.Instance.GetService<AnalyticsService>();
            ProfileService profileService = VSS.Services.Instance.GetService<ProfileService>();
            ScreenService screenService = VSS.Services.Instance.GetService<ScreenService>();
            // IsTutoComplete is set before the event is built, so the event reports true.
            profileService.Profile.IsTutoComplete = true;
            analytics.SendEvent(new TutorialStep
            {
                stepId = StepId.tuto_end,
                stepSequenceNumber = 6,
                stepStatus = StepStatus.completed,
                timeOnStep = screenService.currentGameChrono.Time,
                isTutoComplete = profileService.Profile.IsTutoComplete
            });
            LanguageService ls = VSS.Services.Instance.GetService<LanguageService>();
            // Win text when player id 0 is still active, lose text otherwise.
            if (game.ActivePlayers.Find(p => p.id == 0) != null)
            {
                CreateDialogPopup(ls.GetString(confData.endWinDialog), ui.counselor, callback);
            }
            else
            {
                CreateDialogPopup(ls.GetString(confData.endLoseDialog), ui.counselor, callback);
            }
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

    private void ResetTurnNumber()
    {

        // Only a change of game.CurrentRound resets turn, so calling this twice in one round is
        // harmless.
        if (round != game.CurrentRound)
        {
            round = game.CurrentRound;
            turn = 0;
        }
    }

    private void TweakGameCurrentRound()
    {
        // Ends round 0 after the third scripted turn by raising game.CurrentRound itself. The next
        // ResetTurnNumber then sees a new round, and turn restarts at 0 for roundsConf[1].
        if(game.CurrentRound == 0 && turn == 2)
        {
            game.CurrentRound++;
        }
    }

    private bool CheckIndex()
    {
        // Both indices must be in range before any per-turn lookup. Out of range, every scripted
        // roll, decision and dialog for that turn falls back to the defaults.
        bool isValidRound = game.CurrentRound < confData.roundsConf.Length;
        bool isValidTurn = false;
        if(isValidRound)
        {
            isValidTurn = turn < confData.roundsConf[game.CurrentRound].turnsConf.Length;
        }

        return isValidRound && isValidTurn;
    }
}

/*
 * Runs the local player in the tutorial game, scripting it from confData: per-round and per-turn
 * entries can force the dice roll, show counselor dialogs before rolling or deciding, and hold
 * back dudo and calza until a given round and turn. The round and turn fields track the position
 * in that script; HandleTurnEvents resets turn when game.CurrentRound changes, EndTurn advances
 * it, and script lookups are guarded by CheckIndex. Palafico, elimination and game-over moments
 * show one-time dialogs, whose shown flags live on the TutoUI, and send tutorial-step analytics
 * events.
 */
using System;
using quarefen.tools;
using quarefen.VSS;
using UnityEngine;
using quarefen.services.analytics;

using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Game.UI;
using TorveLix.Perudo.PerudoServices.Analytics;
using System.Collections.Generic;
using TMPro;


public class TutoPlayerManager : AbstractPlayerManager {

	/// <summary>
	/// Tutorial script; roundsConf is indexed by game.CurrentRound and each round's turnsConf by
	/// the turn field.
	/// </summary>
	public TutoPlayerConf confData;

	/// <summary>
	/// Last round seen by HandleTurnEvents; turn counts EndTurn calls on this manager since that
	/// round was first seen.
	/// </summary>
	private int round;
	private int turn;
	/// <summary>
	/// Makes decision dialogs flagged calzaDialog show only once for this manager.
	/// </summary>
	private bool calzaHasBeenShown;
	/// <summary>
	/// False while a dialog popup is open and true once it is closed; starts true so EndTurn does
	/// not wait when no popup was opened.
	/// </summary>
	private bool popupHasBeenClosed = true;

	public TutoPlayerManager ():base() {

	}

    
    #region Public methods

    public override void PrepareGame(bool isCurrentPlayer) {
        gameUI.SetPlayer(Id);
        gameGraphic.SetPlayerPoV(Id);
    }

    public override void StartRound(Action callback) {
        
        if (callback != null) {
            callback.Invoke();
        }
    }

    public override void StartTurn(Action<GameEvent> callback) {

        // Must run first so turn is reset for a new round before the dialog and the dudo/calza
        // checks index the script.
        HandleTurnEvents();

        // The decision dialog is not awaited: the bid UI appears at once, and EndTurn later waits
        // for this popup to close if the turn entry asks for it.
        ShowDecisionDialog(null);

        gameUI.ShowBidUI(rulesEngine.GetBidOptions(game), CanDudo(), CanCalza(),
            (diceNumber,dieValue) => {
                Bid(diceNumber,dieValue,callback);
            },
            ()=> {
                Calza(callback);
            },
            ()=> {
                Dudo(callback);
            }
        );
    }

    public override void EndTurn(GameEvent gameEvent, Action callback)
    {
        // The turn entry is read before turn is incremented, so the wait belongs to the turn that
        // just ended; past the end of the script turn still advances and the callback runs at
        // once.
        if (CheckIndex()) {
            TutoPlayerRoundConf confTurn = confData.roundsConf[game.CurrentRound].turnsConf[turn];
            turn++;

            if (confTurn.showDecisionDialog) {
                // Holds back the callback until popupHasBeenClosed is true, that is until the
                // decision dialog opened in StartTurn is dismissed.
                MonobehaviourTools.WaitUntil(this, ()=>(popupHasBeenClosed),callback);
            }
            else {
                if (callback != null) {
              
                    callback.Invoke();
                }
            }

        } else {
		
            turn++;
            if (callback!=null)
                callback.Invoke ();
        }
    }

    public override void ChangeTurn(Action callback) {
        if (callback != null) {
            callback.Invoke();
        }
    }

    public override void HandleGameOverWon(List<PlayerGameOverData> gameOverPlayers, Action callback) {
        ShowEndDialog(callback);
    }

    public override void KillPlayer(Action callback) {
        Show2PlayerDialog(callback);
        gameGraphic.UnwireControls();
    }

    #endregion



    #region Private methods

    #region Roll
    /// <summary>
    /// With a null callback nothing happens, not even HandleTurnEvents. Otherwise the palafico
    /// dialog and then the roll dialog are each dismissed before the roll is made.
    /// </summary>
    public override void Roll(Action<RollEvent> callback) {
        if (callback != null)
        {
            HandleTurnEvents();
            
            ShowPalaficoDialog(
                ()=>{
                    ShowRollDialog(
                        ()=>{
                            // A scripted roll is used when the turn entry sets rollIsForced;
                            // RetrieveRoll runs once for the test and again for the event, each
                            // time building a new TableRoll.
                            if (IsThereRollDataToRetrieve() && RetrieveRoll() != null) {
                                
                                callback(new RollEvent() { playerId = Id, roll = RetrieveRoll() });
                            } else {
                                callback(new RollEvent() { playerId = Id, roll = GenerateRoll() });
                            }
                        }
                    );
                }
            ); 
        }
    }

    public override void OnRoll(RollEvent rollEvent) {

    }

    public override void OnRollComplete(RollEvent rollEvent) {

    }

    public override void OnAnotherPlayerRollComplete() {
        gameGraphic.WireControls();
    }


    private bool IsThereRollDataToRetrieve() {
        bool toReturn = false;

        if (CheckIndex()) {
            toReturn = confData.roundsConf[game.CurrentRound].turnsConf[turn].rollIsForced;
        }

        return toReturn;
    }

    /// <summary>
    /// Builds a hand for each active player from the scripted tableRoll, using the player's id as
    /// the list position and keeping only as many values as the player has dice. For example a
    /// player with id 2 and 3 dice gets the first three values of handRolls[2], so scripted hands
    /// have to be ordered by id and hold at least that many values.
    /// </summary>
    private TableRoll RetrieveRoll() {
        TableRoll rollData = confData.roundsConf[game.CurrentRound].turnsConf[turn].tableRoll;

        TableRoll toReturn = new TableRoll {
            handRolls = new List<HandRoll>()
        };

        foreach (PlayerGameData playerGameData in game.ActivePlayers) {

			List<int> playerDices = new List<int>();
			for (int diceIndex=0;diceIndex<playerGameData.diceCount;diceIndex++){
				playerDices.Add(rollData.handRolls[playerGameData.id].dices[diceIndex]);
			}
            toReturn.handRolls.Add(
                new HandRoll {
                    id = playerGameData.id,
					dices=playerDices
                }
            );


        }
        return toReturn;
    }
    #endregion




    private void Bid (int diceNumber, int dieValue, Action<GameEvent> callback)
    {
        
         
        if (rulesEngine.CanBid (Id, dieValue, diceNumber, game)) {
            
            if (callback!=null)
                callback.Invoke (new BidEvent (){playerId=Id, diceCount=diceNumber, dieValue=dieValue});
        } else {
            Kilogger.Error ("GAME MANAGER ::  CANNOT BID THIS");
        }
    }


    private void Dudo (Action<GameEvent> callback)
    {
        DudoEvent evt = new DudoEvent (){playerId=Id}; 

        if (callback!=null)
            callback.Invoke (evt);
    }

    private void Calza (Action<GameEvent> callback)
    {
        CalzaEvent evt = new CalzaEvent (){playerId=Id}; 

        if (callback!=null)
            callback.Invoke (evt);
        
    }


    public override void OnBid (BidEvent evt, Action callback)
    {
        gameUI.HideBidUI ();
        gameGraphic.PlayerPovStopObservation (callback);
        // The callback is handed to PlayerPovStopObservation; the bid animation gets null and
        // starts from the point of view unless the camera is close.
        if (!gameGraphic.IsCamClose)
            gameUI.ShowBidAnimFromPov (evt.diceCount, evt.dieValue, null);
        else
            gameUI.ShowBidAnimFromPlayer (evt.diceCount, evt.dieValue, Id, null);

    }

    public override void OnDudo (DudoEvent evt, Action callback)
    {
        gameUI.HideBidUI ();
        gameGraphic.PlayerPovStopObservation (callback);

    }


    public override void OnCalza (CalzaEvent evt, Action callback)
    {
        gameUI.HideBidUI ();
        gameGraphic.PlayerPovStopObservation (callback);

    }
		
	#region Turn helpers
    /// <summary>
    /// Dudo is offered only once the script allows it, then rulesEngine decides. With
    /// dudoRoundAvailability 1 and dudoTurnAvailability 2: round 0 gives false, round 1 turns 0 and
    /// 1 give false, round 1 turn 2 and any later round ask rulesEngine.CanDudo.
    /// </summary>
    private bool CanDudo() {
        if (confData.dudoRoundAvailability < game.CurrentRound) {
            return rulesEngine.CanDudo(Id, game);
        } else if (confData.dudoRoundAvailability == game.CurrentRound && confData.dudoTurnAvailability <= turn) {
            return rulesEngine.CanDudo(Id, game);
        }

        return false;
    }

    /// <summary>
    /// Same round and turn gate as CanDudo, using the calza availability fields.
    /// </summary>
    private bool CanCalza() {
        if (confData.calzaRoundAvailability < game.CurrentRound) {
            return rulesEngine.CanCalza(Id, game);
        } else if (confData.calzaRoundAvailability == game.CurrentRound && confData.calzaTurnAvailability <= turn) {
            return rulesEngine.CanCalza(Id, game);
        }

        return false;
    }

    #region Dialogs

    /// <summary>
    /// A text equal to "KEY IS NULL" opens no popup and calls the callback straight away, leaving
    /// popupHasBeenClosed unchanged. Otherwise popupHasBeenClosed stays false until the counselor
    /// popup is closed, which is what EndTurn waits on.
    /// </summary>
    private void CreateDialogPopup(String text, Action callback) {
        if (text == "KEY IS NULL") {
            if (callback!=null)
                callback.Invoke ();
            return;
        }
        popupHasBeenClosed = false;
        gameUIManager.GameTutoUI.DisplayDialogPopup(
            new DialogPopupViewData {
                dialog = text,
                player = gameUIManager.GameTutoUI.counselor
            },

            ()=> {
                popupHasBeenClosed = true;
                if (callback != null)
                    callback.Invoke();
            }
        );
    }
    private void ShowDecisionDialog(Action callback) {
        string text = RetrieveDecisionDialog();

        if (text != null) {
            CreateDialogPopup(text, callback);
        }
        else {
            if (callback != null)
                callback.Invoke();
        }
    }

    /// <summary>
    /// Picks the current turn entry's decisionDialog when showDecisionDialog is set, skipping
    /// entries flagged calzaDialog once one has been shown; the picked key, or null, is then passed
    /// through LanguageService.GetString.
    /// </summary>
    private string RetrieveDecisionDialog() {
        string text = null;

        if (CheckIndex()) {

            TutoPlayerRoundConf turnConf = confData.roundsConf[game.CurrentRound].turnsConf[turn];

            if (turnConf.showDecisionDialog) {

                if (!turnConf.calzaDialog || !calzaHasBeenShown) {
                    text = turnConf.decisionDialog;

                    if (turnConf.calzaDialog) {
                        calzaHasBeenShown = true;
                    }
                }
            }
        }
        var ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
        return ls.GetString(text);
    }



    private void ShowRollDialog(Action callback) {

        string text = RetrieveRollDialog();

        if (text != null) {
            CreateDialogPopup(text, callback);
        }
        else {
            if (callback != null)
                callback.Invoke();
        }
    }

    /// <summary>
    /// Like RetrieveDecisionDialog but without the once-only rule: the key comes from rollDialog
    /// when showRollDialog is set.
    /// </summary>
    private string RetrieveRollDialog() {
        string text = null;

        if (CheckIndex()) {

            TutoPlayerRoundConf turnConf = confData.roundsConf[game.CurrentRound].turnsConf[turn];

            if (turnConf.showRollDialog) {
                text = turnConf.rollDialog;
            }
        }

        LanguageService ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
        return ls.GetString(text);
    }


    /// <summary>
    /// Shown on the first roll made while any active player is palafico; the flag on TutoUI keeps
    /// it from showing again. It reports the palafico step (sequence 5) as completed and moves the
    /// tutorial step to tuto_end; when skipped the callback runs directly.
    /// </summary>
    private void ShowPalaficoDialog(Action callback) {
        TutoUI tutoUI = gameUIManager.GameTutoUI;
        
        if (game.IsAPlayerPalafico && !tutoUI.palaficoDialogHasBeenShown) {
            tutoUI.palaficoDialogHasBeenShown = true;
            
            LanguageService ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
            
            CreateDialogPopup(ls.GetString(confData.palaficoDialog), callback);
            AnalyticsService analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService> ();
            ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService> ();
            ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService> ();
			analytics.SendEvent 
				(new TutorialStep () {
					stepId = StepId.palafico_mechanics,
					stepSequenceNumber = 5,
					stepStatus = StepStatus.completed,
					timeOnStep = screen.currentGameChrono.Time,
					isTutoComplete = profile.Profile.IsTutoComplete
				});
			TutoAdvancement.currentTutoStep = StepId.tuto_end;
            
        }
        else {
            if (callback != null)
                callback.Invoke();
        }
    }


    /// <summary>
    /// Runs at elimination, once per TutoUI, when at least one player is dead. If the player with
    /// id 0 is among the dead, the tutorial is marked complete, tuto_end is reported, and the lose
    /// dialog is followed by the leave-tutorial prompt, which receives the callback; otherwise only
    /// the two-player win dialog is shown.
    /// </summary>
    private void Show2PlayerDialog(Action callback) {
        TutoUI tutoUI = gameUIManager.GameTutoUI;
        
        if (game.DeadPlayers.Count > 0 && !tutoUI.twoPlayersDialogHasBeenShown) {
            tutoUI.twoPlayersDialogHasBeenShown = true;
            if (game.DeadPlayers.Find(p=>p.id == 0)!=null) {
                var analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService>();
                ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService>();
                ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService>();
                LanguageService ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
                // Set before building the event so that isTutoComplete is reported as true.
                profile.Profile.IsTutoComplete = true; 
                analytics.SendEvent (new TutorialStep () {
                    stepId = StepId.tuto_end,
                    stepSequenceNumber = 6,
                    stepStatus = StepStatus.completed,
                    timeOnStep = screen.currentGameChrono.Time,
                    isTutoComplete = profile.Profile.IsTutoComplete
                });
                CreateDialogPopup(ls.GetString(confData.twoPlayerLoseDialog),
                    //prompt leave popup
                    ()=>{
                        tutoUI.PromptLeaveTutoPopup(new DialogPopupViewData {
                            dialog=ls.GetString(confData.endLoseDialog),
                            player=tutoUI.counselor
                        },callback);
                    }
                );
                   
            }
            else {
                LanguageService ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
                CreateDialogPopup(ls.GetString(confData.twoPlayerWinDialog), callback);
            }
        }
        else {
            if (callback != null)
                callback.Invoke();
        }
    }

    private void ShowEndDialog(Action callback) {
        TutoUI tutoUI = gameUIManager.GameTutoUI;

        // Shown once, when more than one player is dead; it marks the tutorial complete, reports
        // tuto_end, then shows the win dialog if the player with id 0 is still active, else the
        // lose dialog.
        if (game.DeadPlayers.Count > 1 && !tutoUI.endDialogHasBeenShown) {

            tutoUI.endDialogHasBeenShown = true;
            var analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService>();
			ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService>();
            ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService>();
            LanguageService ls = quarefen.VSS.Services.Instance.GetService<LanguageService>();
			profile.Profile.IsTutoComplete = true; 
			analytics.SendEvent (new TutorialStep () {
				stepId = StepId.tuto_end,
				stepSequenceNumber = 6,
                stepStatus = StepStatus.completed,
                timeOnStep = screen.currentGameChrono.Time,
				isTutoComplete = profile.Profile.IsTutoComplete
			});
            if (game.ActivePlayers.Find(p => p.id == 0)!=null) {
                CreateDialogPopup(ls.GetString(confData.endWinDialog), callback);
            }
            else {
                CreateDialogPopup(ls.GetString(confData.endLoseDialog), callback);
            }
        }
        else {
            if (callback != null)
                callback.Invoke();
        }
    }

    #endregion
	#endregion


    #region Helpers
    /// <summary>
    /// Called from both Roll and StartTurn. Resets turn to 0 whenever game.CurrentRound differs
    /// from the stored round, then at fixed script points reports the step just finished and
    /// advances TutoAdvancement.currentTutoStep: round 0 turns 0, 1 and 2 cover bid, paco and dudo,
    /// round 2 turn 1 covers calza.
    /// </summary>
    private void HandleTurnEvents() {
        if (round != game.CurrentRound) {
            round = game.CurrentRound;
            turn = 0;
        }

        if (round == 0) {
            if (turn == 0)
			{
				AnalyticsService analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService> ();
				ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService> ();
				ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService> ();
				analytics.SendEvent (
					new TutorialStep () {
						stepId = StepId.bid_mechanics,
						stepSequenceNumber = 1,
						stepStatus = StepStatus.completed,
						timeOnStep = screen.currentGameChrono.Time,
						isTutoComplete = profile.Profile.IsTutoComplete
					});
				TutoAdvancement.currentTutoStep = StepId.paco_mechanics;


			}
            if (turn == 1)
			{
				AnalyticsService analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService> ();
				ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService> ();
				ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService> ();
				analytics
                    .SendEvent (new TutorialStep () {
						stepId = StepId.paco_mechanics,
						stepSequenceNumber = 2,
                        stepStatus = StepStatus.completed,
            			timeOnStep = screen.currentGameChrono.Time,
						isTutoComplete = profile.Profile.IsTutoComplete
					});
				TutoAdvancement.currentTutoStep = StepId.dudo_mechanics;
			
			}
            if (turn == 2)
			{
				AnalyticsService analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService> ();
				ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService> ();
				ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService> ();
				analytics.SendEvent 
                    (new TutorialStep () {
						stepId = StepId.dudo_mechanics,
						stepSequenceNumber = 3,
						stepStatus = StepStatus.completed,
            			timeOnStep = screen.currentGameChrono.Time,
						isTutoComplete = profile.Profile.IsTutoComplete
					});
				TutoAdvancement.currentTutoStep = StepId.calza_mechanics;
				
			}
        }
        if (round == 2)
        {
            if (turn == 1)
			{
				AnalyticsService analytics = quarefen.VSS.Services.Instance.GetService<AnalyticsService> ();
				ProfileService profile = quarefen.VSS.Services.Instance.GetService<ProfileService> ();
				ScreenService screen = quarefen.VSS.Services.Instance.GetService<ScreenService> ();
				analytics.SendEvent 
                    (new TutorialStep () {
						stepId = StepId.calza_mechanics,
						stepSequenceNumber = 4,
						stepStatus = StepStatus.completed,
            			timeOnStep = screen.currentGameChrono.Time,
						isTutoComplete = profile.Profile.IsTutoComplete
					});
				TutoAdvancement.currentTutoStep = StepId.palafico_mechanics;
				
			}
        }
    }

    /// <summary>
    /// True only when game.CurrentRound and turn both lie below the lengths of the script arrays;
    /// turn is checked only for an existing round. With 3 rounds configured, round 3 fails whatever
    /// turn is.
    /// </summary>
    private bool CheckIndex() {
        bool roundIsGoodIndex = game.CurrentRound < confData.roundsConf.Length;
        bool turnIsGoodIndex = false;

        if (roundIsGoodIndex) {
            turnIsGoodIndex = turn < confData.roundsConf[game.CurrentRound].turnsConf.Length;
        }

        return roundIsGoodIndex && turnIsGoodIndex;
    }
    #endregion

    #endregion


}

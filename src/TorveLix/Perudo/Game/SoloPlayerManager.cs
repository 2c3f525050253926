/*
 * Drives a locally controlled player in a solo game through the AbstractPlayerManager hooks. Rolls
 * come from GenerateRoll, and each turn shows the bid UI with options and dudo/calza availability
 * from rulesEngine; the chosen button becomes a BidEvent, CalzaEvent or DudoEvent passed to the
 * turn callback. Elimination and a won game both advance the profile's MapIndex and update
 * achievements.
 */
using System;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;


namespace TorveLix.Perudo.Game
{
	public class SoloPlayerManager : AbstractPlayerManager
	{

		public SoloPlayerManager():base()
		{
			

		}


		#region Public methods


		/// <summary>
		/// Binds the game UI and the camera point of view to this player's Id; isCurrentPlayer is
		/// not used.
		/// </summary>
		public override void PrepareGame (bool isCurrentPlayer)
		{
			gameUI.SetPlayer (Id);
			gameGraphic.SetPlayerPoV (Id);
		}

		public override void StartRound (Action callback)
		{
			if (callback!=null)
				callback.Invoke ();
		}
			

		/// <summary>
		/// The event carries this manager's Id and a fresh GenerateRoll result; with a null
		/// callback no roll is generated.
		/// </summary>
		public override void Roll (Action<RollEvent> callback)
		{
			if (callback!=null)
				callback.Invoke (new RollEvent (){playerId=this.Id, roll=GenerateRoll ()});
		}

		public override void OnRoll(RollEvent rollEvent)
		{
			
		}

		public override void OnRollComplete(RollEvent rollEvent)
		{
			gameGraphic.PlayerPovStartObservation ();

		}

		public override void OnAnotherPlayerRollComplete ()
		{
			gameGraphic.WireControls ();
		}


		public override void StartTurn (Action<GameEvent> callback)
		{
			// Each of the three UI handlers closes over callback, so whichever action the player
			// picks is reported through the same turn callback.
			this.gameUI.ShowBidUI (this.rulesEngine.GetBidOptions (this.game), this.rulesEngine.CanDudo (this.Id, this.game), this.rulesEngine.CanCalza (this.Id, this.game), (diceNumber, dieValue) =>
			{
				this.Bid (diceNumber, dieValue, callback);
			}, () =>
			{
				this.Calza (callback);
			}, () =>
			{
				this.Dudo (callback);
			}); 
		}

		private void Bid (int diceNumber, int dieValue, Action<GameEvent> callback)
		{
			

			// The bid is checked again with CanBid; a rejected bid is only logged and the callback
			// is not invoked.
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
			// The callback goes to PlayerPovStopObservation, not to the bid animation, whose
			// callback is null; the animation starts from the point of view unless the camera is
			// close, then from this player.
			gameGraphic.PlayerPovStopObservation (callback);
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

		public override void EndTurn (GameEvent gameEvent, Action callback)
		{
			if (callback!=null)
				callback.Invoke ();
		}



		public override void ChangeTurn (Action callback)
		{
			if (callback!=null)
				callback.Invoke ();
		}


		public override void KillPlayer (Action callback)
		{
			// The leave popup receives the callback; the MapIndex increment and games-completed
			// achievement run once prompting it has returned.
			gameUI.PromptLeaveGamePopup (callback);
			
			quarefen.VSS.Services.Instance.GetService<ProfileService> ().Profile.MapIndex++;
			quarefen.VSS.Services.Instance.GetService<AchievementsService> ().IncrementGamesCompletedAchievements ();

			gameGraphic.UnwireControls ();
		}



		public override void HandleGameOverWon (System.Collections.Generic.List<PlayerGameOverData> list, Action callback)
		{

            ProfileService ps = quarefen.VSS.Services.Instance.GetService<ProfileService> ();

			ps.Profile.MapIndex++;
			quarefen.VSS.Services.Instance.GetService<AchievementsService> ().IncrementGamesCompletedAchievements ();
			quarefen.VSS.Services.Instance.GetService<AchievementsService> ().IncrementWonGamesAchievements ();

			// The five-dice win achievement applies only when playerData still holds exactly 5
			// dice.
			if (playerData.diceCount==5)
				quarefen.VSS.Services.Instance.GetService<AchievementsService> ().IncrementWonWithFiveDices ();

			if (callback != null)
				callback.Invoke ();
		}
		#endregion
	}
}

/*
 * Drives one Perudo match as a state machine, offline (pass-and-play, solo, tutorial) or online.
 * Offline, PrepareGame builds a fresh GameData and one player-manager component per seat, then
 * StartGame wires the UI events and enters StartRound. Online, PrepareOnlineGame adopts the
 * GameData held by an OnlineGame, and StartOnlineGame resumes at whatever state that game reports.
 * A round runs StartRound, Roll and PlayerTurn. A bid leads to ChangeTurn; a dudo or calza runs a
 * reveal animation chain that ends in a new round, a player kill or End. Each player action first
 * goes through rulesEngine.ProcessEvent with game passed by ref, and any rejection enters Error.
 * The cached currentPlayer is re-read from game.CurrentPlayer at each state entry, and analytics
 * events mark the start and stop of every match.
 */
using quarefen;
using quarefen.statemachine;
using quarefen.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game.Graphics;
using TorveLix.Perudo.Game.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;

using quarefen.services.analytics;
using AnalyticsEvent = quarefen.services.analytics.AnalyticsEvent;

namespace TorveLix.Perudo.Game
{
    /// <summary>
    /// Each X_EnterState method below is the entry handler for the matching GameManagerState.
    /// Transitions happen only through SetState calls, most of them made from completion callbacks
    /// of player, graphic and HUD animations, so a turn is a chain of asynchronous steps rather
    /// than a loop.
    /// </summary>
    public class GameManager : StateMachine<GameManagerState>
    {
        [Header("Managers")]
        [SerializeField] private RulesEngine rulesEngine;

        [Header("Datas")]
        [SerializeField] private PerudoColors colors;

        [SerializeField] private ScoringSettings scoringSettings;

        [SerializeField] private AIProfile defaultAIProfile;

        [Header("Game showed for Debug")]
        [SerializeField] private GameData game;

        private GameSettings gameSettings;
        /// <summary>
        /// Match session id for offline analytics only; online events use the online game's own id.
        /// </summary>
        private string offlineGameId;

        [SerializeField] private GameObject playersGO;
        /// <summary>
        /// One manager component per seat, all added to playersGO; the private indexer finds them
        /// by player id.
        /// </summary>
        private List<AbstractPlayerManager> players;
        /// <summary>
        /// Manager of the seat game.CurrentPlayer points to, refreshed at StartRound, ChangeTurn,
        /// End and in both Start methods; the dudo and calza callbacks read it when they run, not
        /// when they are created.
        /// </summary>
        private AbstractPlayerManager currentPlayer;
        /// <summary>
        /// Assigned for the Solo and Tutorial human seat and the online local seat; PassAndPlay
        /// never assigns it, so there it stays null and every comparison with currentPlayer is
        /// false.
        /// </summary>
        private AbstractPlayerManager localPlayer;
        
        private GameGraphicManager gameGraphic;
        private GameUIManager gameUIManager;
        private GameUI gameHUD;

        /// <summary>
        /// Time scale saved by OnPause so OnResume can put it back.
        /// </summary>
        private float currentTimeScale;

        /// <summary>
        /// Null for offline matches; EndGame and OnDestroy use it to tell online from offline.
        /// </summary>
        private OnlineGame onlineGame = null;

        public static StepId currentTutoStep;

        //Animation callbacks
        private Action onDudoFinished;
        /// <summary>
        /// Both completions are assigned in Dudo or Calza before the animation chain starts and are
        /// invoked only at the end of that chain, through LooseDie, WinDie or a direct call in
        /// OnRevealOver.
        /// </summary>
        private Action onCalzaFinished;

        /// <summary>
        /// Rebuilt at each end of match, ordered by rank.
        /// </summary>
        private List<PlayerGameOverData> gameOverPlayers;

        private AbstractPlayerManager this[int playerId]
        {
            get
            {
                // List.Find returns null when no manager has that id, so callers that use the
                // result directly need the id to exist in players.
                return players.Find(p => p.Id == playerId);
            }
        }

        //Public functions
        public void PrepareGame(string offlineGameId, GameSettings gameSettings, out GameGraphicData graphicData, out GameUIData UIData)
        {
            // Must run before StartGame, which relies on the game, players and settings set up
            // here.
            this.offlineGameId = offlineGameId;
            this.gameSettings = gameSettings;

            CreateGame();
            CreatePlayers(gameSettings);

            // firstPlayerId comes from game.CurrentPlayer, which CreatePlayers has just set, so
            // CreateGame and CreatePlayers must run before this line.
            graphicData = new GameGraphicData() { players = gameSettings.playerGraphicDatas, firstPlayerId = game.CurrentPlayer.id };
            UIData = new GameUIData() { players = gameSettings.playerGraphicDatas};
        }

        private void CreateGame()
        {
            Kilogger.Debug("GAME MANAGER :: CREATING GAME");

            // Starts with no bid and an empty player list; CreatePlayers fills the list and picks
            // the current player.
            game = new GameData()
            {
                currentState = GameState.RoundStart,
                lastBid = null,
                players = new List<PlayerGameData>()
            };
        }

        private void CreatePlayers(GameSettings gameSettings)
        {
            Kilogger.Debug("GAME MANAGER :: CREATING PLAYERS");
            players = new List<AbstractPlayerManager>();

            // Trims a copy from the end down to numberOfPlayers; for example six graphic entries
            // with numberOfPlayers 4 lose the last two. With fewer entries than numberOfPlayers
            // nothing is removed or added.
            List<PlayerGraphicData> newPlayerData = new List<PlayerGraphicData>(gameSettings.playerGraphicDatas);
            while (newPlayerData.Count > gameSettings.numberOfPlayers)
            {
                newPlayerData.RemoveAt(newPlayerData.Count - 1);
            }
            // Puts the trimmed copy back into the settings, so the seat loops below iterate only
            // the kept entries.
            gameSettings.playerGraphicDatas = newPlayerData;

            //Add components based on mode
            switch (gameSettings.gameMode)
            {
                // Every case adds one PlayerGameData and one manager per graphic entry in list
                // order, so game.players and players share that order; the cases differ only in
                // which manager types they add and what extra configuration each gets.
                case GameMode.PassAndPlay:
                    //A player for each starting player data
                    foreach (PlayerGraphicData playerStarting in gameSettings.playerGraphicDatas)
                    {
                        //Generate the player manager depending on the player type
                        AbstractPlayerManager pm;
                        // Human seats use the pass-and-play manager and, unlike the other modes,
                        // none of them becomes localPlayer.
                        if (playerStarting.isLocalPlayer) {
                            pm = playersGO.AddComponent<PPPlayerManager>();
                        } else {
                            pm = playersGO.AddComponent<AIPlayerManager>();
                        }

                        // Each seat starts with its configured dice count and with palafico flags
                        // and success counters cleared.
                        PlayerGameData playerData = new PlayerGameData()
                        {
                            id = playerStarting.playerId,
                            diceCount = playerStarting.startDiceCount,
                            hasBeenPalafico = false,
                            isPalafico = false,
                            successfulDudos = 0,
                            successfulCalzas = 0
                        };

                        game.players.Add(playerData);

                        //Initialize the player manager
                        pm.Init(playerData, playerStarting, game, rulesEngine);
                        players.Add(pm);
                    }

                    break;

                case GameMode.Solo:
                    //A player for solo, and AI for the others
                    foreach (PlayerGraphicData playerStarting in gameSettings.playerGraphicDatas)
                    {
                        AbstractPlayerManager pm;
                        if (playerStarting.isLocalPlayer)
                        {
                            pm = playersGO.AddComponent<SoloPlayerManager>();
                            // Solo keeps the human manager as localPlayer so achievements, roll
                            // display and the victory check in analytics can target it.
                            localPlayer = pm;
                        }
                        else
                        {
                            AIPlayerManager aipm = playersGO.AddComponent<AIPlayerManager>();
                            // AI seats take their behaviour profile from their own graphic entry.
                            aipm.Profile = playerStarting.aiProfile;
                            pm = aipm;
                        }

                        PlayerGameData playerData = new PlayerGameData()
                        {
                            id = playerStarting.playerId,
                            diceCount = playerStarting.startDiceCount,
                            hasBeenPalafico = false,
                            isPalafico = false,
                            successfulDudos = 0,
                            successfulCalzas = 0
                        };

                        game.players.Add(playerData);
                        pm.Init(playerData, playerStarting, game, rulesEngine);
                        players.Add(pm);
                    }
                    break;
                case GameMode.Tutorial:
                    // Tutorial progress is reset to its first step before any seat is built; the
                    // quit analytics later report this step.
                    TutoAdvancement.currentTutoStep = StepId.tuto_start;

                    foreach (PlayerGraphicData playerStarting in gameSettings.playerGraphicDatas)
                    {
                        AbstractPlayerManager pm;
                        if (playerStarting.isLocalPlayer)
                        {
                            TutoPlayerManager tpm = playersGO.AddComponent<TutoPlayerManager>();
                            // The tutorial seat gets its own configuration from the graphic entry,
                            // and the scripted opponents below get a script configuration plus an
                            // AI profile.
                            tpm.confData = playerStarting.tutoPlayerConf;
                            pm = tpm;

                            localPlayer = tpm;
                        }
                        else
                        {
                            ScriptablePlayerManager spm = playersGO.AddComponent<ScriptablePlayerManager>();
                            spm.confData = playerStarting.scriptablePlayerConf;
                            spm.Profile = playerStarting.aiProfile;
                            pm = spm;
                        }

                        PlayerGameData playerData = new PlayerGameData()
                        {
                            id = playerStarting.playerId,
                            diceCount = playerStarting.startDiceCount,
                            hasBeenPalafico = false,
                            isPalafico = false,
                            successfulDudos = 0,
                            successfulCalzas = 0
                        };

                        game.players.Add(playerData);
                        pm.Init(playerData, playerStarting, game, rulesEngine);
                        players.Add(pm);
                    }
                    break;
            }

            // The index is clamped into the seat range, so firstPlayerIndex 7 with 4 players picks
            // index 3 and -1 picks index 0; game.players must hold at least numberOfPlayers
            // entries for the result to be valid.
            game.CurrentPlayer = game.players[Mathf.Clamp(gameSettings.firstPlayerIndex, 0, gameSettings.numberOfPlayers - 1)];
            Kilogger.Debug("GAME MANAGER :: FIRST PLAYER IS " + game.CurrentPlayer);
        }

        public void StartGame(GameGraphicManager gameGraphic, GameUIManager gameUIManager, Action callback)
        {
            this.gameGraphic = gameGraphic;
            this.gameUIManager = gameUIManager;
            this.gameHUD = gameUIManager.GameHUD;

            // Offline matches listen to pause, resume and quit from the options panel and to quit
            // from the tutorial panel; online matches subscribe a different set in
            // StartOnlineGame.
            this.gameUIManager.GameOptions.OnPause += this.OnPause;
            this.gameUIManager.GameOptions.OnResume += this.OnResume;
            this.gameUIManager.GameOptions.OnQuit += this.OnQuit;
            this.gameUIManager.GameTutoUI.OnQuit += this.OnQuit;
            // Keeps HUD avatars aligned with the player positions the graphic manager reports.
            this.gameGraphic.OnPlayerPositionChange += this.gameHUD.UpdateAvatarsPosition;

            
            this.gameGraphic.StartLevel(null);
            gameHUD.HideBidUI();

            // The starting manager is resolved by id, and each manager is told whether it is the
            // one that starts.
            currentPlayer = this[game.CurrentPlayer.id];

            foreach (AbstractPlayerManager player in players)
            {
                player.SetGraphics(gameGraphic, gameUIManager);
                player.PrepareGame(currentPlayer == player);
            }

            // The round starts before the start analytics and the callback; from here the chain
            // continues through player and animation callbacks.
            SetState(GameManagerState.StartRound);
            SendStartOfflineGameAnalytic();

            if (callback != null) { callback(); }
        }

        /// <summary>
        /// Offline start event; playerPlayOrder and playerClockSec are sent as fixed values, and
        /// the tutorial flag follows the game mode.
        /// </summary>
        private void SendStartOfflineGameAnalytic()
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            LobbyService lobby = Services.Instance.GetService<LobbyService>();

            analytics.SendEvent(new MatchStartOffline
            {
                matchSessionId = this.offlineGameId,
                lobbySessionId = lobby.SessionId,
                mode = this.gameSettings.gameMode,
                mapID = profile.Profile.MapIndex,
                totalPlayerCount = this.gameSettings.numberOfPlayers,
                playerPlayOrder = -1,
                launchMethod = MatchLaunchMethod.create,
                playerClockSec = 0,
                difficulty = this.gameSettings.AIDifficulty,
                isOnline = false,
                isTutorial = this.gameSettings.gameMode == GameMode.Tutorial,
                cupSkin = profile.Profile.Cup.ToString(),
                diceSkin = profile.Profile.Die.ToString()
            });
        }

        public void PrepareOnlineGame(OnlineGame onlineGame, out GameGraphicData gameGraphicData, out GameUIData gameUIData)
        {
            this.onlineGame = onlineGame;
            // Runs with the same rules engine used for live events, before the settings are
            // generated and before game is read from onlineGame.gameState.
            this.onlineGame.ProcessPassedEvents(rulesEngine);
            gameSettings = this.onlineGame.GenerateGameSettings(colors);
            
            // These eight handlers are the ones OnDestroy removes.
            this.onlineGame.OnGameAborted += OnGameAborted;
            this.onlineGame.OnGameForfeited += OnGameForfeited;
            this.onlineGame.OnGameTimeout += OnGameTimeout;
            this.onlineGame.OnPlayerForfeited += OnPlayerForfeited;
            this.onlineGame.OnPlayerTimeout += OnPlayerTimeout;
            this.onlineGame.OnDisconnected += OnConnectionLost;
            this.onlineGame.OnReconnected += OnReconnected;
            this.onlineGame.OnGameOver += OnGameOutcome;

            // Online play adopts the GameData held by the online game's state instead of calling
            // CreateGame.
            game = onlineGame.gameState.GameData;

            CreateOnlinePlayerManagers(onlineGame, gameSettings);

            gameGraphicData = new GameGraphicData { players = gameSettings.playerGraphicDatas, firstPlayerId = game.CurrentPlayer.id };
            gameUIData = new GameUIData { players = gameSettings.playerGraphicDatas, gameId = this.onlineGame.gameId };
        }

        public void CreateOnlinePlayerManagers(OnlineGame onlineGame, GameSettings gameSettings)
        {
            Kilogger.Info("ONLINE GAME MANAGER :: CREATING PLAYERS");
            players = new List<AbstractPlayerManager>();

            // Managers are created in the order of onlineGame.players, not in the order of
            // game.players.
            foreach (OnlineGamePlayer player in onlineGame.players)
            {
                AbstractOnlinePlayerManager playerManager = null;

                if (player.isLocalPlayer)
                {
                    // The local seat gets a LocalPlayerManager and becomes localPlayer; every
                    // other seat gets a DistantPlayerManager.
                    playerManager = playersGO.AddComponent<LocalPlayerManager>();
                    localPlayer = playerManager;
                }
                else
                {
                    // Each distant seat receives its own clone of defaultAIProfile through
                    // Object.Instantiate, so the asset itself is not shared between seats.
                    playerManager = playersGO.AddComponent<DistantPlayerManager>();
                    ((DistantPlayerManager)playerManager).Profile = UnityEngine.Object.Instantiate(defaultAIProfile);
                }

                // Game data for the seat is looked up by the player's localId.
                PlayerGameData playerData = game[player.localId];
                PlayerGraphicData playerStartingData = gameSettings[player.localId];

                // Online managers receive the OnlineGame itself in Init, while offline managers
                // receive the GameData and settings.
                playerManager.Init(onlineGame, playerData, player, rulesEngine);
                players.Add(playerManager);
            }
        }

        public void StartOnlineGame(GameGraphicManager gameGraphic, GameUIManager gameUIManager, Action callback)
        {
            this.gameGraphic = gameGraphic;
            this.gameUIManager = gameUIManager;

            // Online matches offer menu and forfeit instead of quit; the pause and resume handlers
            // subscribed here have empty bodies.
            this.gameUIManager.GameOptions.OnMenu += this.Leave;
            this.gameUIManager.GameOptions.OnPause += OnPauseOnline;
            this.gameUIManager.GameOptions.OnResume += OnResumeOnline;
            this.gameUIManager.GameOptions.OnForfeit += Forfeit;

            gameHUD = gameUIManager.GameHUD;
            this.gameGraphic.OnPlayerPositionChange += gameHUD.UpdateAvatarsPosition;

            this.gameGraphic.StartLevel(null);
            // Restores the dice of the last roll and, if any, the last bid, so a resumed match
            // shows the table as it was left.
            this.gameGraphic.SetDices(this.game.GetLastRoll());

            if (this.game.lastBid != null)
            {
                gameHUD.SetLastBid(game.lastBid.diceCount, game.lastBid.dieValue, null);
            }
            gameHUD.HideBidUI();

            currentPlayer = this[game.CurrentPlayer.id];
            Kilogger.Debug("GAME MANAGER :: FIRST PLAYER IS " + game.CurrentPlayer);
            
			foreach (AbstractPlayerManager player in players)
            {
                player.SetGraphics(gameGraphic, gameUIManager);
                player.PrepareGame(currentPlayer == player);
            }

            // Unlike StartGame, the callback runs here before any state is set.
            if (callback != null) { callback(); }
          
            // Resumes at the state the online game reports: RoundStart starts a fresh round,
            // PlayerTurn re-enters the turn without rolling, GameEnd goes to End, and any other
            // value sets no state at all.
            switch (game.currentState)
            {
                case GameState.RoundStart:
                    SetState(GameManagerState.StartRound);
                    break;

                case GameState.PlayerTurn:
                    //Skip StartRound because reconnection
                    SetState(GameManagerState.PlayerTurn);
                    // localPlayer must exist here; it is assigned only when one of
                    // onlineGame.players is the local player.
                    localPlayer.OnAnotherPlayerRollComplete(); //Show other players' dice
                    break;

                case GameState.GameEnd:
                    SetState(GameManagerState.End);
                    break;
            }

            SendStartOnlineGameAnalytic();
        }

        /// <summary>
        /// Online start event; the session id is read from the online game service's current game
        /// rather than from the onlineGame field, and the human count uses numberOfPlayers while
        /// the stop event uses max_players.
        /// </summary>
        private void SendStartOnlineGameAnalytic()
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            OnlineGame gameData = Services.Instance.GetService<OnlineGameService>().CurrentGame;
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            LobbyService lobby = Services.Instance.GetService<LobbyService>();
            quarefen.services.analytics.AnalyticsEvent matchStart = new MatchStartOnline
            {
                matchSessionId = gameData.gameId,
                lobbySessionId = lobby.SessionId,
                mapID = profile.Profile.MapIndex,
                playerCountHuman = this.gameSettings.numberOfPlayers,
                playerPlayOrder = -1,
                launchMethod = gameData.launchMethod,
                playerClockSec = gameData.gameConfiguration.timeout,
                difficulty = this.gameSettings.AIDifficulty,
                isOnline = true,
                isTutorial = false,
                isAsynchronous = true,
                isPrivate = gameData.gameConfiguration.@private,
                isRanked = gameData.gameConfiguration.rated,
                cupSkin = profile.Profile.Cup.ToString(),
                diceSkin = profile.Profile.Die.ToString(),
                mode = GameMode.Online,
                isObservable = false
            };

            analytics.SendEvent(matchStart);
        }
        
        public void StartRound_EnterState()
        {
            // The palafico banner is refreshed and the previous bid cleared before the new round's
            // state changes.
            gameHUD.RefreshPalafico(game.IsAPlayerPalafico, game.PalaficoPlayer);
            gameHUD.ClearLastBid();

            // The round counter rises on every round start, including those after each dudo, calza
            // and kill.
            this.game.CurrentRound++;
            // Re-reads the starting seat, which may differ from the previous round's because
            // ProcessEvent updated game during the last dudo or calza.
            currentPlayer = this[game.CurrentPlayer.id];

            // Only the current player drives the round start; its completion moves to Roll.
            currentPlayer.StartRound(() => this.SetState(GameManagerState.Roll));
        }

        private void Roll_EnterState()
        {
            Kilogger.Debug("GAME MANAGER :: ROLLING DICE");
            currentPlayer.Roll(rollEvent =>
            {
                // ProcessEvent receives game by ref, so game may be updated or replaced; on false
                // the machine enters Error and returns before any graphic update or further state.
                if (rulesEngine.ProcessEvent(rollEvent, ref game)) //Update game state
                {
                    Kilogger.Debug("GAME MANAGER ::  DICE ROLL WAS OK");
                }
                else
                {
                    SetState(GameManagerState.Error);
                    return;
                }

                currentPlayer.OnRoll(rollEvent); //Update player graphic
                // The next state waits for the dice animation to complete.
                gameGraphic.Roll(rollEvent.roll, currentPlayer.Id, () => //Animate dice
                {
                    // The local reveal uses Unity's object truth test, which is false when
                    // localPlayer is null, as in PassAndPlay; an eliminated local player also gets
                    // no reveal.
                    currentPlayer.OnRollComplete(rollEvent);
                    //TRICK: If another player is local, show rolls immediatly
                    if (localPlayer && game[localPlayer.Id].IsStillInGame)
                    {
                        localPlayer.OnAnotherPlayerRollComplete();
                    }

                    SetState(GameManagerState.PlayerTurn);
                });
            });
        }

        private void PlayerTurn_EnterState()
        {
            Kilogger.Debug("GAME MANAGER :: STARTING " + game.CurrentPlayer + "'S TURN WITH " + currentPlayer.Id + "'S PLAYER MANAGER");
            // The turn queue display is moved to the current seat before that player is asked to
            // act.
            gameGraphic.SetPlayerQueue(currentPlayer.Id);

            // Dispatches on the event type; an event of any other type is ignored and the machine
            // stays in PlayerTurn with no further step.
            currentPlayer.StartTurn(ge =>
            {
                if (ge is BidEvent)
                {
                    Bid(ge as BidEvent);
                }
                else if (ge is DudoEvent)
                {
                    Dudo(ge as DudoEvent);
                }
                else if (ge is CalzaEvent)
                {
                    Calza(ge as CalzaEvent);
                }
            });
        }

        private void Bid(BidEvent bidEvent)
        {
            // A rejected bid goes to Error instead of playing the bid animation.
            if (rulesEngine.ProcessEvent(bidEvent, ref game)) //Handle the bid
            {
                // Bid animation, then end of turn, then ChangeTurn, which picks up the next seat
                // from game.
                currentPlayer.OnBid(bidEvent, () =>
                {
                    currentPlayer.EndTurn(bidEvent, () =>
                    {
                        SetState(GameManagerState.ChangeTurn);
                    });
                });
            }
            else
            {
                SetState(GameManagerState.Error);
            }
        }
        
        private void Dudo(DudoEvent dudoEvent)
        {
            RulesEngine.DudoData dudoData;
            // dudoData carries the outcome the rules engine computed: who loses a die, whether
            // they died or became palafico, and whether pacos counted as jokers.
            if (rulesEngine.ProcessEvent(dudoEvent, ref game, out dudoData)) //Handle the dudo
            {
                //Increment achievements
                if (currentPlayer == localPlayer && dudoData.dudoSuccess)
                {
                    // Counted only when the local seat made a successful dudo; the elimination
                    // counter rises only when that dudo also left a player dead.
                    Services.Instance.GetService<AchievementsService>().IncrementDudoSuccessesAchievements();
                    if (dudoData.playerDead)
                    {
                        Services.Instance.GetService<AchievementsService>().IncrementEliminatePlayersAchievements();
                    }
                }

                // Stored, not run: the reveal chain started below ends in OnRevealOver, whose
                // LooseDie completion invokes it. A death takes precedence over a new palafico,
                // which shows its panel before the next round starts.
                onDudoFinished = () =>
                {
                    currentPlayer.EndTurn(dudoEvent, () =>
                    {
                        //Kill the player if it's dead
                        if (dudoData.playerDead)
                        {
                            KillPlayer(dudoData.playerId);
                        }
                        else if (dudoData.newPalafico)
                        {
                            PlayerGraphicData playerWhoBecamePalafico = gameSettings[dudoData.playerId];
                            gameHUD.ShowPalafico(playerWhoBecamePalafico, () => SetState(GameManagerState.StartRound));
                        }
                        else
                        {
                            SetState(GameManagerState.StartRound);
                        }
                    });
                };

                // Chain: the caller's dudo animation, DudoGraphic, the HUD dudo panel, the dice
                // reveal with its per-player hooks, OnRevealOver, the die loss, then
                // onDudoFinished.
                currentPlayer.OnDudo(dudoEvent, () => 
                {
                    DudoGraphic(dudoData, currentPlayer.Id);
                });
                
            }
            else
            {
                SetState(GameManagerState.Error);
            }
        }

        private void DudoGraphic(RulesEngine.DudoData dudoData, int callerId)
        {
            // Player controls are unwired before the reveal; the HUD panel shows the caller
            // against the player who made the challenged bid.
            gameGraphic.UnwireControls();

            gameHUD.Dudo(gameSettings.gameMode, gameSettings[currentPlayer.Id], gameSettings[dudoData.previousPlayerId], () =>
            {
                // The reveal counts dice of the last bid's value, so game.lastBid must be set;
                // pacos count as jokers only when dudoData says so.
                gameGraphic.RevealDices(game.lastBid.dieValue, dudoData.pacosWereJokers, callerId, OnStartRevealDices, OnStartRevealPlayer, pid => 
                {
                    OnRevealPlayer(pid, dudoData.pacosWereJokers);
                }, OnEndRevealPlayer, () => OnRevealOver(dudoData));
            });           
        }

        private void OnRevealOver(RulesEngine.DudoData dudoData)
        {
            gameHUD.HideDiceCount();
            gameHUD.HideBidUI();
            // A dudo always ends with dudoData.playerId losing a die, whichever side won the
            // challenge.
            gameHUD.DudoResult(dudoData, gameSettings[currentPlayer.Id], gameSettings[dudoData.previousPlayerId], () =>
            {
                gameGraphic.LooseDie(dudoData.playerId, onDudoFinished);
            });
        }

        private void Calza(CalzaEvent calzaEvent)
        {
            RulesEngine.CalzaData calzaData;
            // A rejected calza goes to Error; on success calzaData holds the outcome used by every
            // later step.
            if (rulesEngine.ProcessEvent(calzaEvent, ref game, out calzaData)) //Handle the calza
            {
                //Increment achievements
                if (currentPlayer == localPlayer && calzaData.calzaSuccess)
                {
                    // Only a successful calza by the local seat counts toward the achievement.
                    Services.Instance.GetService<AchievementsService>().IncrementCalzaSuccessesAchievements();
                }

                //During animation, end turn
                onCalzaFinished = () =>
                {
                    // Success goes straight to a new round, so death and a new palafico are
                    // checked only when the calza failed.
                    currentPlayer.EndTurn(calzaEvent, () =>
                    {
                        //Calza succeeded, go back to beginning of round
                        if (calzaData.calzaSuccess)
                        {
                            SetState(GameManagerState.StartRound);
                        }
                        //Kill the player
                        else if (calzaData.playerDead)
                        {
                            KillPlayer(calzaData.playerId);
                        }
                        else if (calzaData.newPalafico)
                        {
                            PlayerGraphicData playerWhoBecamePalafico = gameSettings[calzaData.playerId];
                            gameHUD.ShowPalafico(playerWhoBecamePalafico, () => SetState(GameManagerState.StartRound));
                        }
                        else
                        {
                            SetState(GameManagerState.StartRound);
                        }
                    });
                };

                // Same chain as for a dudo: calza animation, CalzaGraphic, HUD panel, dice reveal,
                // OnRevealOver, die change, then onCalzaFinished.
                currentPlayer.OnCalza(calzaEvent, () => 
                {
                    CalzaGraphic(calzaData, currentPlayer.Id);
                });
            }
            else
            {
                SetState(GameManagerState.Error);
            }
        }

        private void CalzaGraphic(RulesEngine.CalzaData calzaData, int calzaCallerId)
        {
            gameGraphic.UnwireControls();
            // The calza panel receives the mode, the caller and the full result data, whereas the
            // dudo panel receives the two players involved.
            gameHUD.Calza(new GameCalzaPanelData() { gameMode = gameSettings.gameMode, caller = gameSettings[currentPlayer.Id], calzaData = calzaData }, () =>
            {
                gameGraphic.RevealDices(game.lastBid.dieValue, calzaData.pacosWereJokers, calzaCallerId, OnStartRevealDices, OnStartRevealPlayer, pid =>
                {
                    OnRevealPlayer(pid, calzaData.pacosWereJokers);
                }, OnEndRevealPlayer, () => OnRevealOver(calzaData));
            });
        }

        private void OnRevealOver(RulesEngine.CalzaData calzaData)
        {
            gameHUD.HideDiceCount();
            gameHUD.HideBidUI();
            // Three endings: success with a die won animates WinDie, success without a die won
            // calls onCalzaFinished directly, and failure animates LooseDie; every path reaches
            // onCalzaFinished.
            gameHUD.CalzaResult(calzaData, () =>
            {
                if (calzaData.calzaSuccess)
                {
                    if (calzaData.dieWon)
                    {
                        gameGraphic.WinDie(calzaData.playerId, onCalzaFinished);
                    }
                    //TRICK: TO KEEP ORDER, BEWARE IF WE MOVE AT TOP LEVEL
                    else if (onCalzaFinished != null)
                    {
                        onCalzaFinished.Invoke();
                    }
                }
                else
                {
                    gameGraphic.LooseDie(calzaData.playerId, onCalzaFinished);
                }
            });
        }

        private void KillPlayer(int playerId)
        {
            // The player manager, the graphic and then the HUD each handle the death in turn
            // before the next state is chosen.
            this[playerId].KillPlayer(() =>
            {
                gameGraphic.KillPlayer(playerId, () => 
                {
                    gameHUD.OnKillPlayer(playerId);

                    // game.currentState is read only after the animations; GameEnd goes to End and
                    // any other value starts a new round.
                    if (game.currentState == GameState.GameEnd)  {
                        SetState(GameManagerState.End);
                    } else {
                        SetState(GameManagerState.StartRound);
                    }
                });
            });
        }

        private void OnStartRevealDices()
        {
            // The counter starts at zero for the bid's die value; OnRevealPlayer raises it player
            // by player.
            gameHUD.ShowDiceCount();
            gameHUD.UpdateDiceCount(0, game.lastBid.dieValue);
        }

        private void OnStartRevealPlayer(int playerId)
        {
            gameHUD.ShowRevealAvatar(gameSettings[playerId], null);
        }

        private void OnRevealPlayer(int playerId, bool pacosAreJokers)
        {
            // If this player holds 2 dice counted for the bid value, the counter rises by 2 and
            // the avatar updates; 0 leaves both untouched.
            int diceFound = game[playerId].GetDiceCount(game.lastBid.dieValue, pacosAreJokers);
            if (diceFound != 0)
            {
                gameHUD.IncreaseDiceCount(diceFound);
                gameHUD.OnUpdateAvatarReveal();
            }
        }

        private void OnEndRevealPlayer()
        {
            // Clears the per-player reveal display between players.
            gameHUD.HideRevealAvatar(null);
            gameHUD.UnScaleDiceCount();
        }

        private void ChangeTurn_EnterState()
        {
            // Reads the next seat from game after the bid was applied; that player's ChangeTurn
            // completion starts PlayerTurn.
            currentPlayer = this[game.CurrentPlayer.id];
            currentPlayer.ChangeTurn(() =>
            {
                SetState(GameManagerState.PlayerTurn);
            });
        }

        private void End_EnterState()
        {
            // The options button is unwired first, and currentPlayer is re-read from game before
            // EndGame uses it.
            gameHUD.UnwireOptionsButton();
            currentPlayer = this[game.CurrentPlayer.id];
            EndGame();
        }

        public void EndGame()
        {
            //Online games will receive EndGame from OnlineGame Events.
            if (onlineGame != null && onlineGame.LocalPlayerHasToSeeOutCome) 
            {
                // An online match whose local player must see the outcome defers to Outcome; every
                // other case builds the end screen here.
                SetState(GameManagerState.Outcome);
            } 
            else 
            {
                // OrderBy is stable, so players with equal rank keep their game.players order;
                // each score is computed with the total seat count, eliminated seats included.
                gameOverPlayers = new List<PlayerGameOverData>();

                //Gather end of game data
                foreach (PlayerGameData player in game.players.OrderBy(p => p.rank))
                {
                    gameOverPlayers.Add(new PlayerGameOverData
                    {
                        id = player.id,
                        leftDices = player.diceCount,
                        playerSettings = gameSettings[player.id],
                        rank = player.rank,
                        successfullCalzas = player.successfulCalzas,
                        successfullDudos = player.successfulDudos,
                        score = scoringSettings.ComputeScore(player, players.Count)
                    });
                }

                // currentPlayer plays its game-over handling first; the end screen follows, and
                // the offline stop event and main menu wait for that screen's callback.
                currentPlayer.HandleGameOverWon(gameOverPlayers, () =>
                {
                    gameHUD.ShowEndGame(gameOverPlayers, () => 
                    {
						SendStopOfflineGameAnalytics(MatchEndReason.match_completed);
                        ApplicationManager.Instance.OpenMainMenu();
                    });
                });
            }
        }

        /// <summary>
        /// Sends two online events in order, the match stop and then the table stop; the result
        /// counts as victory only when currentPlayer is the local seat.
        /// </summary>
        private void SendStopOnlineGameAnalytics(MatchEndReason matchEndReason, TableEndReason tableEndReason)
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            ScreenService screen = Services.Instance.GetService<ScreenService>();
            LobbyService lobby = Services.Instance.GetService<LobbyService>();

            analytics.SendEvent(new MatchStopOnline
            {
                matchSessionId = this.onlineGame.gameId,
                lobbySessionId = lobby.SessionId,
                mode = this.gameSettings.gameMode,
                mapID = profile.Profile.MapIndex,
                playerCountHuman = this.onlineGame.gameConfiguration.max_players,
                playerPlayOrder = -1,
                timeActiveSec = screen.currentGameChrono.Time,
                endReason = matchEndReason,
                playerResult = currentPlayer == localPlayer ? PlayerResult.victory : PlayerResult.defeat,
                playerClockSec = this.onlineGame.LocalPlayer.Clock.remaining,
                difficulty = this.gameSettings.AIDifficulty,
                isOnline = true,
                isTutorial = false,
                isAsynchronous = true,
                isPrivate = this.onlineGame.gameConfiguration.@private,
                isRanked = this.onlineGame.gameConfiguration.rated,
                turnCount = this.game.TurnCount,
                cupSkin = profile.Profile.Cup.ToString(),
                diceSkin = profile.Profile.Die.ToString()
            });
            
            // The table stop counts max_players as both slots and humans with zero AI, and times
            // the table chrono where the match stop uses the game chrono.
            analytics.SendEvent(new TableStop
            {
                matchSessionId = this.onlineGame.gameId,
                endReason = tableEndReason,
                playerCountSlots = this.onlineGame.gameConfiguration.max_players,
                playerCountHuman = this.onlineGame.gameConfiguration.max_players,
                playerCountAI = 0,
                playerClockSec = this.onlineGame.LocalPlayer.Clock.remaining,
                isAsynchronous = this.onlineGame.gameConfiguration.game_mode == com.zenmerix.@async.GameConfiguration.GameMode.Asynchronous,
                isPrivate = this.onlineGame.gameConfiguration.@private,
                isRanked = this.onlineGame.gameConfiguration.rated,
                timeActiveSec = screen.currentTableChrono.Time
            });
        }
        
        /// <summary>
        /// Offline stop event; playerResult is victory only when currentPlayer is localPlayer, so
        /// with PassAndPlay, where localPlayer stays null, it always reports defeat.
        /// </summary>
        private void SendStopOfflineGameAnalytics(MatchEndReason matchEndReason)
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            ScreenService screen = Services.Instance.GetService<ScreenService>();
            LobbyService lobby = Services.Instance.GetService<LobbyService>();

            analytics.SendEvent(new MatchStopOffline
            {
                matchSessionId = this.offlineGameId,
                lobbySessionId = lobby.SessionId,
                mode = this.gameSettings.gameMode,
                mapID = profile.Profile.MapIndex,
                totalPlayerCount = this.gameSettings.numberOfPlayers,
                playerPlayOrder = -1,
                timeActiveSec = screen.currentTableChrono.Time,
                endReason = matchEndReason,
                playerResult = currentPlayer == localPlayer ? PlayerResult.victory : PlayerResult.defeat,
                playerClockSec = -1,
                difficulty = this.gameSettings.AIDifficulty,
                isOnline = false,
                isTutorial = this.gameSettings.gameMode == GameMode.Tutorial,
                turnCount = this.game.TurnCount,
                cupSkin = profile.Profile.Cup.ToString(),
                diceSkin = profile.Profile.Die.ToString()
            });
        }

        /// <summary>
        /// The step sequence number is the integer value of the current tutorial step, and the time
        /// on step comes from the game chrono.
        /// </summary>
        private void SendQuitTutoStepAnalytics(StepStatus status)
        {
            AnalyticsService analytics = Services.Instance.GetService<AnalyticsService>();
            ProfileService profile = Services.Instance.GetService<ProfileService>();
            ScreenService screen = Services.Instance.GetService<ScreenService>();
            
            analytics.SendEvent(new TutorialStep
            {
                stepId = TutoAdvancement.currentTutoStep,
                stepSequenceNumber = ((int)TutoAdvancement.currentTutoStep),
                stepStatus = status,
                timeOnStep = screen.currentGameChrono.Time,
                isTutoComplete = profile.Profile.IsTutoComplete
            });
        }

        /// <summary>
        /// The ranking updates are not read; any game-over notice moves the machine to Outcome.
        /// </summary>
        private void OnGameOutcome(List<com.zenmerix.PlayerRankingUpdate> updates)
        {
            SetState(GameManagerState.Outcome);
        }

        /// <summary>
        /// Builds the same rank-ordered end data as EndGame, then confirms the outcome to the
        /// service before showing it.
        /// </summary>
        private void Outcome_EnterState()
        {
            gameOverPlayers = new List<PlayerGameOverData>();

            //Gather end of game data
            foreach (PlayerGameData player in game.players.OrderBy(p => p.rank))
            {
                gameOverPlayers.Add(new PlayerGameOverData
                {
                    id = player.id,
                    leftDices = player.diceCount,
                    playerSettings = gameSettings[player.id],
                    rank = player.rank,
                    successfullCalzas = player.successfulCalzas,
                    successfullDudos = player.successfulDudos,
                    score = scoringSettings.ComputeScore(player, players.Count)
                });
            }

                // The confirmation uses localPlayer's id, so a local seat must exist; stop
                // analytics and the menu wait for the end screen's callback.
                SendGameOutcomeConfirmation();
                gameHUD.ShowEndGame(gameOverPlayers, () => 
                {
                    SendStopOnlineGameAnalytics(MatchEndReason.match_completed, TableEndReason.match_completed);
                    ApplicationManager.Instance.OpenMainMenu();
                });
        }

        private void SendGameOutcomeConfirmation()
        {
            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            onlineGameService.SendGameOutcomeConfirmation(localPlayer.Id);
        }

        private void Error_EnterState()
        {
            // Only logs the state that failed; no transition follows, so the machine stays in
            // Error.
            Kilogger.Fatal("GAME MANAGER :: THERE WAS AN UNRECOVERABLE ERROR DURING " + this.PreviousState + ", EXITING");
        }

        public void OnPause()
        {
            // Saves the current scale before freezing, so OnResume can restore a scale other than
            // 1.
            currentTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }

        public void OnResume()
        {
            // Restores the value saved by OnPause; currentTimeScale starts at 0, so this must
            // follow a pause.
            Time.timeScale = currentTimeScale;
        }

        public void OnQuit()
        {
            // Time scale is reset first because a pause may have left it at 0 before the menu
            // opens.
            Time.timeScale = 1;
            if (this.gameSettings.gameMode == GameMode.Tutorial)
            {
                SendQuitTutoStepAnalytics(StepStatus.quit);
            }
				
			// The offline stop event is sent on every quit, tutorials included, after any tutorial
			// step event.
			SendStopOfflineGameAnalytics(MatchEndReason.quit);
            ApplicationManager.Instance.OpenMainMenu();
        }

        public void OnPauseOnline()
        {
        }

        public void OnResumeOnline()
        {
        }

        public void Forfeit()
        {
            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();

            // The popup shows before the forfeit request; this method itself changes no state and
            // sends no analytics.
            gameUIManager.DisplayForfeitPopup();
            onlineGameService.ForfeitGame();
        }

        public void Leave()
        {
            OnlineGameService onlineGameService = Services.Instance.GetService<OnlineGameService>();
            // Leaving sends no stop analytics here and opens the main menu right after the service
            // call.
            onlineGameService.LeaveGame();
            ApplicationManager.Instance.OpenMainMenu();
        }

        #region ONLINE
        private void OnPlayerForfeited(int playerId)
        {
            // Player popups look up the affected seat's graphic data by id.
            gameUIManager.DisplayPlayerForfeitedPopup(gameSettings[playerId]);
        }

        private void OnPlayerTimeout(int playerId)
        {
            gameUIManager.DisplayPlayerTimeoutPopup(gameSettings[playerId]);
        }

        private void OnConnectionLost()
        {
            // Time scale is set back to 1 before the popup is shown.
            Time.timeScale = 1;
            gameUIManager.DisplayConnectionLostPopup();
        }

        public void OnReconnected()
        {
            gameUIManager.HidePopup();
        }

        private void OnGameForfeited()
        {
            // Unsubscribes from every online event first, so no further online callback reaches
            // this manager while it leaves.
            OnDestroy();
            SendStopOnlineGameAnalytics(MatchEndReason.quit, TableEndReason.quit);
            ApplicationManager.Instance.OpenMainMenu();
        }

        private void OnGameTimeout()
        {
            // Cleanup, analytics and the menu wait until the timeout popup's callback runs.
            gameUIManager.DisplayGameTimeoutPopup(() =>
            {
                OnDestroy();
                SendStopOnlineGameAnalytics(MatchEndReason.quit, TableEndReason.time_up);
                ApplicationManager.Instance.OpenMainMenu();
            });
        }

        private void OnGameAborted(bool manualAbort)
        {
            // manualAbort is not read; after cleanup and analytics the abort popup is shown
            // instead of opening the menu.
            OnDestroy();
            SendStopOnlineGameAnalytics(MatchEndReason.quit, TableEndReason.quit);
            gameUIManager.DisplayAbortPopup();
        }

        private void OnDestroy()
        {
            // Resets the time scale, then removes the eight online handlers added in
            // PrepareOnlineGame; offline, onlineGame is null and only the time scale changes.
            Time.timeScale = 1;
            if (onlineGame != null)
            { 
                onlineGame.OnGameAborted -= OnGameAborted;
                onlineGame.OnGameForfeited -= OnGameForfeited;
                onlineGame.OnGameTimeout -= OnGameTimeout;
                onlineGame.OnPlayerForfeited -= OnPlayerForfeited;
                onlineGame.OnPlayerTimeout -= OnPlayerTimeout;
                onlineGame.OnDisconnected -= OnConnectionLost;
                onlineGame.OnReconnected -= OnReconnected;
                onlineGame.OnGameOver -= OnGameOutcome;
            }
        }
        #endregion
    }
}

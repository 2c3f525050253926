/*
 * Drives the 3D table for a Perudo match. Prepare creates one PlayerGraphic per player in data
 * order, seats them evenly and parks the camera at the far pose; StartLevel then streams UI anchor
 * positions every frame. Viewpoint, cup actions, rolls and die transfers are resolved by player id
 * against two lists: every player and the still-active ones. The camera keeps a Far, Close or Top
 * state. The round-end reveal chains delayed callbacks: cups open one by one, then the camera
 * visits each player to highlight matching dice.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using quarefen;
using quarefen.VSS;
using quarefen.tools;
using TMPro;
using DG.Tweening;
using TorveLix.Perudo.Game.Sound;

namespace TorveLix.Perudo.Game.Graphics
{
    public class GameGraphicManager : Level<GameGraphicData>
    {
        /// <summary>
        /// Hashed once, so SetGameChatSpace avoids a string lookup on each call.
        /// </summary>
        protected static int ANIM_CHAT_OPEN = Animator.StringToHash("isChatOpen");

        /// <summary>
        /// Every created player in data order, kept after elimination so that lookups by id still
        /// work.
        /// </summary>
        private List<PlayerGraphic> players;
        /// <summary>
        /// Players still in the game, in seat order; seat angles and reveal order are computed from
        /// this list.
        /// </summary>
        private List<PlayerGraphic> activePlayers;
        /// <summary>
        /// Turn order starting at a given player, filled by SetPlayerQueue and read when the
        /// viewpoint player is no longer active.
        /// </summary>
        private Queue<PlayerGraphic> activePlayersQueue;
        /// <summary>
        /// The player the table is turned toward; null until a viewpoint is set.
        /// </summary>
        private PlayerGraphic playerPov;
        /// <summary>
        /// Raised every frame by UpdatePositions with a map from player id to that player's UI
        /// anchors.
        /// </summary>
        public event Action<Dictionary<int, PlayerPositionForUI>> OnPlayerPositionChange;
        

        //Game Sound //keep for pod syncer
        private GameSoundManager soundManager;

        [Header("Instanciation")]
        [SerializeField]
        private PlayerGraphic playerGraphicTemplate = null;

        [Header("Input")]
        [SerializeField] private GameInputManager inputManager = null;

        [Header("Players")]
        [SerializeField]
        private GameObject playersParent = null;
        [SerializeField, Range(0, 2)]
        private float placePlayerAnimDuration = 0.9f;

        [Header("Game Camera")]
        [SerializeField]
        private Camera gameCamera = null;
        [SerializeField]
        private Animator camAnimator = null;
        [SerializeField]
        private Transform topCamPos = null;
        [SerializeField]
        private Transform farCamPos = null;
        [SerializeField]
        private Transform closeCamPos = null;

        [Header("Chest")]
        [SerializeField]
        private ChestGraphic chest = null;

        [Header("Reveal")]
        [Range(0, 3), SerializeField]
        private float revealDelay = 0.5f;
        [Range(0, 3), SerializeField]
        private float revealCupsDelay = 0.2f;
        [Range(0, 3), SerializeField]
        private float revealCamDuration = 0.8f;
        [Range(0, 3), SerializeField]
        private float revealDicesPause = 1f;

        [SerializeField, Range(0, 1)]
        private float camTweenDuration = 0.4f;

        private enum CameraPos
        {
            Top, Far, Close
        }

        /// <summary>
        /// Starts as Far to match the camera pose that Prepare sets.
        /// </summary>
        private CameraPos camPos = CameraPos.Far;

        #region PUBLIC METHODS

        public override void Prepare(GameGraphicData data, Action levelReady)
        {
            //keep for pod syncer
            soundManager = GetComponent<GameSoundManager>();
            players = new List<PlayerGraphic>();

            foreach (PlayerGraphicData pData in data.players)
            {
                PlayerGraphic newPlayerGraphic = Instantiate(playerGraphicTemplate);

                // worldPositionStays false keeps the template's local transform under the players
                // parent.
                newPlayerGraphic.transform.SetParent(playersParent.transform, false);

                newPlayerGraphic.Init(pData, soundManager);
                players.Add(newPlayerGraphic);
            }

            // A copy, so removing eliminated players later leaves the full list intact.
            activePlayers = new List<PlayerGraphic>(players);

            PlacePlayers();

            gameCamera.transform.position = farCamPos.transform.position;
            gameCamera.transform.rotation = farCamPos.transform.rotation;

            levelReady?.Invoke();
        }

        public override void StartLevel(Action callback)
        {
            // StartCoroutine runs the body up to its first yield at once, so listeners get one
            // position update before callback runs.
            StartCoroutine(UpdatePositions());

            callback?.Invoke();
        }

        private void OnDestroy()
        {
            UnwireControls();
        }

        private IEnumerator UpdatePositions()
        {
            // Built once from the players active at start; the same dictionary is passed on every
            // frame.
            Dictionary<int, PlayerPositionForUI> positions = new Dictionary<int, PlayerPositionForUI>();
            foreach (PlayerGraphic playerGraphic in activePlayers)
            {
                positions.Add(playerGraphic.id, playerGraphic.PositionForUI);
            }
            while (true)
            {
                OnPlayerPositionChange?.Invoke(positions);
               
                // Yielding any ordinary value waits one frame.
                yield return true;
            }
        }

        public void WireControls()
        {
            // Removing first keeps the handler subscribed only once, even if WireControls is
            // called repeatedly.
            inputManager.OnTouch -= PlayerPovObservationToggle;
            inputManager.OnTouch += PlayerPovObservationToggle;
        }

        public void UnwireControls()
        {
            inputManager.OnTouch -= PlayerPovObservationToggle;
        }

        public void SetPlayerQueue(int currentPlayerId)
        {
            activePlayersQueue = new Queue<PlayerGraphic>();

            // Rotates the active list so it starts at the current player. Example: four players
            // with the current one at index 2 give the order 2, 3, 0, 1.
            int currentPlayerIdIndex = activePlayers.IndexOf(activePlayers.Find(p => p.id == currentPlayerId));
            for (int i = currentPlayerIdIndex; i < currentPlayerIdIndex + activePlayers.Count; i++)
            {
                activePlayersQueue.Enqueue(activePlayers[i % activePlayers.Count]);
            }
        }

        public void ChangePlayerPoV(int playerId, Action callback, bool showdice = true)
        {
            PlayerGraphic nextPov = players.Find(p => p.id == playerId);
            // Same viewpoint: no table turn, and callback runs immediately.
            if (playerPov == nextPov)
            {
                callback?.Invoke();
                return;
            }
            playerPov = nextPov;
            AnimatePlacePlayers(callback);
        }

        public void SetPlayerPoV(int playerId)
        {

            PlayerGraphic nextPov = players.Find(p => p.id == playerId);
            playerPov = nextPov;
            // Turns the parent instantly, unlike the other viewpoint setters, which animate each
            // seat.
            RotateTableToPlayer(playerId);

        }

        public void AnimateSetPlayerPoV(int playerId, Action callback)
        {

            PlayerGraphic nextPov = players.Find(p => p.id == playerId);
            playerPov = nextPov;

            // Closes the new viewpoint player's cup before the seats start turning.
            nextPov.CloseCup();
            AnimatePlacePlayers(callback);
        }

        private void PlayerPovObservationToggle(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Uses Unity's bool check on the component; touches do nothing without a viewpoint.
            if (!playerPov) return;

            // Each touch flips between looking into the viewpoint's cup with the close camera and
            // closing it with the far camera.
            if (playerPov.IsObserving)
            {
                PlayerPovStopObservation(() => { });
            }
            else
            {
                PlayerPovStartObservation();
            }
        }

        public void PlayerPovStartObservation()
        {
            playerPov.ObserveCup();
            CameraClose(() => { });
        }

        public void PlayerPovStopObservation(Action callback)
        {
            playerPov.CloseCup();
            CameraFar(callback);
        }

        public void PlayerStartObservation(int playerId)
        {
            PlayerGraphic player = players.Find(p => p.id == playerId);
            player.ObserveCup();
        }

        public void PlayerStartGlance(int playerId)

        {
            PlayerGraphic player = players.Find(p => p.id == playerId);
            player.GlanceCup();
        }

        public void PlayerCloseCup(int playerId)
        {
            PlayerCloseCup(playerId, null);
        }

        public void PlayerCloseCup(int playerId, Action callback)
        {
            PlayerGraphic player = players.Find(p => p.id == playerId);
            player.CloseCup(callback);
        }

        public void CloseAllCups()
        {
            foreach (PlayerGraphic p in activePlayers)
            {
                p.CloseCup();
            }
        }

        [ContextMenu("Place players")]
        public void PlacePlayers()
        {
            // Spaces seats evenly from 0 degrees in list order. Example: three players sit at 0,
            // 120 and 240.
            float playerStep = 360f / activePlayers.Count;
            float currAngle = -playerStep;
            foreach (PlayerGraphic pg in activePlayers)
            {
                currAngle += playerStep;
                pg.transform.localRotation = Quaternion.AngleAxis(currAngle, Vector3.up);
            }

        }

        [ContextMenu("Animate place players")]
        public void AnimatePlacePlayers()
        {
            AnimatePlacePlayers(() => { });
        }

        /// <summary>
        /// Tweens every active seat so the viewpoint player ends up facing front, correcting for
        /// the parent's current yaw.
        /// </summary>
        public void AnimatePlacePlayers(Action callback)
        {
            float playerStep = 360f / activePlayers.Count;
            float currAngle = -playerStep;
            // Stays 0 with no viewpoint, so the first active player is put in front; FindIndex
            // gives -1 when the viewpoint player is eliminated.
            int potentialPlayerPov = 0;

            if (playerPov != null)
            {
                potentialPlayerPov = activePlayers.FindIndex(pg => pg.id == playerPov.id);
            }

            if (potentialPlayerPov != -1)
            {
                // Example: four players, viewpoint at index 2 and parent yaw 0 start at -90 - 180
                // = -270, so the seats tween to -180, -90, 0 and 90 and the viewpoint lands at 0.
                // Subtracting the parent yaw keeps its world angle at 0 whatever the table's turn.
                currAngle += -playerStep * potentialPlayerPov - playersParent.transform.localEulerAngles.y;
            }
            else
            {
                //find next connected player to me
                List<PlayerGraphic> connectedPlayers = activePlayersQueue.ToList();
                // With the viewpoint gone, the reference becomes the player after it in
                // activePlayersQueue.
                int meIndex = connectedPlayers.FindIndex(p => p.id == playerPov.id);
                int nextPlayerIndex = (meIndex + 1) % connectedPlayers.Count;
                int idOfActivePlayerNextToMe = connectedPlayers[nextPlayerIndex].id;
                //find angle diff
                int playerGraphicIndex = activePlayers.FindIndex(p => p.id == idOfActivePlayerNextToMe);

                // Tracing the loop, that player lands at half a step in world yaw, so front falls
                // midway between it and the active seat before it.
                currAngle += -playerStep * playerGraphicIndex + (playerStep / 2) - playersParent.transform.localEulerAngles.y;
            }

            bool alreadyCalled = false;
            foreach (PlayerGraphic pg in activePlayers)
            {
                currAngle += playerStep;
                // The C# remainder keeps the sign, so angles stay between -360 and 360 rather than
                // 0 and 360.
                currAngle %= 360f;
                // Only the first tween carries the callback, and all tweens share one duration.
                // With no active players no tween starts and the callback never runs.
                if (!alreadyCalled)
                {
                    alreadyCalled = true;
                    pg.transform.DOLocalRotate(Vector3.up * currAngle, placePlayerAnimDuration).OnComplete(() => callback?.Invoke());
                }
                else
                {
                    pg.transform.DOLocalRotate(currAngle * Vector3.up, placePlayerAnimDuration);
                }
            }
        }

        private void RotateTableToPlayer(int playerId)
        {
            // Turns the parent by minus one step per index. Example: five players with the target
            // at index 2 give 72 × 2 = 144, so the table turns to -144 degrees.
            float currAngle = 360f / activePlayers.Count * activePlayers.FindIndex(pg => pg.id == playerId);
            playersParent.transform.localRotation = Quaternion.Euler(currAngle * Vector3.down);
        }

        private void AnimateRotateTableToPlayer(int playerId, Action callback)
        {
            float currAngle = 360f / activePlayers.Count * activePlayers.FindIndex(pg => pg.id == playerId);
            playersParent.transform.DOLocalRotate(currAngle * Vector3.down, placePlayerAnimDuration).OnComplete(() => callback?.Invoke());
        }

        public void RevealDices(int dieValue, bool pacosAreJokers, int playerActionId, Action onStartRevealDices, Action<int> onStartRevealPlayer, Action<int> onRevealPlayer, Action onEndRevealPlayer, Action callback)
        {
            // The reveal starts at the first active player, then at the viewpoint if it is still
            // active, and the acting player takes priority when found.
            int playerIndex = 0;
            if (playerPov != null && activePlayers.Contains(playerPov))
            {
                playerIndex = activePlayers.IndexOf(playerPov);
            }
            PlayerGraphic playerAction = activePlayers.Find(p => p.id == playerActionId);
            if (playerAction != null)
            {
                playerIndex = activePlayers.IndexOf(playerAction);
            }

            Queue<PlayerGraphic> revealQueue = new Queue<PlayerGraphic>();
            for (int i = playerIndex; i < playerIndex + activePlayers.Count; i++)
            {
                revealQueue.Enqueue(activePlayers[i % activePlayers.Count]);
            }

            // Copied before RevealCupsRoutine drains revealQueue, so the dice pass visits players
            // in the same order.
            Queue<PlayerGraphic> highlightQueue = new Queue<PlayerGraphic>(revealQueue);

            CloseAllCups();            

            // Sequence: camera to the top, wait revealDelay, open cups one at a time, wait
            // revealDelay, call onStartRevealDices, then visit each player's dice.
            CameraOnTop(() =>
            {
                this.DelayInvoke(() =>
                RevealCupsRoutine(dieValue, pacosAreJokers, revealQueue, () =>
                {
                    this.DelayInvoke(() =>
                    {
                        onStartRevealDices?.Invoke();
                        RevealDicesRoutine(dieValue, pacosAreJokers, highlightQueue, onStartRevealPlayer, onRevealPlayer, onEndRevealPlayer, callback);
                    }, revealDelay);
                }), revealDelay);
            });

        }

        private void RevealCupsRoutine(int dieValue, bool pacosAreJokers, Queue<PlayerGraphic> queue, Action callback)
        {
            // Recurses through DelayInvoke: each cup opens revealCupsDelay after the previous one,
            // and callback runs once the queue is empty.
            if (queue.Count == 0)
            {
                callback();
                return;
            }

            PlayerGraphic player = queue.Dequeue();
            this.DelayInvoke(() =>
            {
                player.ColorizeDices(dieValue, pacosAreJokers);
                player.RevealCup();
                RevealCupsRoutine(dieValue, pacosAreJokers, queue, callback);
            }
                , revealCupsDelay);
        }

        private void RevealDicesRoutine(int dieValue, bool pacosAreJokers, Queue<PlayerGraphic> queue, Action<int> onStartRevealPlayer, Action<int> onRevealPlayer, Action onEndRevealPlayer, Action callback)
        {


            if (queue.Count == 0)
            {
                // After the last player, the camera returns to the top view before callback runs.
                CameraOnTop(() => callback?.Invoke());
                return ;
            }
            PlayerGraphic player = queue.Dequeue();

            // Fires halfway through the camera move toward this player.
            this.DelayInvoke(() => onStartRevealPlayer?.Invoke(player.id), revealCamDuration / 2f);

            // Moves position only, keeping the rotation set by CameraOnTop. On arrival the dice
            // are highlighted; after revealDicesPause, onEndRevealPlayer runs and the next player
            // follows.
            gameCamera.transform.DOMove(player.RevealCamPos.position, revealCamDuration).SetEase(Ease.InOutQuart).OnComplete(() =>
            {
                onRevealPlayer?.Invoke(player.id);
                player.HighlightDices(dieValue, pacosAreJokers);
                this.DelayInvoke(() => { onEndRevealPlayer?.Invoke(); RevealDicesRoutine(dieValue, pacosAreJokers, queue, onStartRevealPlayer, onRevealPlayer, onEndRevealPlayer, callback); }, revealDicesPause);
            });

        }

        public void KillPlayer(int playerId)
        {
            KillPlayer(playerId, () => { });
        }

        public void KillPlayer(int playerId, Action callback)
        {
            soundManager.PlayLoseGame(0);
            soundManager.PlayLoseGameVoices(0);
            PlayerGraphic player = players.Find(p => p.id == playerId);
            // The player stays in players but is removed from the active seats and hidden, and the
            // remaining seats are re-spaced using the viewpoint rule of AnimatePlacePlayers.
            activePlayers.Remove(player);
            player.gameObject.SetActive(false);
            AnimatePlacePlayers(callback);
        }

        public bool IsCamClose { get { return camPos == CameraPos.Close; } }

        public void SetGameChatSpace(bool isChatShown)
        {
            camAnimator.SetBool(ANIM_CHAT_OPEN, isChatShown);
        }

        #endregion

        #region PRIVATE METHODS

        public void CameraFar(Action callback)
        {
            Kilogger.Debug("GAME GRAPHIC :: CAMERA FAR");

            // camPos is set before the tween, so a second request made during the move also
            // returns at once.
            if (camPos == CameraPos.Far)
            {
                callback?.Invoke();
                return;
            }
            camPos = CameraPos.Far;
            gameCamera.DOKill();
            gameCamera.transform.DOMove(farCamPos.position, camTweenDuration).SetEase(Ease.OutQuad);
            gameCamera.transform.DORotate(farCamPos.rotation.eulerAngles, camTweenDuration).SetEase(Ease.OutQuad).OnComplete(() => callback()); ;
        }

        private void CameraClose(Action callback)
        {
            Kilogger.Debug("GAME GRAPHIC :: CAMERA CLOSE");

            if (camPos == CameraPos.Close)
            {
                callback?.Invoke();
                return;
            }

            camPos = CameraPos.Close;
            gameCamera.DOKill();
            gameCamera.transform.DOMove(closeCamPos.position, camTweenDuration).SetEase(Ease.OutQuad);
            gameCamera.transform.DORotate(closeCamPos.rotation.eulerAngles, camTweenDuration).SetEase(Ease.OutQuad).OnComplete(() => callback());
        }

        private void CameraOnTop(Action callback)
        {
            // Top has no early return, so every call restarts the move even when the camera is
            // already on top.
            camPos = CameraPos.Top;
            gameCamera.DOKill();
            gameCamera.transform.DOMove(topCamPos.position, camTweenDuration).SetEase(Ease.OutQuad);
            gameCamera.transform.DORotate(topCamPos.rotation.eulerAngles, camTweenDuration).SetEase(Ease.OutQuad).OnComplete(() => callback());
        }

        public void LooseDie(int playerId)
        {
            LooseDie(playerId, () => { });
        }

        public void LooseDie(int playerId, Action callback)
        {
            PlayerGraphic player = players.Find(pl => pl.id == playerId);
            // PlayerGraphic.LooseDie picks the die; ChestGraphic.EatDice takes it together with
            // the callback.
            DieGraphic dieToLoose = player.LooseDie();
            chest.EatDice(dieToLoose, callback);
        }

        public void WinDie(int playerId)
        {
            WinDie(playerId, () => { });
        }

        public void WinDie(int playerId, Action callback)
        {
            PlayerGraphic player = players.Find(pl => pl.id == playerId);
            DieGraphic dieToWin = player.WinDie();
            // Mirrors LooseDie, except that the chest also gets the player who receives the die.
            chest.GiveDice(player, dieToWin, callback);
        }

        public void Roll(TableRoll tableRoll, int currentPlayerId, Action callback)
        {
            Kilogger.Debug("GAME GRAPHIC :: ROLLING DICES");
            // Dice roll only after the camera reaches the far position.
            CameraFar(() =>
            {
                foreach (HandRoll handRoll in tableRoll.handRolls)
                {
                    Kilogger.Debug("GAME GRAPHIC :: ROLLING DICES FOR " + handRoll.id);

                    PlayerGraphic player = activePlayers.Find(p => p.id == handRoll.id);

                    // Ids missing from the active list, such as eliminated players, are logged and
                    // skipped.
                    if (player == null)
                    {
                        Kilogger.Error("GAME GRAPHIC ::  CANNOT HANDLE ROLL OF " + handRoll.id);
                        continue;
                    }

                    // callback runs once, 0.1 seconds after the viewpoint player's roll ends, or
                    // after the last active player's roll when there is no active viewpoint.
                    if (playerPov == null || !activePlayers.Contains(playerPov))
                    {
                        if (player == activePlayers.Last())
                        {
                            player.Roll(handRoll.dices, () => this.DelayInvoke(callback, 0.1f));
                        }
                        else
                        {
                            player.Roll(handRoll.dices, () => { });
                        }
                    }
                    else if (player == playerPov)
                    {
                        playerPov.Roll(handRoll.dices, () => this.DelayInvoke(callback, 0.1f));
                    }
                    else
                    {
                        player.Roll(handRoll.dices, () => { });
                    }

                }
            });
        }

        public void SetDices(TableRoll tableRoll)
        {
            // Applies values to every created player, eliminated ones included, without the camera
            // move that Roll makes.
            foreach (PlayerGraphic player in players)
            {
                HandRoll handRoll = tableRoll.handRolls.Find(h => h.id == player.id);
                player.SetDiceValues(handRoll.dices);
            }
        }
        #endregion
    }
}

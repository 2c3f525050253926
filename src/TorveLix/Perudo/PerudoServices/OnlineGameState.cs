using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using UnityEngine;
using TorveLix.Perudo.Game;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// This class handles the state of an online game and makes sure that all client as the same state.
    /// </summary>
    [Serializable]
    public class OnlineGameState
    {
        /// <summary>
        /// Serialized with JsonUtility together with the events list, so only these two fields
        /// travel over the network; the private fields below are rebuilt on each client.
        /// </summary>
        [SerializeField] private BaseOnlineGameData baseData;            // base data of the online game room (from the server custom game properties)
        [SerializeField] private List<OnlineGameEvent> events = new List<OnlineGameEvent>();  // list of all game events that has happened in that game

        /// <summary>
        /// Not serialized and never assigned here, so OutcomeNotSeen stays null unless set
        /// elsewhere.
        /// </summary>
        private List<int> outcome_not_seen;
        private GameData gameData; // deduced game data that is stored (not sent through the network)
        private OnlineGameEvent eventInProcess;                              // online game event that has been started but not yet finished
        /// <summary>
        /// Holds every player id except the local one; filled by InitializeGameData.
        /// </summary>
        private List<int> playerIds;
        /// <summary>
        /// Events waiting to be replayed or shown. An event moves from here to eventInProcess and
        /// then to events, and is never in two of these places at once.
        /// </summary>
        private Queue<OnlineGameEvent> eventsQueue = new Queue<OnlineGameEvent>();  // queue of new events to process (that have not been seen yet)

        // variable is used to store the player id that is played in the previous move (if the previous move is a 'calza' - because the player keeps the turn)
        [NonSerialized] public int playForBot = -1;   

        public OnlineGameState()
        {
        }

        public OnlineGameState(BaseOnlineGameData baseData)
        {
            this.baseData = baseData;
        }

        // ================================================================================================================
        public List<int> OutcomeNotSeen { get { return outcome_not_seen; } }

        public GameData GameData {  get { return gameData;  } }

        public List<PerudoPlayerPregameData> PregameDatas { get { return baseData.pregameDatas; } }

        public List<int> PlayerIds { get { return playerIds; } }

        public bool IsActionRequired { get; set; }

        // ================================================================================================================

        /// <summary>
        /// This method initializes the game data of the current player
        /// </summary>
        public void InitializeGameData(int localPlayerId)
        {
            // Rebuilds gameData from baseData alone, so it must run before any event is replayed
            // through BackgroundProcessEvents.
            Kilogger.Info("ONLINE GAME STATE :: INITIALIZE GAME DATA");

            List<PlayerGameData> newPlayers = new List<PlayerGameData>();
            playerIds = new List<int>();
            foreach (var p in baseData.players)
            {
                PlayerGameData playerGameData = new PlayerGameData()
                {
                    id = p.id,
                    diceCount = p.diceCount,
                    dices = p.dices,
                    hasBeenPalafico = p.hasBeenPalafico,
                    isPalafico = p.isPalafico,
                    successfulCalzas = p.successfulCalzas,
                    successfulDudos = p.successfulDudos
                };

                newPlayers.Add(playerGameData);

                // The local player is left out of playerIds but is still added to
                // gameData.players.
                if (p.id != localPlayerId)
                {
                    playerIds.Add(p.id);
                }
            }

            // CurrentPlayer is null if firstPlayerId matches none of the players.
            gameData = new GameData
            {
                CurrentPlayer = newPlayers.Find(p => p.id == baseData.firstPlayerId), // which player has won the current round and who should start this round
                players = newPlayers,               // all the players
                currentState = GameState.RoundStart,    // current state is 'RoundStart' (automatically goes to 'PlayerActionNeeded')
                lastBid = null                    // in the beginning there is no bid
            };
        }

        /// <summary>
        /// converts current online game state into a string
        /// </summary>
        public byte[] ToBytes()
        {
            // JsonUtility writes only public and [SerializeField] fields, so gameData, the queue
            // and the event in process are not included.
            string str = JsonUtility.ToJson(this);
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// Creates a new online game state given a string
        /// </summary>
        public static OnlineGameState FromBytes(byte[] data)
        {
            string value = Encoding.UTF8.GetString(data);
            Kilogger.Debug("ONLINE GAME STATE :: DESERIALIZING : " + value);
            return JsonUtility.FromJson<OnlineGameState>(value);
        }

        /// <summary>
        /// Pushes all events that are not in the queue yet and clears the list.
        /// This method will be executed before torvelix host performs a 'PushOutcome' as that will erase all local events.
        /// The event list is necessary as it is serialized and sent through the network protocol.
        /// </summary>
        public void PushAllEventsToQueue()
        {
            // Queued after any events already in the queue, so those are still replayed first.
            foreach (var onlineGameEvent in events)
            {
                eventsQueue.Enqueue(onlineGameEvent);
            }

            // Cleared so that BackgroundProcessEvents can re-add each event once it has been
            // replayed, without duplicates.
            events.Clear();
        }

        /// <summary>
        /// Processes the events in the queue and computes the current game data.
        /// </summary>
        public bool BackgroundProcessEvents(RulesEngine rulesEngine)
        {
            Kilogger.Info("ONLINE GAME STATE :: PROCESS GAME EVENTS");

            // the backgroundprocessevents method processes all outcomes one by one. for *en event* in the queue list, process
            while (eventsQueue.Count > 0)
            {
                // Peek rather than Dequeue: if the rules engine rejects the event, it stays at the
                // head of the queue and the method returns false without moving it into events.
                OnlineGameEvent onlineGameEvent = eventsQueue.Peek();

                switch (onlineGameEvent.eventType)
                {
                    case GameEventType.Roll:
                        RollEvent rollEvent = onlineGameEvent.GetEventToProcess<RollEvent>();

                        if (rulesEngine.ProcessEvent(rollEvent, ref gameData))
                        {
                            Kilogger.Debug("ONLINE GAME DATA :: RETRACED ROLL EVENT");
                        }
                        else
                        {
                            Kilogger.Error("ONLINE GAME DATA :: FAILED TO RETRACE ROLL EVENT");
                            return false;
                        }
                        break;
                    case GameEventType.Bid:
                        BidEvent bidEvent = onlineGameEvent.GetEventToProcess<BidEvent>();

                        if (rulesEngine.ProcessEvent(bidEvent, ref gameData))
                        {
                            Kilogger.Debug("ONLINE GAME DATA :: RETRACED BID EVENT");
                        }
                        else
                        {
                            Kilogger.Error("ONLINE GAME DATA :: FAILED TO RETRACE BID EVENT");
                            return false;
                        }
                        break;
                    case GameEventType.Dudo:
                        DudoEvent dudoEvent = onlineGameEvent.GetEventToProcess<DudoEvent>();

                        if (rulesEngine.ProcessEvent(dudoEvent, ref gameData, out RulesEngine.DudoData _))
                        {
                            Kilogger.Debug("ONLINE GAME DATA :: RETRACED DUDO EVENT");
                        }
                        else
                        {
                            Kilogger.Error("ONLINE GAME DATA :: FAILED TO RETRACE DUDO EVENT");
                            return false;
                        }
                        break;

                    case GameEventType.Calza:
                        CalzaEvent calzaEvent = onlineGameEvent.GetEventToProcess<CalzaEvent>();
                        if(rulesEngine.ProcessEvent(calzaEvent, ref gameData, out RulesEngine.CalzaData _))
                        {
                            Kilogger.Debug("ONLINE GAME DATA :: RETRACED CALZA EVENT");
                        }
                        else
                        {
                            Kilogger.Error("ONLINE GAME DATA :: FAILED TO RETRACE CALZA EVENT");
                            return false;
                        }
                        break;
                }

                // Only an event that was replayed reaches this line. An event of an unlisted type
                // is moved without being replayed.
                events.Add(eventsQueue.Dequeue()); // I processed that event so it isn't an event to process it is a processed event.
            }

            return true;
        }

        /// <summary>
        /// This method updates the current online game state with the new one pushed by PushOutcome
        /// It means that the current game state will be replaced and new events will be enqueued
        /// </summary>
        public bool Update(List<int> nextPlayerIds, OnlineGameState newState, bool fastForwardNewEvents = false)
        {
            // during PushOutcome(): if the packets received adhere to the game's rules then the OnlineGameState is updated. 
            // the newState is the result of the update and the events pushed (before/after UpdateState) are on the eventsQueue, so they are correct for the UIs.

            Kilogger.Info("ONLINE GAME DATA :: UPDATING GAME STATE");

            // sanity check 0
            if (newState == null)
            {
                Kilogger.Info("ONLINE GAME DATA :: NOT UPDATING BECAUSE NEWSTATE IS EMPTY");
                return false;
            }

            // sanity check 1
            // go through all game events and game events from state update
            // if they are the same, we can skip to encapsulate new game events (keep track of where events start differing)
            int i = 0;
            // Events are identified only by their creation ticks. The local history must be an
            // exact prefix of the incoming one; a newState with fewer events than the local list
            // is rejected.
            for (; i < events.Count; i++)
            {
                if (i >= newState.events.Count || events[i].time != newState.events[i].time)
                {
                    Kilogger.Error("ONLINE GAME DATA :: EVENTS ARE DIFFERENTS LOCALLY FROM ONLINE");
                    return false;
                }
            }

            //sanity check 2
            // is there an event being processed at the moment? if so, dont enqueue these new events 
            // go through all new events and compare it with the one being processed
            if (eventInProcess != null)
            {
                Kilogger.Info("ONLINE GAME DATA :: THERE IS AN EVENT IN PROCESS");

                // if we have already updated the events before, we should find an identical event
                if (i >= newState.events.Count)
                {
                    Kilogger.Error("ONLINE GAME DATA :: THE EVENT IN PROCESS IS NOT IN THE STATE UPDATE");
                    return false;
                }

                // compare event in process with the identical event
                if (eventInProcess.time != newState.events[i].time)
                {
                    Kilogger.Error("ONLINE GAME DATA :: THE EVENT IN PROCESS IS NOT THE SAME AS THE NEXT EVENT IN UPDATE");
                    return false;
                }

                Kilogger.Info("ONLINE GAME DATA :: NOT ENQUEUING THIS EVENT AS IT IS IN PROCESS");

                // recalubrate
                i++;
            }
            
            // we clear the event queue because:
            // 1. if the card game is not updated, we  will finish processing the events we already have
            // 2. if the card game IS updated, we will add the new event
            eventsQueue.Clear();

            // add any untracked events to the event queue (the ones not seen)
            for (; i < newState.events.Count; i++)
            {
                Kilogger.Info("ONLINE GAME DATA :: PUSHING NEW EVENT FROM UPDATE" + newState.events[i].eventType);
                // Lets the consumer skip animating events that are caught up in bulk.
                newState.events[i].FastForwardEvent = fastForwardNewEvents;
                eventsQueue.Enqueue(newState.events[i]);
            }

            return true;
        }

        /// <summary>
        /// This method push a new event in the list of events
        /// If the event is already in the current state it is dropped
        /// If 'processed == false', it means that the event will be sent to UI next
        /// </summary>
        public void PushEvent(OnlineGameEvent onlineGameEvent, bool processed)
        {
            // Duplicates are detected by the time tick alone. Checking events, the queue and the
            // event in process together keeps an event from being counted twice when it arrives
            // both directly and through a state update.
            if (events.Any(e => e.time == onlineGameEvent.time))
            {
                Kilogger.Warn("ONLINE GAME DATA :: DROPPING NEW EVENT BECAUSE IT IS ALREADY IN EVENTS");
                return;
            }

            if (eventsQueue.Any(e => e.time == onlineGameEvent.time))
            {
                Kilogger.Warn("ONLINE GAME DATA :: DROPPING NEW EVENT BECAUSE IT IS ALREADY IN QUEUE");
                return;
            }

            if (eventInProcess != null && eventInProcess.time == onlineGameEvent.time)
            {
                Kilogger.Warn("ONLINE GAME DATA :: DROPPING NEW EVENT BECAUSE IT IS ALREADY IN PROCESS");
                return;
            }

            if (processed)
            {
                events.Add(onlineGameEvent);
            }
            else
            {
                eventsQueue.Enqueue(onlineGameEvent);
            }
        }
        
        /// <summary>
        /// This method must be called before trying to pop a new event
        /// The idea is that we check whether we have a new event of the type that we are looking for.
        /// </summary>
        public OnlineGameEvent GetLastUnprocessedEvent(GameEventType eventType)
        {
            // Only the head of the queue is ever handed out, so events are processed strictly in
            // order. A head of another type blocks everything behind it until it is requested.
            if (eventsQueue.Count == 0)
            {
                return null;
            }

            // Only one event can be in process at a time. SetEventProcessed must be called before
            // the next event can be fetched.
            if (eventInProcess != null)
            {
                Kilogger.Error("ONLINE GAME DATA :: CANNOT GET A NEW EVENT TO PROCESS AS THE CURRENT ONE IS STILL NOT PROCESSED");
                return null;
            }

            OnlineGameEvent lastEvent = eventsQueue.Peek();
            if (lastEvent.eventType == eventType)
            {
                eventInProcess = eventsQueue.Dequeue();
                return eventInProcess;
            }

            return null;
        }

        /// <summary>
        /// This method sets the event per the one started processing by GetLastUnprocessedEvent
        /// Because the eventInProcess is still null due to the 'GetLastUnprocessedEvent' as this method is called when the event is over
        /// </summary>
        public void SetEventProcessed()
        {
            if (eventInProcess == null)
            {
                Kilogger.Error("ONLINE GAME DATA :: NO EVENT TO SET PROCESSED");
                return;
            }

            // Finishing an event appends it to the history that is serialized and compared by time
            // in Update.
            events.Add(eventInProcess);
            eventInProcess = null;
        }

        // ================================================================================================================
    }

    [Serializable]
    public class OnlineGameEvent
    {
        public int playerId;
        public GameEventType eventType;           // roll, bid, dudo or calza
        public List<int> nextPlayerIds;        // ids of the players that will play next

        [SerializeField] private RollEvent rollEvent;
        [SerializeField] private BidEvent bidEvent;
        [SerializeField] private CalzaEvent calzaEvent;
        [SerializeField] private DudoEvent dudoEvent;

        /// <summary>
        /// Creation time in UTC ticks, used as the event's identity. Two events created in the same
        /// tick would be treated as duplicates. Deserializing overwrites this default with the
        /// sender's value.
        /// </summary>
        public long time = DateTime.UtcNow.Ticks;

        // ================================================================================================================

        public OnlineGameEvent()
        {
        }

        /// <summary>
        /// Only the payload field matching EventType is set. If the cast fails, that field stays
        /// null.
        /// </summary>
        public OnlineGameEvent(GameEvent gameEvent, List<int> nextPlayerIds)
        {
            playerId = gameEvent.playerId;
            this.nextPlayerIds = nextPlayerIds;
            eventType = gameEvent.EventType;

            switch (gameEvent.EventType)
            {
                case GameEventType.Bid:
                    bidEvent = gameEvent as BidEvent;
                    break;

                case GameEventType.Roll:
                    rollEvent = gameEvent as RollEvent;
                    break;

                case GameEventType.Dudo:
                    dudoEvent = gameEvent as DudoEvent;
                    break;

                case GameEventType.Calza:
                    calzaEvent = gameEvent as CalzaEvent;
                    break;
            }
        }

        // ================================================================================================================

        public DateTime Time { get { return new DateTime(time, DateTimeKind.Utc); } }

        public bool FastForwardEvent { get; set; }

        // ================================================================================================================

        /// <summary>
        /// Given an expected event type, this method returns the current event
        /// </summary>
        public E GetEventToProcess<E>() where E : GameEvent
        {
            // Both the requested type and the stored eventType must match; otherwise the method
            // returns null instead of a payload of another type.
            if (typeof(E) == typeof(RollEvent) && eventType == GameEventType.Roll)
            {
                return rollEvent as E;
            }

            if (typeof(E) == typeof(BidEvent) && eventType == GameEventType.Bid)
            {
                return bidEvent as E;
            }

            if (typeof(E) == typeof(CalzaEvent) && eventType == GameEventType.Calza)
            {
                return calzaEvent as E;
            }

            if (typeof(E) == typeof(DudoEvent) && eventType == GameEventType.Dudo)
            {
                return dudoEvent as E;
            }

            return null;
        }

        public GameEvent GetGameEvent()
        {
            switch (eventType)
            {
                case GameEventType.Bid:
                    return bidEvent;
                case GameEventType.Roll:
                    return rollEvent;
                case GameEventType.Dudo:
                    return dudoEvent;
                case GameEventType.Calza:
                    return calzaEvent;
            }
            return null;
        }

        public byte[] ToBytes()
        {
            string str = JsonUtility.ToJson(this);
            return Encoding.UTF8.GetBytes(str);
        }

        public static OnlineGameEvent FromBytes(byte[] data)
        {
            string value = Encoding.UTF8.GetString(data);
            Kilogger.Debug("ONLINE GAME EVENT :: DESERIALIZING " + value);
            return JsonUtility.FromJson<OnlineGameEvent>(value);
        }


        // ================================================================================================================
    }
}

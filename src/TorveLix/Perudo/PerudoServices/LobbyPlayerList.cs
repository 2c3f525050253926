/*
 * A list of lobby players where globalId is the identity, with every lookup a linear Find on that
 * id. Server lists are merged into it, and separate lists mark which entries are online, buddies
 * or ignored. Entries that are buddies or ignored are kept when they drop out of a merge with
 * removal, so contacts survive disconnection; clearing a flag on an offline entry removes the
 * entry instead.
 */
using System.Collections.Generic;
using quarefen.VSS;

namespace TorveLix.Perudo.PerudoServices
{
    public class LobbyPlayerList : ListModel<LobbyPlayer>
    {
        public LobbyPlayerList()
        {

        }

        public LobbyPlayerList(List<LobbyPlayer> list): base(list)
        {

        }
        /// <summary>
        /// Matches on globalId only, so a different object for the same player finds the stored
        /// one.
        /// </summary>
        public LobbyPlayer GetAlreadyPresentLobbyPlayer(LobbyPlayer reference)
        {
            return Find(lp => lp.globalId == reference.globalId);
        }

        /// <summary>
        /// Example with performRemove: this holds 1 (buddy), 2 and 3, newList holds 3 and 4; 1 is
        /// kept but marked disconnected, 2 is removed, 3 takes the new records and 4 is added.
        /// Without performRemove nothing is removed or marked disconnected.
        /// </summary>
        public void MergeLobbyPlayerList(LobbyPlayerList newList, bool performRemove = false)
        {
            if (performRemove)
            {
                // Removals are gathered first because removing inside the foreach over this list
                // would change the collection being enumerated.
                List<LobbyPlayer> objToRemove = new List<LobbyPlayer>();

                foreach(var lp in this)
                {
                    // we want to delete this lobby player from the contact list.
                    if(newList.Find(p=>p.globalId == lp.globalId) == null)
                    {
                        // this lobby player isn't a buddy, nor it is ignored, we also need to remove it from the list
                        if (!lp.IsBuddy && !lp.IsIgnored)
                        {
                            objToRemove.Add(lp);
                        }
                        else
                        {
                            lp.IsConnected = false;
                        }
                    }
                }
                foreach(var lpToRemove in objToRemove)
                {
                    Remove(lpToRemove);
                }
            }
            // Existing entries keep their object and flags and only take the new source records;
            // new ones are inserted as the very objects from newList.
            foreach (var lp in newList)
            {
                LobbyPlayer presentLP = Find(p => p.globalId == lp.globalId);
                if (presentLP == null)
                {
                    Add(lp);
                }

                else
                {
                    presentLP.UpdateDatas(lp);
                }
            }
        }

        /// <summary>
        /// Only sets IsConnected to true on entries already present; absent players are not added
        /// and no entry is set offline here.
        /// </summary>
        public void SetPlayersOnline(LobbyPlayerList onlinePlayers)
        {
            foreach (var lp in onlinePlayers)
            {
                LobbyPlayer presentLP = Find(p => p.globalId == lp.globalId);
                if (presentLP != null)
                {
                    presentLP.IsConnected = true;
                }
            }
        }

        /// <summary>
        /// Marks present entries as buddies without adding missing ones or clearing the flag on
        /// others.
        /// </summary>
        public void SetBuddies(LobbyPlayerList buddies)
        {
            foreach (var lp in buddies)
            {
                LobbyPlayer presentLP = Find(p => p.globalId == lp.globalId);
                if(presentLP != null)
                {
                    presentLP.IsBuddy = true;
                }
            }
        }

        public void SetIgnores(LobbyPlayerList ignores)
        {
			foreach (var lp in ignores)
            {
                LobbyPlayer presentLP = Find(p => p.globalId == lp.globalId);
                if (presentLP != null)
                {
                    presentLP.IsIgnored = true;
                }
            }
        }

        /// <summary>
        /// Returns the stored entry, which is the existing object rather than the argument when the
        /// id is already present, so callers should use the result.
        /// </summary>
        public LobbyPlayer AddIgnore(LobbyPlayer player)
        {
            LobbyPlayer presentPlayer = Find(p => p.globalId == player.globalId);
            if (presentPlayer != null)
            {
                // Player is already in the list
                presentPlayer.IsIgnored = true;
                return presentPlayer;
            }            
            
            // We need to add this player
            player.IsIgnored = true;
            Add(player);
            return player;
        }

        /// <summary>
        /// A connected entry only loses its flag; an offline one leaves the list outright, and an
        /// unknown id does nothing.
        /// </summary>
        public void RemoveIgnore(int playerId)
        {
            LobbyPlayer presentPlayer = Find(p => p.globalId == playerId);
            if (presentPlayer != null)
            {
                if(presentPlayer.IsConnected)
                {
                    presentPlayer.IsIgnored = false;
                }

                else
                {
                    // Player has been disconnected, there is no need to keep him in the list.
                    Remove(presentPlayer);
                }
            }
        }

        public LobbyPlayer AddBuddy(LobbyPlayer player)
        {
            LobbyPlayer presentPlayer = Find(p => p.globalId == player.globalId);
            if (presentPlayer != null)
            {
                // Player is already in the list
                presentPlayer.IsBuddy = true;
                return presentPlayer;
            }

            // We need to add this player
            player.IsBuddy = true;
            Add(player);
            return player;
        }

        /// <summary>
        /// Same rule as RemoveIgnore: connected entries lose the flag, offline ones are removed.
        /// </summary>
        public void RemoveBuddy(int playerId)
        {
            LobbyPlayer presentPlayer = Find(p => p.globalId == playerId);
            if (presentPlayer != null)
            {
                if (presentPlayer.IsConnected)
                {
                    presentPlayer.IsBuddy = false;
                }

                else
                {
                    // Player has been disconnected, there is no need to keep him in the list.
                    Remove(presentPlayer);
                }
            }
        }
    }
}

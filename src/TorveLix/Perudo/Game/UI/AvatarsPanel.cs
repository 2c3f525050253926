/*
 * Keeps one AvatarPanel per player, keyed by playerId, and lets the game move, show or hide,
 * destroy and highlight them by id. Init must run first, because it creates the dictionary and
 * instantiates a prepared panel from the template for each player. Lookups by an id that was never
 * added or was already killed throw a KeyNotFoundException, except in UpdateAvatarPositions, which
 * skips such ids.
 */
using System.Collections.Generic;
using quarefen.tools;
using UnityEngine;
using DG.Tweening;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;
using System;

namespace TorveLix.Perudo.Game.UI
{
    public class AvatarsPanel : MonoBehaviour
    {

        /// <summary> AvatarPanel accessor </summary>
        private Dictionary<int, AvatarPanel> avatars;

        [SerializeField]
        private AvatarPanel avatarTemplate;

        /// <summary> AvatarPanel accessor </summary>
        public AvatarPanel this[int id]
        {
            get
            {
                // Throws a KeyNotFoundException for an id that was never created or was removed by
                // KillPlayer.
                return avatars[id];
            }
        }

        public void UpdateAvatarPositions(Dictionary<int, PlayerScreenPosition> playerScreenPositions)
        {
            foreach (var avatar in playerScreenPositions)
            {
                // Positions for ids with no avatar, such as killed players, are ignored.
                if (avatars.ContainsKey(avatar.Key))
                {
                    avatars[avatar.Key].transform.position = avatar.Value.avatar;
                }
            }
        }

        public void MoveAvatarTo(int id, Vector3 position, Action callback=null)
        {
            // A 0.3-second DOTween move with an InOutBack ease; the optional callback runs only
            // when the move completes.
            avatars[id].transform.DOMove(position, 0.3f).SetEase(Ease.InOutBack).OnComplete(
                                                                                                                            ()=>
                                                                                                                            {
                                                                                                                                callback?.Invoke();
                                                                                                                            });
        }

        public void Init(GameUIData data)
        {
            avatars = new Dictionary<int, AvatarPanel>();
            foreach (var player in data.players)
            {
                CreateAvatar(player);
            }
        }
        private void CreateAvatar(PlayerGraphicData player)
        {

            // The clone is parented under this panel without keeping world position, so it takes
            // the template's local layout.
            AvatarPanel instance = Instantiate(avatarTemplate, transform, false);
            instance.Prepare(player);
            // Dictionary.Add throws on a duplicate playerId, so each player may appear only once
            // in the data.
            avatars.Add(player.playerId, instance);
        }


        /// <summary> Show all avatars, hide the one linked to the specified id </summary>
        public void ChangePlayer(int id)
        {
            foreach (KeyValuePair<int, AvatarPanel> entry in avatars)
            {
                if (entry.Key == id)
                {
                    entry.Value.gameObject.SetActive(false);
                }
                else
                {
                    entry.Value.gameObject.SetActive(true);
                }
            }
        }

        /// <summary> Destroy a player avatar </summary>
        internal void KillPlayer(int deadPlayerId)
        {
            // Unity destroys the GameObject at the end of the frame, but the key is removed at
            // once, so later lookups fail immediately.
            Destroy(avatars[deadPlayerId].gameObject);
            avatars.Remove(deadPlayerId);
        }

        /// <summary> Highlight palafico player avatar </summary>
        internal void SetPalafico(int palaficoPlayer)
        {
            avatars[palaficoPlayer].IsPalafico = true;
        }

        /// <summary> UnHighlight palafico player avatar </summary>
        internal void ResetPalafico()
        {
            foreach (KeyValuePair<int, AvatarPanel> entry in avatars)
            {
                // Resetting a panel that was palafico also reveals its "has been palafico" marker,
                // through the AvatarPanel setter.
                entry.Value.IsPalafico = false;
            }
        }


        public Transform GetAvatarTransform(int playerId)
        {
            return avatars[playerId].transform;
        }

    }
}

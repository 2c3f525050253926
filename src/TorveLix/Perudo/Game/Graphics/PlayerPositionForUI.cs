/*
 * Pair of transforms marking where the UI shows a player's dice and avatar.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace TorveLix.Perudo.Game.Graphics
{
    [System.Serializable]
    public class PlayerPositionForUI
    {
        public Transform dices;
        public Transform avatar;
    }
}

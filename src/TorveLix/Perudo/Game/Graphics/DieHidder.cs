/*
 * Marks which material slot DieGraphic replaces to hide a die.
 */
using UnityEngine;

namespace TorveLix.Perudo.Game.Graphics
{
    public class DieHidder : MonoBehaviour
    {
        public int MaterialIndexToHide;
    }
}

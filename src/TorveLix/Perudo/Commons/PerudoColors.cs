/*
 * Asset holding a list of colours, read by position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [CreateAssetMenu(menuName = "Perudo/colors")]
    public class PerudoColors : ScriptableObject
    {
        public List<PerudoColor> colors;

        public PerudoColor this[int index]
        {
            get { return colors[index]; }
        }
    }
}

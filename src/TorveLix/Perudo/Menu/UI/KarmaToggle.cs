/*
 * Shows a karma level as a row of indicator objects. SetSelectedLevel switches every indicator
 * off, then lights one more for each threshold the level meets, so the display depends only on the
 * latest call.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using quarefen.tools;
using quarefen.VSS;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI
{
    public class KarmaToggle : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> levelsIndicators;

        /// <summary>
        /// Lights indicators cumulatively: level Medium turns on indicators 0, 1 and 2. The list
        /// needs at least five entries.
        /// </summary>
        public void SetSelectedLevel(KarmaLevel level)
        {
            // Clearing every entry first means lowering the level leaves no stale lights, and any
            // indicators beyond the fifth stay off.
            foreach (GameObject item in levelsIndicators)
            {
               item.SetActive(false);
            }

            if (level >= KarmaLevel.VeryLow)
            {
                levelsIndicators[0].SetActive(true);
            }
            if (level >= KarmaLevel.Low)
            {
                levelsIndicators[1].SetActive(true);
            }
            if (level >= KarmaLevel.Medium)
            {
                levelsIndicators[2].SetActive(true);
            }
            if (level >= KarmaLevel.High)
            {
                levelsIndicators[3].SetActive(true);
            }
            if (level >= KarmaLevel.VeryHigh)
            {
                levelsIndicators[4].SetActive(true);
            }
        }
    }
}

using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI
{
    public class KarmaToggle : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> levelsIndicators;

        /// <summary>
        /// Lights indicators cumulatively: level TWO turns on indicators 0, 1 and 2. The list needs
        /// at least five entries.
        /// </summary>
        public void SetSelectedLevel(KarmaLevel level)
        {
            foreach (GameObject item in levelsIndicators)
            {
               item.SetActive(false);
            }

            if (level >= KarmaLevel.ZERO)
            {
                levelsIndicators[0].SetActive(true);
            }
            if (level >= KarmaLevel.ONE)
            {
                levelsIndicators[1].SetActive(true);
            }
            if (level >= KarmaLevel.TWO)
            {
                levelsIndicators[2].SetActive(true);
            }
            if (level >= KarmaLevel.THREE)
            {
                levelsIndicators[3].SetActive(true);
            }
            if (level >= KarmaLevel.FOUR)
            {
                levelsIndicators[4].SetActive(true);
            }
        }
    }
}

/*
 * Maps an ELO rating to a league.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TorveLix.Perudo
{
    [Serializable]
    public class PerudoLeague
    {
        public string name;
        public Sprite sprite;
        public int minELO;
    }

    [CreateAssetMenu(menuName = "Perudo leagues")]
    public class PerudoLeagues : ScriptableObject
    {
        public List<PerudoLeague> leagues;

        /// <summary>
        /// Sorts by minELO on every read, so list order does not matter. With minimums 0, 1000 and
        /// 1500, an ELO of 1200 gives the 1000 league. Values below every minimum give null.
        /// </summary>
        public PerudoLeague this[double elo]
        {
            get
            {
                foreach (PerudoLeague league in leagues.OrderByDescending(l=> l.minELO))
                {
                    if (elo >= league.minELO)
                    {
                        return league;
                    }
                }

                return null;
            }
        }
    }
}

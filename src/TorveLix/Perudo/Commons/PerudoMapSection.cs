/*
 * Describes a named stretch of the map in one environment, 1 to 15 units long.
 */
using System;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [Serializable]
    public class PerudoMapSection
    {
        public string name;
        public PerudoEnvironmentType environment;
        [Range(1, 15)] public int length = 1;
    }
}

/*
 * Serializable pair of a base colour and its light variant.
 */
using System;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [Serializable]
    public struct PerudoColor
    {
        public Color color;
        public Color lightColor;
    }
}

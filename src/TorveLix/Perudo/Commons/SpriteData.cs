/*
 * Pairs a sprite with its tint colour as one serializable list entry.
 */
using System;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    [Serializable]
    public class SpriteData
    {
        public Sprite sprite;

        public Color color;
    }
}

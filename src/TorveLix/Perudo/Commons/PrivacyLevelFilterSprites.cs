/*
 * Sprite and colour pairs for the privacy level filter, read by list position.
 */
using System.Collections.Generic;
using UnityEngine;
using SubjectNerd.Utilities;

namespace TorveLix.Perudo.Commons
{
    [CreateAssetMenu(menuName = "Perudo/Privacy Level Sprites")]
    public class PrivacyLevelFilterSprites : ScriptableObject
    {
        public List<SpriteData> sprites;

        public SpriteData this[int index]
        {
            get
            {
                // The index is a plain list position, so the list order must match the filter's
                // values.
                return sprites[index];
            }
        }
    }
}

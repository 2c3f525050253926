/*
 * Maps each difficulty to a sprite by the enum's integer value.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Game;
using UnityEngine;

namespace TorveLix.Perudo.Commons.Data
{
    [CreateAssetMenu(menuName = "Perudo/Difficulty Sprites")]
    public class DifficultySprites : ScriptableObject
    {
        public List<Sprite> sprites;

        public Sprite this[PerudoDifficulty difficulty]
        {
            // The list order must follow the PerudoDifficulty values; for example, the value 2
            // reads sprites[2].
            get { return sprites[(int) difficulty]; }
        }
    }
}

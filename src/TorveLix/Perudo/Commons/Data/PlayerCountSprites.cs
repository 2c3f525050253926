/*
 * A sprite asset chosen by player count, with a separate sprite for the no-player case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorveLix.Perudo.Commons.Data
{
    [CreateAssetMenu(menuName = "Perudo/Player Count Sprites")]
    public class PlayerCountSprites : ScriptableObject
    {
        public Sprite noPlayerSprite;

        public List<Sprite> sprites;

        public Sprite this[int count]
        {
            get
            {
                if (count == -1)
                {
                    return noPlayerSprite;
                }

                // The list starts at two players: a count of 4 returns sprites[2]. Only -1 gives
                // noPlayerSprite; 0 or 1 is out of range.
                return sprites[count - 2];
            }
        }
    }
}

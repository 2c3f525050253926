/*
 * Holds two Vector3 positions, dices and avatar, with no behaviour.
 */
using UnityEngine;

namespace TorveLix.Perudo
{
    namespace Game
    {
        namespace UI
        {
            public class PlayerScreenPosition
            {
                public Vector3 dices;
                public Vector3 avatar;
            } 
        }
    }
}

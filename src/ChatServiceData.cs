/*
 * An asset holding the emote list, where each entry pairs a case-insensitive pattern with a sprite
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using quarefen.VSS;
using System.Text.RegularExpressions;

[CreateAssetMenu(menuName = "Perudo/Services/Chat Data")]
public class ChatServiceData : ServiceData
{
    [Header("RegEx")]
    public List<Emote> emotes;

    [System.Serializable]
    public class Emote
    {
        [SerializeField]
        string pattern;
        public int idSprite;

        public Regex Regex
        {
            get
            {
                // A new Regex is built on every read of this property.
                return new Regex(pattern, RegexOptions.IgnoreCase);
            }
        }
    }
    
}

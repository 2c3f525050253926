/*
 * A plain data holder for a calza panel: the game mode, the calling player's graphic data and the
 * calza data.
 */
using TorveLix.Perudo.Commons;
using DG.Tweening;
using quarefen.services.analytics;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TorveLix.Perudo.Game.RulesEngine;

namespace TorveLix.Perudo.Game.UI
{
    public class GameCalzaPanelData
    {
        public GameMode gameMode;
        public PlayerGraphicData caller;

        public CalzaData calzaData;
    }
}

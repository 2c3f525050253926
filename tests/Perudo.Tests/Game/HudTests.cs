/*
 * Builds the game HUD's avatar and end-game panels from their scene parts, setting by field name
 * the assets and objects the scene would otherwise supply, and shows each one again for a second
 * game. The checks confirm that nothing from the previous game lingers: Prepare resets the
 * palafico panel, and the end-game list does not keep lines from the earlier show.
 */
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Game;
using TorveLix.Perudo.Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Game
{
    /// <summary>The game HUD's panels as their scenes hold them, shown from one game to the next.</summary>
    public class HudTests : World
    {
        /// <summary>An avatar panel with its palafico panel and data; this prefab has no "has been palafico" panel.</summary>
        private static AvatarPanel Avatar(AvatarPanel panel, GameObject palaficoPanel)
        {
            // Sets the palafico panel, the avatar sprites loaded from Resources, and an empty
            // league list into the panel's fields.
            SetField(panel, "palaficoPanel", palaficoPanel);
            SetField(panel, "avatarSprites", Resources.Load<PerudoAvatarsData>("Data/PerudoAvatars"));
            var leagues = ScriptableObject.CreateInstance<PerudoLeagues>();
            leagues.leagues = new List<PerudoLeague>();
            SetField(panel, "leagues", leagues);
            return panel;
        }

        [Fact]
        public void APalaficoPanelFollowsEachGameAfterItIsPreparedAgain()
        {
            var palaficoPanel = new GameObject("Palafico");
            AvatarPanel panel = Avatar((AvatarPanel)Part(typeof(AvatarPanel), "Avatar", null), palaficoPanel);
            var player = new PlayerGraphicData { name = "bob" };

            // Turning palafico off hides the panel; it is then left on, as at the end of a game.
            panel.Prepare(player);
            panel.IsPalafico = true;
            panel.IsPalafico = false;
            Assert.False(palaficoPanel.activeSelf);
            panel.IsPalafico = true;   // still palafico when the game ends

            panel.Prepare(player);     // the next game
            // Preparing again hides the panel that was left shown, and setting palafico afterwards
            // still shows it.
            Assert.False(palaficoPanel.activeSelf);
            panel.IsPalafico = true;
            Assert.True(palaficoPanel.activeSelf);
        }

        [Fact]
        public void TheEndGamePanelShownAgainListsEachPlayerOnce()
        {
            var end = (EndGamePanel)Part(typeof(EndGamePanel), "EndGame", null);
            Avatar(Field<AvatarPanel>(end, "winnerAvatar"), new GameObject("Palafico"));
            var template = Field<EndGameResultLine>(end, "statsLineTemplate");
            SetField(template, "avatarSprites", Resources.Load<PerudoAvatarsData>("Data/PerudoAvatars"));
            // Gives the template five Image objects as its dice.
            SetField(template, "dices", Enumerable.Range(0, 5).Select(_ => new GameObject("Die").AddComponent<Image>()).ToArray());
            // Init runs once, before either show.
            end.Init();

            for (int game = 0; game < 2; game++)
            {
                end.Show(new List<PlayerGameOverData>
                {
                    new PlayerGameOverData { id = 1, rank = 1, score = 20, playerSettings = new PlayerGraphicData { name = "bob" } },
                    new PlayerGameOverData { id = 0, rank = 2, score = 5, playerSettings = new PlayerGraphicData { name = "alice" } }
                }, null, null);
                // Lets the panel finish each show before the next one or the check below.
                Host.Run(1);
            }

            // Every line under statsContent is read, so a line left from the first show would add
            // a third rank.
            IEnumerable<string> ranks = Field<RectTransform>(end, "statsContent").Cast<Transform>()
                .Select(line => Field<TMPro.TextMeshProUGUI>(line.GetComponent<EndGameResultLine>(), "positionText").text);
            Assert.Equal(new[] { "#1", "#2" }, ranks);
        }
    }
}

/*
 * Checks the language service against a freshly loaded profile. It covers key lookup, where
 * rich-text markers come back as tags, and placeholders filled by index. It checks the set answers
 * for unknown, null and empty keys, and that every translation has text in every language. A
 * language switch is followed through the settings save, a relaunch and reload, and the settings
 * panel's button. The last test checks that views destroyed before a switch keep their titles.
 */
using System.Linq;
using TMPro;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Menus
{
    public class LanguageTests : World
    {
        public LanguageTests()
        {
            // Each test starts with a loaded profile, so the service has the stored settings
            // applied before anything is asserted.
            LoadProfile();
        }

        /// <summary>
        /// Calls Service on every use instead of caching, so after Relaunch it reaches whatever
        /// instance the host gives then.
        /// </summary>
        private static LanguageService Lang => Service<LanguageService>();

        [Fact]
        public void AKeyGivesItsTextWithRichTextTagsDecoded()
        {
            // No language has been chosen yet, so the lookup gives the English text.
            Assert.Equal("Do you really want to quit the game?", Lang.GetString("quit_validation"));

            // Add puts a translation in at run time; GetString turns its markers into the tags
            // asserted below.
            Lang.Add(new Translation { Key = "rich", English = "²b°Dudo!²/b°" });
            Assert.Equal("<b>Dudo!</b>", Lang.GetString("rich"));
        }

        [Fact]
        public void PlaceholdersFillByIndex()
        {
            // Arguments fill placeholders by index, not by position in the sentence: the first
            // argument, the game name, lands at the end.
            Assert.Equal("Bob invites you to the game Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga", "Bob"));
            // With one argument too few, the unfilled placeholder becomes the error text and
            // nothing throws.
            Assert.Equal("REPLACEMENT ERROR invites you to the game Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga"));
        }

        [Fact]
        public void AMissingKeySaysSo()
        {
            // An unknown key is echoed after the prefix, so the gap shows on screen instead of
            // raising.
            Assert.Equal("MISSING KEY no_such_key", Lang.GetString("no_such_key"));
            // The scripted tutorial players skip a dialog whose key is null on this answer.
            Assert.Equal("KEY IS NULL", Lang.GetString(null));
            // Empty and null keys get distinct answers, so callers can tell them apart.
            Assert.Equal("NO KEY GIVEN", Lang.GetString(""));
        }

        [Fact]
        public void EveryKeyHasItsTextInEveryLanguage()
        {
            Lang.CurrentLanguage = LanguageService.Language.French;
            // The same lookup now gives the French sentence, still filled by index.
            Assert.Equal("Bob vous invite à la partie Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga", "Bob"));

            // Pairs every stored translation with every enum value, so a new key or language
            // without text fails here, naming both in the message.
            foreach (Translation translation in Lang.languageSettings.translations)
                foreach (LanguageService.Language language in System.Enum.GetValues<LanguageService.Language>())
                    Assert.False(string.IsNullOrEmpty(translation.GetValue(language)), translation.Key + " has no " + language + " text");
        }

        [Fact]
        public void SwitchingTheLanguageStoresItInTheSettingsAndTellsListeners()
        {
            int changes = 0;
            // One switch must raise OnLanguageChanged exactly once.
            Lang.OnLanguageChanged += () => changes++;

            // As the settings panel does: the language, then the settings saved.
            Lang.CurrentLanguage = LanguageService.Language.French;
            bool? saved = null;
            // SaveSettings answers through a callback, so frames run until it reports either way.
            Service<ProfileService>().SaveSettings(ok => saved = ok);
            RunUntil(() => saved.HasValue);

            Assert.Equal(LanguageService.Language.French, Lang.CurrentLanguage);
            Assert.Equal(LanguageService.Language.French, Profile.perudoSettings.language);
            Assert.Equal(1, changes);

            Relaunch();
            // After a relaunch and a fresh load the stored French comes back, so the save really
            // persisted it.
            LoadProfile();
            Assert.Equal(LanguageService.Language.French, Lang.CurrentLanguage);
        }

        [Fact]
        public void TheSettingsLanguageButtonShowsTheLanguageItSwitchesTo()
        {
            var settings = (SettingsPanelView)Part(typeof(SettingsPanelView), "Settings", null);
            // A click on the panel's language button moves from the starting language to French.
            Field<Button>(settings, "languageButton").OnPointerClick(null);

            Assert.Equal(LanguageService.Language.French, Lang.CurrentLanguage);
            // After the switch the button's label names the language now current.
            Assert.Equal("French", Field<TextMeshProUGUI>(settings, "languageText").text);
        }

        [Fact]
        public void AViewDestroyedBeforeALanguageSwitchIsLeftAlone()
        {
            var profile = (ProfilePanelView)Part(typeof(ProfilePanelView), "Profile", null);
            profile.Prepare(Profile);
            var achievement = (AchievementView)Part(typeof(AchievementView), "Achievement", null);
            achievement.Prepare(Service<AchievementsService>().Achievements.achievements[0]);
            var tile = (UnlockableView)Part(typeof(UnlockableView), "Tile", null);
            tile.Prepare(Resources.Load<ProfileServiceData>("Services/ProfileServiceData").cups.cups[0]);
            var views = new Component[] { profile, achievement, tile };
            // Keeps the title components and their texts from before the views are destroyed.
            var titles = views.Select(view => Field<TextMeshProUGUI>(view, "title")).ToList();
            var before = titles.Select(title => title.text).ToList();

            foreach (Component view in views) Object.Destroy(view.gameObject);
            // Object.Destroy takes effect at the end of the frame, so one frame runs before the
            // switch.
            Host.Run(1);
            Lang.CurrentLanguage = LanguageService.Language.French;

            // The destroyed views' titles must still read as before the switch.
            Assert.Equal(before, titles.Select(title => title.text));
        }
    }
}

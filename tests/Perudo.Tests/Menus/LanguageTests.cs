using TorveLix.Perudo.PerudoServices;
using Xunit;

namespace Perudo.Tests.Menus
{
    public class LanguageTests : World
    {
        public LanguageTests()
        {
            LoadProfile();
        }

        private static LanguageService Lang => Service<LanguageService>();

        [Fact]
        public void AKeyGivesItsTextWithRichTextTagsDecoded()
        {
            Assert.Equal("Do you really want to quit the game?", Lang.GetString("quit_validation"));

            Lang.Add(new Translation { Key = "rich", English = "²b°Dudo!²/b°" });
            Assert.Equal("<b>Dudo!</b>", Lang.GetString("rich"));
        }

        [Fact]
        public void PlaceholdersFillByIndex()
        {
            Assert.Equal("Bob invites you to the game Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga", "Bob"));
            Assert.Equal("REPLACEMENT ERROR invites you to the game Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga"));
        }

        [Fact]
        public void AMissingKeySaysSo()
        {
            Assert.Equal("MISSING KEY no_such_key", Lang.GetString("no_such_key"));
            // The scripted tutorial players skip a dialog whose key is null on this answer.
            Assert.Equal("KEY IS NULL", Lang.GetString(null));
            Assert.Equal("NO KEY GIVEN", Lang.GetString(""));
        }

        [Fact]
        public void EveryKeyHasItsTextInEveryLanguage()
        {
            Lang.CurrentLanguage = LanguageService.Language.French;
            Assert.Equal("Bob vous invite à la partie Tortuga.", Lang.GetString("invitational_received_invite", "Tortuga", "Bob"));

            foreach (Translation translation in Lang.languageSettings.translations)
                foreach (LanguageService.Language language in System.Enum.GetValues<LanguageService.Language>())
                    Assert.False(string.IsNullOrEmpty(translation.GetValue(language)), translation.Key + " has no " + language + " text");
        }

        [Fact]
        public void SwitchingTheLanguageStoresItInTheSettingsAndTellsListeners()
        {
            int changes = 0;
            Lang.OnLanguageChanged += () => changes++;

            // As the settings panel does: the language, then the settings saved.
            Lang.CurrentLanguage = LanguageService.Language.French;
            bool? saved = null;
            Service<ProfileService>().SaveSettings(ok => saved = ok);
            RunUntil(() => saved.HasValue);

            Assert.Equal(LanguageService.Language.French, Lang.CurrentLanguage);
            Assert.Equal(LanguageService.Language.French, Profile.perudoSettings.language);
            Assert.Equal(1, changes);

            Relaunch();
            LoadProfile();
            Assert.Equal(LanguageService.Language.French, Lang.CurrentLanguage);
        }
    }
}

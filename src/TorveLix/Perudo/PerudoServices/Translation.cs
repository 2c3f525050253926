/*
 * One row of the translation table: the key is an XML attribute, each language is a child element,
 * and GetValue returns the field that matches a Language value.
 */
using System.Xml.Serialization;

namespace TorveLix.Perudo.PerudoServices
{
    public class Translation
    {

        [XmlAttribute("Key")]
        public string Key;

        [XmlElement("English")]
        public string English;

        [XmlElement("Spanish")]
        public string Spanish;

        [XmlElement("French")]
        public string French;

        [XmlElement("Italian")]
        public string Italian;

        [XmlElement("German")]
        public string German;

        public Translation()
        {
            // Every new row gets the same placeholder key, so LanguageService.Add skips a second
            // new row as a duplicate until the first one's key is changed.
            Key = "New Key";
            // Empty strings mean a new row returns empty text rather than null for every language.
            English = string.Empty;
            Spanish = string.Empty;
            French = string.Empty;
            Italian = string.Empty;
            German = string.Empty;
        }

        public string GetValue(LanguageService.Language language)
        {
            switch (language)
            {
                case LanguageService.Language.English:
                    return English;
                case LanguageService.Language.Spanish:
                    return Spanish;
                case LanguageService.Language.French:
                    return French;
                case LanguageService.Language.Italian:
                    return Italian;
                case LanguageService.Language.German:
                    return German;
                default:
                    // Any value outside the five listed languages gives empty text.
                    return string.Empty;
            }
        }
    }
}

/*
 * Contracts for gettext catalogs and plural rules: a loader fills a Catalog, a generator builds a
 * rule for a culture, a text parser also takes rule text, and a rule maps a number to an int.
 */
using System.Globalization;

namespace NGettext.Loaders
{
    public interface ILoader
    {
        void Load(Catalog catalog);
    }
}

namespace NGettext.Plural
{
    public interface IPluralRule
    {
        int NumPlurals { get; }

        int Evaluate(long number);
    }

    public interface IPluralRuleGenerator
    {
        IPluralRule CreateRule(CultureInfo cultureInfo);
    }

    public interface IPluralRuleTextParser : IPluralRuleGenerator
    {
        void SetPluralRuleText(string pluralRuleText);
    }

    public delegate int PluralRuleEvaluatorDelegate(long number);
}

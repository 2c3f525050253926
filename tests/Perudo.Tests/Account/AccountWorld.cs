/*
 * Adds two helpers for the account tests. Events returns the value maps of the
 * Amplitude.Instance.Events entries whose key matches. SaveProfile starts
 * ProfileService.SaveProfile, runs until its callback answers, and returns that answer.
 */
using System.Collections.Generic;
using System.Linq;
using TorveLix.Perudo.PerudoServices;

namespace Perudo.Tests.Account
{
    /// <summary>A clean world with the account checks the tests share.</summary>
    public abstract class AccountWorld : World
    {
        protected static List<IDictionary<string, object>> Events(string key) =>
            Amplitude.Instance.Events.Where(e => e.Key == key).Select(e => e.Value).ToList();

        protected static bool SaveProfile()
        {
            // The value stays null until the callback runs, so the wait ends on success and on
            // failure alike.
            bool? saved = null;
            Service<ProfileService>().SaveProfile(ok => saved = ok);
            RunUntil(() => saved.HasValue);
            return saved.Value;
        }
    }
}

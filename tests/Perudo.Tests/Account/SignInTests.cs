/*
 * Drives sign-up, sign-in, cancellation, existence checks and password recovery through
 * SingleSignOnService against AccountServer, either by calling the service as the sign-in view
 * would or by clicking the view's own buttons. Tests that open sign-in pass OpenSignIn a callback
 * that stores the outcome in a nullable bool, where null means not finished, and RunUntil waits
 * for these results. The checks then read the profile, the server's accounts and resets, and the
 * analytics events that share a sign-in session id.
 */
using System.Linq;
using TMPro;
using TorsaNix.OAuth2;
using TorsaNix.Server;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Account
{
    public class SignInTests : AccountWorld
    {
        [Fact]
        public void ANewAccountSignsInThroughTheSSOHandler()
        {
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);
            var sso = Service<SingleSignOnService>();

            bool? subscribed = null;
            // The second argument is the newsletter choice, read back below as account.Newsletter.
            sso.SubscribeUser("ann@example.com", true, "ann", "secret1", (ok, error) => subscribed = ok);
            RunUntil(() => subscribed.HasValue);
            Assert.True(subscribed.Value);

            // As the view does after sign-up: sign in with the email and the new password.
            bool? authenticated = null;
            sso.Authenticate("ann@example.com", "secret1", (ok, error) => authenticated = ok);
            // Waits for the sign-in to end as a whole; the Authenticate callback must have run by
            // then, since authenticated is asserted true.
            RunUntil(() => loggedIn.HasValue);

            Assert.True(authenticated);
            Assert.True(loggedIn.Value);
            TorsaNix.Server.Account account = AccountServer.Instance.FindAccount("ann");
            Assert.True(account.Newsletter);
            Assert.True(Profile.IsAuthenticatedToRest);
            Assert.Equal(account.UserId, Profile.UserId);
            Assert.Equal("ann", Profile.UserName);
            // One session id ties together the start, account creation and stop events of this
            // sign-in, each logged exactly once.
            string session = (string)Events("CONNECT_TORSANIX_START").Single()["signin_session_id"];
            Assert.Equal(session, Events("CREATE_NORDADEX_ACCOUNT").Single()["signin_session_id"]);
            var stop = Events("CONNECT_TORSANIX_STOP").Single();
            Assert.Equal(session, stop["signin_session_id"]);
            Assert.Equal(true, stop["is_signin_complete"]);
        }

        [Fact]
        public void TheViewSignsANewAccountInOnceItsVerifyMailAlertIsConfirmed()
        {
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);

            // Answering no on the first popup leads to the new-account email form that the next
            // lines fill in.
            Click("popupView", "noButton");
            InView<TMP_InputField>("emailForNewAccount", "mailInput").text = "ann@example.com";
            Click("emailForNewAccount", "okButton");
            // InView returns null once the email form is hidden, so this waits for the view to
            // move on to the login and password form.
            RunUntil(() => InView<Button>("emailForNewAccount", "okButton") == null);
            InView<TMP_InputField>("loginAndPasswordForNewAccount", "login").text = "ann";
            InView<TMP_InputField>("loginAndPasswordForNewAccount", "password").text = "secret1";
            Click("loginAndPasswordForNewAccount", "okButton");
            RunUntil(() => AccountServer.Instance.FindAccount("ann") != null);
            // Runs on after the account exists to show the sign-in stays pending until the
            // verify-mail alert is confirmed.
            UnityEngine.Host.Run(5);

            Assert.Null(loggedIn);
            // The null-conditional keeps a missing popup from throwing, so the assert fails on a
            // null message instead.
            Assert.Equal(Service<LanguageService>().GetString("verify_mail"), InView<TextMeshProUGUI>("popupView", "message")?.text);
            Click("popupView", "yesButton");
            RunUntil(() => loggedIn.HasValue);
            Assert.True(loggedIn.Value);
            Assert.Equal("ann", Profile.UserName);
        }

        /// <summary>The open sign-in view's part of this name under the part named parent, or null while hidden.</summary>
        private static T InView<T>(string parent, string name) where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name && c.transform.parent.name == parent);

        /// <summary>
        /// InView returns null for a hidden part, so clicking one throws NullReferenceException.
        /// </summary>
        private static void Click(string parent, string name) => InView<Button>(parent, name).onClick.Invoke();

        [Fact]
        public void AWrongPasswordIsRefusedAndTheRightOneThenSignsIn()
        {
            AccountServer.Instance.CreateAccount("bob", "bob@example.com", "secret2");
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);
            var sso = Service<SingleSignOnService>();

            bool? authenticated = null;
            OAuthError refusal = null;
            // A refused password reports false with an OAuthError carrying HTTP status 401.
            sso.Authenticate("bob", "wrong!", (ok, error) => { authenticated = ok; refusal = error; });
            RunUntil(() => authenticated.HasValue);
            UnityEngine.Host.Run(5);

            Assert.False(authenticated.Value);
            Assert.Equal(401, refusal.status);
            Assert.Null(loggedIn);
            // The refusal neither ends the sign-in nor logs a stop event, so the same open sign-in
            // can be retried.
            Assert.Empty(Events("CONNECT_TORSANIX_STOP"));

            // A null callback is accepted here; the outcome is read from loggedIn instead.
            sso.Authenticate("bob", "secret2", null);
            RunUntil(() => loggedIn.HasValue);
            Assert.True(loggedIn.Value);
            Assert.Equal("bob", Profile.UserName);
        }

        [Fact]
        public void CancellingTheSignInLeavesTheDeviceProfile()
        {
            bool? loggedIn = null;
            OpenSignIn(ok => loggedIn = ok);

            // Abort ends the open sign-in with false, leaves the default device profile, and the
            // stop event marks it incomplete.
            Service<SingleSignOnService>().Abort();
            RunUntil(() => loggedIn.HasValue);

            Assert.False(loggedIn.Value);
            Assert.False(Profile.IsAuthenticatedToRest);
            Assert.True(Profile.IsDefaultProfile);
            Assert.Equal(false, Events("CONNECT_TORSANIX_STOP").Single()["is_signin_complete"]);
        }

        [Fact]
        public void SignUpRefusalsComeBackAsTheirApiCodes()
        {
            AccountServer.Instance.CreateAccount("bob", "bob@example.com", "secret2");
            var sso = Service<SingleSignOnService>();
            string takenEmail = null, weakPassword = null;

            // The email differs from bob's only in case and still counts as taken (API011), and a
            // three-digit password is refused as API006; both requests run at once, and neither
            // creates an account or a creation event.
            sso.SubscribeUser("BOB@example.com", false, "bobby", "secret3", (ok, error) => takenEmail = error);
            sso.SubscribeUser("new@example.com", false, "newbie", "123", (ok, error) => weakPassword = error);
            RunUntil(() => takenEmail != null && weakPassword != null);

            Assert.Equal("API011", takenEmail);
            Assert.Equal("API006", weakPassword);
            Assert.Null(AccountServer.Instance.FindAccount("bobby"));
            Assert.Empty(Events("CREATE_NORDADEX_ACCOUNT"));
        }

        [Fact]
        public void EmailAndLoginExistenceIsAskedOfTheServer()
        {
            AccountServer.Instance.CreateAccount("carl", "carl@example.com", "secret3");
            var sso = Service<SingleSignOnService>();
            bool? email = null, login = null, otherEmail = null, otherLogin = null;

            // As the sign-in view does: IsEmail decides which check a typed identifier gets.
            Assert.True(sso.IsEmail("Carl@Example.com"));
            Assert.False(sso.IsEmail("carl"));
            // Each existence check finds the stored account, the email one ignoring case, and
            // finds nothing for the near-miss identifiers.
            sso.DoesEmailExists("Carl@Example.com", found => email = found);
            sso.DoesLoginExists("carl", found => login = found);
            sso.DoesEmailExists("carla@example.com", found => otherEmail = found);
            sso.DoesLoginExists("carla", found => otherLogin = found);
            RunUntil(() => email.HasValue && login.HasValue && otherEmail.HasValue && otherLogin.HasValue);

            Assert.True(email.Value);
            Assert.True(login.Value);
            Assert.False(otherEmail.Value);
            Assert.False(otherLogin.Value);
        }

        [Fact]
        public void PasswordRecoveryResetsTheOneMatchingAccount()
        {
            int dan = AccountServer.Instance.CreateAccount("dan", "dan@example.com", "secret4");
            int eve = AccountServer.Instance.CreateAccount("eve", "eve@example.com", "secret5");
            var sso = Service<SingleSignOnService>();
            bool? byLogin = null, byEmail = null, unknown = null;

            // The flag says whether the identifier is an email; the unknown email reports false
            // and resets nothing, so only dan and eve appear.
            sso.RecoverPassword("dan", false, ok => byLogin = ok);
            sso.RecoverPassword("eve@example.com", true, ok => byEmail = ok);
            sso.RecoverPassword("nobody@example.com", true, ok => unknown = ok);
            RunUntil(() => byLogin.HasValue && byEmail.HasValue && unknown.HasValue);

            Assert.True(byLogin.Value);
            Assert.True(byEmail.Value);
            Assert.False(unknown.Value);
            // Sorted because the two recoveries may complete in either order.
            Assert.Equal(new[] { dan, eve }, AccountServer.Instance.PasswordResets.OrderBy(id => id));
            Assert.All(Events("CONNECT_TORSANIX_STOP"), stop => Assert.Equal(true, stop["reset_password"]));
        }
    }
}

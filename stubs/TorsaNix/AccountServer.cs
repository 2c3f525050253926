// Stand-in for the account server behind the TorsaNix SDK, written from the callers in src/, not the
// vendor's code: accounts, tokens, game data, awards and scores kept in memory, in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using TorsaNix.Foundation;
using TorsaNix.RestApi;
using TorsaNix.Web;

namespace TorsaNix.Server
{
    public class Account
    {
        public int UserId;
        public string Login;
        public string Email;
        public string Password;
        public bool Newsletter;
    }

    public sealed class AccountServer
    {
        public static readonly AccountServer Instance = new AccountServer();

        private const int MinPasswordLength = 6;

        private readonly List<Account> accounts = new List<Account>();
        private readonly HashSet<string> publicTokens = new HashSet<string>();
        private readonly Dictionary<string, int> privateTokens = new Dictionary<string, int>();
        private readonly Dictionary<(int, string), Dictionary<string, string>> gameData = new Dictionary<(int, string), Dictionary<string, string>>();
        private readonly Dictionary<int, List<Award>> awards = new Dictionary<int, List<Award>>();
        private readonly Dictionary<string, Dictionary<int, int>> scores = new Dictionary<string, Dictionary<int, int>>();
        private readonly List<int> passwordResets = new List<int>();
        private int nextUserId = 1;

        /// <summary>For tests: the next game data read fails as a server error would (503).</summary>
        public bool FailNextGameDataRead;

        private AccountServer() { }

        /// <summary>For tests: empties the server and drops the SDK's application object (gate, tokens, SSO handler).</summary>
        public static void Reset()
        {
            AccountServer s = Instance;
            s.accounts.Clear();
            s.publicTokens.Clear();
            s.privateTokens.Clear();
            s.gameData.Clear();
            s.awards.Clear();
            s.scores.Clear();
            s.passwordResets.Clear();
            s.nextUserId = 1;
            s.FailNextGameDataRead = false;
            CoreApplication.ResetInstance();
        }

        #region Test helpers

        /// <summary>For tests: creates an account as sign-up would; throws with the API code when refused.</summary>
        public int CreateAccount(string login, string email, string password, bool newsletter = false)
        {
            User user = SignUp(login, password, email, newsletter, out WebError error);
            if (error != null)
                throw new InvalidOperationException("Sign-up refused: " + error.ToChildError<ApiResponseError>().error_code);
            return user.UserId;
        }

        /// <summary>The account whose login or email this is, or null.</summary>
        public Account FindAccount(string loginOrEmail)
        {
            return accounts.FirstOrDefault(a => Same(a.Login, loginOrEmail) || Same(a.Email, loginOrEmail));
        }

        /// <summary>The user ids for which a password reset was issued, in order.</summary>
        public IReadOnlyList<int> PasswordResets
        {
            get { return passwordResets; }
        }

        public IReadOnlyList<Award> GetAwards(int userId)
        {
            return awards.TryGetValue(userId, out List<Award> list) ? list : new List<Award>();
        }

        public Dictionary<string, string> GetGameData(int userId, string game)
        {
            return gameData.TryGetValue((userId, game), out Dictionary<string, string> data)
                ? new Dictionary<string, string>(data)
                : new Dictionary<string, string>();
        }

        #endregion

        #region Requests (called by the SDK)

        internal string IssuePublicToken()
        {
            string token = Guid.NewGuid().ToString("N");
            publicTokens.Add(token);
            return token;
        }

        /// <summary>Checks login-or-email and password; gives a private token and the user, or null.</summary>
        internal string SignIn(string loginOrEmail, string password, out User user)
        {
            user = null;
            Account account = FindAccount(loginOrEmail);
            if (account == null || account.Password != password)
                return null;
            string token = Guid.NewGuid().ToString("N");
            privateTokens[token] = account.UserId;
            user = ToUser(account);
            return token;
        }

        internal void RevokeToken(string token)
        {
            privateTokens.Remove(token);
        }

        internal User SignUp(string login, string password, string email, bool newsletter, out WebError error)
        {
            if (string.IsNullOrWhiteSpace(login) || string.IsNullOrEmpty(password) || string.IsNullOrWhiteSpace(email))
                error = ApiError(400, "API003", "login, password and email are required");
            else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || login.Contains("@") || login.Any(char.IsWhiteSpace))
                error = ApiError(400, "API001", "bad email or login format");
            else if (password.Length < MinPasswordLength)
                error = ApiError(400, "API006", "password too weak");
            else if (accounts.Any(a => Same(a.Email, email)))
                error = ApiError(409, "API011", "email already used");
            else if (accounts.Any(a => Same(a.Login, login)))
                error = ApiError(409, "API013", "login already used");
            else
                error = null;
            if (error != null)
                return null;

            var account = new Account { UserId = nextUserId++, Login = login, Email = email, Password = password, Newsletter = newsletter };
            accounts.Add(account);
            return ToUser(account);
        }

        internal List<UserSearchResult> SearchByEmail(string email)
        {
            return accounts.Where(a => Same(a.Email, email)).Select(ToSearchResult).ToList();
        }

        internal List<UserSearchResult> SearchByLogins(string[] logins)
        {
            return accounts.Where(a => logins != null && logins.Any(l => Same(a.Login, l))).Select(ToSearchResult).ToList();
        }

        /// <summary>Issues a password reset for the user (the mail itself is not sent here).</summary>
        internal WebError ResetPassword(int userId)
        {
            if (accounts.All(a => a.UserId != userId))
                return ApiError(404, "API004", "unknown user");
            passwordResets.Add(userId);
            return null;
        }

        internal Dictionary<string, string> GetGameData(string token, string game, out WebError error)
        {
            int userId = SignedInUser(token, out error);
            if (error == null && FailNextGameDataRead)
            {
                FailNextGameDataRead = false;
                error = ApiError(503, "API500", "server unavailable");
            }
            return error != null ? null : GetGameData(userId, game);
        }

        internal Dictionary<string, string> SetGameData(string token, string game, Dictionary<string, string> pairs, out WebError error)
        {
            int userId = SignedInUser(token, out error);
            if (error != null)
                return null;
            if (!gameData.TryGetValue((userId, game), out Dictionary<string, string> data))
                gameData[(userId, game)] = data = new Dictionary<string, string>();
            if (pairs != null)
                foreach (KeyValuePair<string, string> pair in pairs)
                    data[pair.Key] = pair.Value;
            return new Dictionary<string, string>(data);
        }

        /// <summary>Adds the awards to the signed-in user; one already held is accepted and kept once.</summary>
        internal WebError AddAwards(string token, Award[] toAdd)
        {
            int userId = SignedInUser(token, out WebError error);
            if (error != null)
                return error;
            if (!awards.TryGetValue(userId, out List<Award> list))
                awards[userId] = list = new List<Award>();
            foreach (Award award in toAdd ?? new Award[0])
                if (list.All(a => a.AchievementId != award.AchievementId))
                    list.Add(award);
            return null;
        }

        /// <summary>Records a player's score in a game; ranks and boards are built from these (the game server sends a rated outcome's).</summary>
        internal void RecordScore(int userId, string game, int score)
        {
            if (!scores.TryGetValue(game, out Dictionary<int, int> gameScores))
                scores[game] = gameScores = new Dictionary<int, int>();
            gameScores[userId] = score;
        }

        /// <summary>The game's players by score, best first; equal scores share a rank.</summary>
        internal List<FetchGameRank> Ranking(string game)
        {
            if (!scores.TryGetValue(game, out Dictionary<int, int> gameScores))
                return new List<FetchGameRank>();
            var rows = gameScores
                .Select(s => new { Account = accounts.FirstOrDefault(a => a.UserId == s.Key), Score = s.Value })
                .Where(s => s.Account != null)
                .OrderByDescending(s => s.Score).ThenBy(s => s.Account.UserId)
                .ToList();
            return rows.Select(r => new FetchGameRank
            {
                Id = r.Account.UserId,
                Name = r.Account.Login,
                Rank = 1 + rows.Count(o => o.Score > r.Score),
                Score = r.Score
            }).ToList();
        }

        #endregion

        private int SignedInUser(string token, out WebError error)
        {
            if (token != null && privateTokens.TryGetValue(token, out int userId))
            {
                error = null;
                return userId;
            }
            error = ApiError(401, "API027", "a signed-in user is required");
            return -1;
        }

        private static WebError ApiError(int status, string code, string message)
        {
            return new WebError(status, JsonSerializer.Serialize(new { error_code = code, error_message = message }));
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static User ToUser(Account account)
        {
            return new User { UserId = account.UserId, LoginName = account.Login };
        }

        private static UserSearchResult ToSearchResult(Account account)
        {
            return new UserSearchResult { UserId = account.UserId, LoginName = account.Login };
        }
    }
}

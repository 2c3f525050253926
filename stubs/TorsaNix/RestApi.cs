// Stand-in for the account server's SDK (TorsaNix), written from the callers in src/, not the vendor's code.
// REST endpoints: each is built with the gate and the network setting, and Execute answers on the next
// frame with what the in-process account server holds.
using System;
using System.Collections.Generic;
using TorsaNix.Foundation;
using TorsaNix.OAuth2;
using TorsaNix.Web;
using UnityEngine;

namespace TorsaNix.RestApi
{
    public class User
    {
        public int UserId { get; set; }
        public string LoginName { get; set; }
    }

    public class UserSearchResult
    {
        public int UserId { get; set; }
        public string LoginName { get; set; }
    }

    /// <summary>One row of a game's ranking.</summary>
    public class FetchGameRank
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public int Score { get; set; }
    }

    /// <summary>An achievement granted to the signed-in user.</summary>
    public class Award
    {
        public int AchievementId { get; private set; }
        public int Level { get; private set; }
        public int Points { get; private set; }
        public DateTime Date { get; private set; }

        public Award(int achievementId, int level, int points, DateTime date)
        {
            AchievementId = achievementId;
            Level = level;
            Points = points;
            Date = date;
        }
    }

    /// <summary>
    /// One page of a list. Next fetches the following page; it is null on the last page.
    /// </summary>
    public class PaginatedResult<T>
    {
        public T[] Elements { get; set; }
        public int TotalElement { get; set; }
        public Action<Action<PaginatedResult<T>, WebError>> Next { get; set; }
    }

    public abstract class Endpoint
    {
        protected readonly OAuthGate gate;
        protected readonly NetworkParameters parameters;

        protected Endpoint(OAuthGate gate, NetworkParameters parameters)
        {
            this.gate = gate;
            this.parameters = parameters;
        }

        protected global::TorsaNix.Server.AccountServer Server
        {
            get { return parameters.AccountServer; }
        }

        /// <summary>The signed-in user's token, or null when the gate holds none.</summary>
        protected string PrivateToken
        {
            get { return gate.PrivateToken; }
        }
    }

    /// <summary>
    /// A request whose answer is a list, given a page at a time (offset, limit).
    /// </summary>
    public abstract class EndpointWithPaginatedResponse<T> : Endpoint
    {
        private const int DefaultLimit = 20;
        private int offset;
        private readonly int limit;

        protected EndpointWithPaginatedResponse(OAuthGate gate, NetworkParameters parameters, int offset, int limit)
            : base(gate, parameters)
        {
            this.offset = Math.Max(0, offset);
            this.limit = limit > 0 ? limit : DefaultLimit;
        }

        /// <summary>The whole list, in order, as the server holds it now.</summary>
        protected abstract List<T> Query(out WebError error);

        public void Execute(Action<PaginatedResult<T>, WebError> callback)
        {
            Host.NextFrame(() =>
            {
                List<T> all = Query(out WebError error);
                if (error != null)
                {
                    callback?.Invoke(null, error);
                    return;
                }

                int start = Math.Min(offset, all.Count);
                T[] page = all.GetRange(start, Math.Min(limit, all.Count - start)).ToArray();
                var result = new PaginatedResult<T> { Elements = page, TotalElement = all.Count };
                if (page.Length > 0 && start + page.Length < all.Count)
                {
                    var next = (EndpointWithPaginatedResponse<T>)MemberwiseClone();
                    next.offset = start + page.Length;
                    result.Next = next.Execute;
                }
                callback?.Invoke(result, null);
            });
        }
    }

    public class UserSignUpEndpoint : Endpoint
    {
        private readonly string login, password, email;
        private readonly bool newsletter;

        public UserSignUpEndpoint(OAuthGate gate, NetworkParameters parameters, string login, string password, string email, bool newsletter)
            : base(gate, parameters)
        {
            this.login = login;
            this.password = password;
            this.email = email;
            this.newsletter = newsletter;
        }

        public void Execute(Action<User, WebError> callback)
        {
            Host.NextFrame(() =>
            {
                User user = Server.SignUp(login, password, email, newsletter, out WebError error);
                callback?.Invoke(user, error);
            });
        }
    }

    public class SearchByEmailEndpoint : EndpointWithPaginatedResponse<UserSearchResult>
    {
        private readonly string email;

        public SearchByEmailEndpoint(OAuthGate gate, NetworkParameters parameters, string email)
            : base(gate, parameters, 0, 0)
        {
            this.email = email;
        }

        protected override List<UserSearchResult> Query(out WebError error)
        {
            error = null;
            return Server.SearchByEmail(email);
        }
    }

    public class SearchByLoginEndpoint : EndpointWithPaginatedResponse<UserSearchResult>
    {
        private readonly string[] logins;

        public SearchByLoginEndpoint(OAuthGate gate, NetworkParameters parameters, string[] logins)
            : this(gate, parameters, logins, Extras.None, 0, 0)
        {
        }

        /// <summary>A negative offset or a limit of 0 or less takes the default (first page, 20).</summary>
        public SearchByLoginEndpoint(OAuthGate gate, NetworkParameters parameters, string[] logins, Extras extras, int offset, int limit)
            : base(gate, parameters, offset, limit)
        {
            this.logins = logins;
        }

        protected override List<UserSearchResult> Query(out WebError error)
        {
            error = null;
            return Server.SearchByLogins(logins);
        }
    }

    public class ResetPasswordEndpoint : Endpoint
    {
        private readonly int userId;

        public ResetPasswordEndpoint(OAuthGate gate, NetworkParameters parameters, int userId)
            : base(gate, parameters)
        {
            this.userId = userId;
        }

        public void Execute(Action<WebError> callback)
        {
            Host.NextFrame(() => callback?.Invoke(Server.ResetPassword(userId)));
        }
    }

    /// <summary>The signed-in user's key/value pairs for one game.</summary>
    public class GetGameDataEndpoint : Endpoint
    {
        private readonly string game;

        public GetGameDataEndpoint(OAuthGate gate, NetworkParameters parameters, string game)
            : base(gate, parameters)
        {
            this.game = game;
        }

        public void Execute(Action<Dictionary<string, string>, WebError> callback)
        {
            Host.NextFrame(() =>
            {
                Dictionary<string, string> data = Server.GetGameData(PrivateToken, game, out WebError error);
                callback?.Invoke(data, error);
            });
        }
    }

    /// <summary>Sets the given pairs (others are kept) and answers with all the pairs now held.</summary>
    public class SetGameDataEndpoint : Endpoint
    {
        private readonly string game;
        private readonly Dictionary<string, string> pairs;

        public SetGameDataEndpoint(OAuthGate gate, NetworkParameters parameters, string game, Dictionary<string, string> pairs)
            : base(gate, parameters)
        {
            this.game = game;
            this.pairs = pairs;
        }

        public void Execute(Action<Dictionary<string, string>, WebError> callback)
        {
            Host.NextFrame(() =>
            {
                Dictionary<string, string> data = Server.SetGameData(PrivateToken, game, pairs, out WebError error);
                callback?.Invoke(data, error);
            });
        }
    }

    public class AddAwardsEndpoint : Endpoint
    {
        private readonly Award[] awards;

        public AddAwardsEndpoint(OAuthGate gate, NetworkParameters parameters, Award[] awards)
            : base(gate, parameters)
        {
            this.awards = awards;
        }

        public void Execute(Action<WebError> callback)
        {
            Host.NextFrame(() => callback?.Invoke(Server.AddAwards(PrivateToken, awards)));
        }
    }

    /// <summary>
    /// A game's board. The stand-in keeps one ranking per game (from the scores the server holds), so the
    /// board name and the period do not narrow it.
    /// </summary>
    public class LeaderboardRequestGivenGameEndpoint : EndpointWithPaginatedResponse<GameLeaderboard.Player>
    {
        private readonly string game;

        public LeaderboardRequestGivenGameEndpoint(OAuthGate gate, NetworkParameters parameters, string game, string board, Period period, int offset, int limit)
            : base(gate, parameters, offset, limit)
        {
            this.game = game;
        }

        protected override List<GameLeaderboard.Player> Query(out WebError error)
        {
            error = null;
            return Server.Ranking(game).ConvertAll(r => new GameLeaderboard.Player { Id = r.Id, Name = r.Name, Rank = r.Rank, Score = r.Score });
        }
    }

    /// <summary>A game's ranking (the stand-in keeps one per game, whatever the ranking type).</summary>
    public class FetchGameRankEndpoint : EndpointWithPaginatedResponse<FetchGameRank>
    {
        private readonly string game;

        public FetchGameRankEndpoint(OAuthGate gate, NetworkParameters parameters, string game, RankingType type, int offset, int limit)
            : base(gate, parameters, offset, limit)
        {
            this.game = game;
        }

        protected override List<FetchGameRank> Query(out WebError error)
        {
            error = null;
            return Server.Ranking(game);
        }
    }
}

namespace TorsaNix.RestApi.GameLeaderboard
{
    /// <summary>One row of a game's board.</summary>
    public class Player
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public int Score { get; set; }
    }
}

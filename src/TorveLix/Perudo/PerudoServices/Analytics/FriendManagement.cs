/*
 * Logs a friend-list action. Values builds a new dictionary with the action as its BuddyAction
 * name, and the friend's user id and friend count as boxed ints.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    using System.Collections.Generic;
    using quarefen.services.analytics;

    public class FriendManagement : AnalyticsEvent
    {
        public override string EventKey
        {
            get { return "FRIEND_MANAGEMENT"; }
        }

        public override Dictionary<string, object> Values
        {
            get
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add(ACTION, action.ToString());
                data.Add(FRIEND_USER_ID, friendUserId);
                data.Add(FRIEND_COUNT, friendCount);

                return data;
            }
        }

        private const string ACTION = "action";
        public BuddyAction action;

        private const string FRIEND_USER_ID = "friend_user_id";
        public int friendUserId;

        private const string FRIEND_COUNT = "friend_count";
        /// <summary>
        /// Sent as given. Nothing here links it to the action, so the caller decides whether it is
        /// the count before or after the change.
        /// </summary>
        public int friendCount;
    }
}

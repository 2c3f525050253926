/*
 * Keeps achievement progress in the player profile and reports completed achievements to a remote
 * awards endpoint. Game events call the Increment methods, and each one bumps a fixed set of ids.
 * The profile is given each objective count and says when an increment completes it; a completion
 * triggers a grant request. On init, every id the profile returns from GetAchievementsToReport is
 * granted. A grant is sent only when reporting is enabled and the profile's reported flag is
 * unset, and the flag is set only after the request succeeds.
 */
using quarefen.VSS;
using System.Collections.Generic;
using UnityEngine;
using TorsaNix.Foundation;
using TorsaNix.Web;
using TorsaNix.RestApi;

namespace TorveLix.Perudo.PerudoServices
{
    /// <summary>
    /// Counts achievement progress in the profile and reports finished achievements to the
    /// Nordadex.net service, once each.
    /// </summary>
    public class AchievementsService : Service<AchievementsServiceData>
    {
        /// <summary>
        /// Holds the copy that data.Achievements instantiates, so mockup entries added at init do
        /// not change the shared asset.
        /// </summary>
        private Achievements achievements;
        public Achievements Achievements => achievements;

        override protected void DoInit()
        {
            //Reference to achievement data
            achievements = data.Achievements;

            //Create custom mockup achievements (for testing purposes only)
            if (data.IsMocked) { AddMockupData(); }

            //Update all achievements in Nordadex System
            UpdateAllNordadexAchievements();
        }

        #region Public API

        public void IncrementGamesCompletedAchievements()
        {
            // Each id in a group is counted separately against its own objective, so one event can
            // complete several achievements at different counts.
            IncrementCompletionCount(799);
            IncrementCompletionCount(800);
            IncrementCompletionCount(801);
            IncrementCompletionCount(802);
        }

        public void IncrementWonGamesAchievements()
        {
            IncrementCompletionCount(803);
            IncrementCompletionCount(804);
            IncrementCompletionCount(828);
            IncrementCompletionCount(805);
            IncrementCompletionCount(806);
            IncrementCompletionCount(807);
        }

        public void IncrementDudoSuccessesAchievements()
        {
            IncrementCompletionCount(808);
            IncrementCompletionCount(809);
            IncrementCompletionCount(810);
            IncrementCompletionCount(811);
            IncrementCompletionCount(812);
        }

        public void IncrementCalzaSuccessesAchievements()
        {
            IncrementCompletionCount(813);
            IncrementCompletionCount(814);
            IncrementCompletionCount(815);
            IncrementCompletionCount(816);
            IncrementCompletionCount(817);
        }

        public void IncrementEliminatePlayersAchievements()
        {
            IncrementCompletionCount(818);
            IncrementCompletionCount(819);
            IncrementCompletionCount(821);
            IncrementCompletionCount(822);
            IncrementCompletionCount(823);
        }

        public void IncrementWonWithFiveDices()
        {
            IncrementCompletionCount(824);
            IncrementCompletionCount(825);
            IncrementCompletionCount(826);
            IncrementCompletionCount(827);
        }

        /// <summary>
        /// Example: comp 3 with objectiveCount 10 gives 0.3. The result is not clamped, so progress
        /// past the objective exceeds 1. It is 0 when the service, record or definition is missing.
        /// </summary>
        public float GetAchievementProgression(int achievementId)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null)
            {
                AchievementCompletionData data = ps.Profile.GetAchievementsCompletionData(achievementId);
                Achievement a = achievements[achievementId];
                if (data != null && a != null)
                {
                    return (float)data.comp / (float)a.objectiveCount;
                }
            }
            return 0f;
        }

        public int GetCompletionCount(int achievementId)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null)
            {
                AchievementCompletionData data = ps.Profile.GetAchievementsCompletionData(achievementId);
                if (data != null)
                {
                    return data.comp;
                }
            }
            return 0;
        }

        private void IncrementCompletionCount(int achievementId)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            // The profile gets the definition's objective count and returns whether this increment
            // completed it. Without a profile service nothing is counted.
            bool completed = ps != null && ps.Profile.IncrementAchievementCompletionData(achievementId, achievements[achievementId].objectiveCount);

            if (completed)
            {
                GrantNordadexAchievement(achievementId);
            }
        }

        public int GetLastSeenCompletion(int achievementId)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null)
            {
                AchievementCompletionData data = ps.Profile.GetAchievementsCompletionData(achievementId);
                if (data != null)
                {
                    return data.last;
                }
            }
            return 0;
        }

        public void UpdateLastCompletion(int achievementId)
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null)
            {
                ps.Profile.UpdateLastSeendCompletion(achievementId);
            }
        }

        #endregion

        #region Private

        //Update all achievements 
        private void UpdateAllNordadexAchievements()
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            if (ps != null)
            {
                // Each returned id goes through the same reported check as a fresh completion
                // before anything is sent.
                List<int> awardsToReport = ps.Profile.GetAchievementsToReport(achievements);
                foreach (int awardId in awardsToReport)
                {
                    GrantNordadexAchievement(awardId);
                }
            }
        }

        //Unlock achievement
        private void GrantNordadexAchievement(int achievementId)
        {
            // With reporting disabled nothing is sent, and the reported flag stays unset.
            if (data.UpdateNordadexAchievements)
            {
                //Check if the achievement was granted from server in earlier session
                ProfileService ps = Services.Instance.GetService<ProfileService>();
                bool reported = false;
                if (ps != null && ps.Profile.GetAchievementsCompletionData(achievementId) != null)
                {
                    reported = ps.Profile.GetAchievementsCompletionData(achievementId).reported;
                }

                //if not reported, execute request
                if (!reported)
                {
                    // Each request carries a single award stamped with the current UTC time, with
                    // -1 for the two other award values.
                    Award[] awards = new Award[1] { new Award(achievementId, -1, -1, System.DateTime.UtcNow) };
                    AddAwardsEndpoint endpoint = new AddAwardsEndpoint(CoreApplication.Instance.OAuthGate, CoreApplication.Instance.NetworkParameters, awards);

                    // Create the Request. The syntax is a simple action taking in parameter an error, null if everything is OK
                    endpoint.Execute((WebError error) =>
                    {
                        // On success the flag is set so later checks skip this id; on failure only
                        // a log line is written and the flag stays unset.
                        if (error == null)
                        {
                            Kilogger.Info("ACHIEMENT SERVICE :: ACHIEVEMENT " + achievementId + " GRANTED");
                            ps.Profile.SetAchievementReported(achievementId);
                        }
                        else
                        {
                            Kilogger.Info("ACHIEMENT SERVICE :: FAILURE WHEN UNLOCKING ACHIEVEMENT " + achievementId);
                        }
                    });
                }


            }
        }
        #endregion Private

        private void AddMockupData()
        {
            ProfileService ps = Services.Instance.GetService<ProfileService>();
            // Adds AchievementsToAdd generated entries to the copied list; the profile service
            // fetched here is not used.
            for (int i = 0; i < data.AchievementsToAdd; i++)
            {
                Achievement achievement = LipsumAchievement(i);
                achievements.achievements.Add(achievement);
            }
        }

        //Create a random achievement, for testing purposes
        protected Achievement LipsumAchievement(int id)
        {
            // Integer Random.Range excludes its upper bound, so id and objective fall in 1 to 999.
            // Ids are not checked against existing ones, and the indexer returns the first match.
            int objective = UnityEngine.Random.Range(1, 1000);
            var achievement = new Achievement
            {
                id = UnityEngine.Random.Range(1, 1000),
                objectiveCount = objective,
                title = $"Random achievement #{id}",
                description = $"Lorem ipsum {objective} dolor sit amet, consectetur adipiscing elit.",
            };
            return achievement;
        }
    }
}

/*
 * Builds a panel with one AchievementView per achievement from the service, each cloned from an
 * inactive template into a container, and reorders them every time the panel is shown. The order
 * is kept both in the list and in the container's sibling order. UpdateAchievementsLastSeen
 * refreshes the progress of every row through the row's own UpdateCompletion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using quarefen;

namespace TorveLix.Perudo.Menu.UI
{
    public class AchievementsPanelView : View
    {
        [SerializeField] private RectTransform achievementsContainer;
        [SerializeField] private AchievementView achievementTemplate;
        private AchievementsService achievementsService;
        private List<AchievementView> achievements = new List<AchievementView>();

        public override void Prepare()
        {
            achievementsService = Services.Instance.GetService<AchievementsService>();
            achievementTemplate.gameObject.SetActive(false);
            foreach (Achievement a in achievementsService.Achievements.achievements)
            {
                CreateAchievement(a);
            }

        }

        private void CreateAchievement(Achievement data)
        {
            // Passing worldPositionStays as false keeps the template's local layout under the
            // container.
            AchievementView view = Instantiate(achievementTemplate, achievementsContainer, false);
            view.Prepare(data);
            view.Show();
            achievements.Add(view);
        }

        internal void UpdateAchievementsLastSeen()
        {
            achievements.ForEach(achievement => achievement.UpdateCompletion());
        }

        internal void SortAchievements()
        {
            AchievementsService achService = Services.Instance.GetService<AchievementsService>();
            achievements.Sort(delegate (AchievementView a, AchievementView b)
            {
                Achievement achA = achievementsService.Achievements[a.Id];
                Achievement achB = achievementsService.Achievements[b.Id];
                
                int aLastSeenCompletion = achService.GetLastSeenCompletion(achA.id);
                int bLastSeenCompletion = achService.GetLastSeenCompletion(achB.id);
                // The first key sorts ascending on last seen minus current count. Last seen 2 with
                // 5 done gives -3 and sorts before last seen 5 with 5 done, which gives 0.
                int aTillCompletion = aLastSeenCompletion - a.CompletedCount;
                int bTillCompletion = bLastSeenCompletion - b.CompletedCount;
                if (aTillCompletion != bTillCompletion)
                    return aTillCompletion.CompareTo(bTillCompletion);

                // The second key maps a last-seen value of 0 or 1 to 1 and larger values below
                // that, so 3 gives -2; ascending order therefore puts higher last-seen values
                // first.
                int aIsCompletedRoutine = 1 - aLastSeenCompletion;
                int bIsCompletedRoutine = 1 - bLastSeenCompletion;
                if (aIsCompletedRoutine == 0) aIsCompletedRoutine = 1;
                if (bIsCompletedRoutine == 0) bIsCompletedRoutine = 1;

                if (aIsCompletedRoutine != bIsCompletedRoutine)
                    return aIsCompletedRoutine.CompareTo(bIsCompletedRoutine);

                // InternalOrder settles any remaining ties, which matters because List.Sort is not
                // stable.
                return a.InternalOrder.CompareTo(b.InternalOrder);
            });
            
            // Sort in hierarchy
            int i = 0;
            achievements.ForEach(achievement =>
            {
                // Each row's sibling index is set to its list position, so the order on screen
                // matches the sorted list.
                achievement.transform.SetSiblingIndex(i++);
            });
        }

        public override void Show()
        {
            SortAchievements();
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

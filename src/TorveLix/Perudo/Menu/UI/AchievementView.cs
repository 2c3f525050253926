/*
 * Shows one achievement as a row with a localized title and description, a progress count, a
 * loading bar and a completed look. Progress is read from the achievements service on every query
 * rather than stored. The texts follow language changes through an event subscription kept for the
 * life of the object. Prepare leaves the row inactive until Show fills in the texts and activates
 * it. UpdateCompletion refreshes the progress and records the last completion with the service.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using quarefen.VSS;
using TorveLix.Perudo.PerudoServices;

namespace TorveLix.Perudo.Menu.UI
{
    public class AchievementView : View<Achievement>
    {
        [SerializeField] private TextMeshProUGUI title = null;
        [SerializeField] private TextMeshProUGUI description = null;
        [SerializeField] private TextMeshProUGUI count = null;
        [SerializeField] private LoadingBar loadingBar = null;
        [SerializeField] private RectTransform sucess = null;
        [SerializeField] private Image background = null;
        [SerializeField] private Color completedColor;

        public bool IsCompleted
        {
            get
            {
                int total = achServ.GetCompletionCount(Id);
                // This is an exact match: with an objective of 10, a count of 10 reads as
                // completed and any other count does not.
                return total == viewData.objectiveCount;
            }
        }
        public int Id { get { return viewData.id;} }
        public int CompletedCount { get { return achServ.GetCompletionCount(Id);} }
        public int InternalOrder { get { return viewData.internalOrder; } }

        private AchievementsService achServ;
        private LanguageService langServ;

        public override void Prepare(Achievement data)
        {
            achServ = Services.Instance.GetService<AchievementsService>();
            langServ = Services.Instance.GetService<LanguageService>();

            // Removed before adding so repeated Prepare calls keep a single subscription; removed
            // for good in OnDestroy. The handler reads viewData when it fires, not when it is
            // subscribed.
            langServ.OnLanguageChanged -= UpdateTexts;
            langServ.OnLanguageChanged += UpdateTexts;
            
            viewData = data;
            sucess.gameObject.SetActive(false);
            count.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }

        public override void Show()
        {
            title.text = langServ.GetString(viewData.title);
            description.text = langServ.GetString(viewData.description);
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        private void UpdateTexts()
        {
            title.text = langServ.GetString(viewData.title);
            description.text = langServ.GetString(viewData.description);
        }

        private void OnDestroy()
        {
            if (langServ != null)
                langServ.OnLanguageChanged -= UpdateTexts;
        }

        public void UpdateCompletion()
        {
            UpdateCompletion(CompletedCount);
        }

        private void UpdateCompletion(int completed)
        {
            // The label shows progress over objective, for example "3 / 10".
            count.text = achServ.GetCompletionCount(Id) + " / " + viewData.objectiveCount;

            // This runs on every refresh, so the service's record for this Id is updated each time
            // the count is shown.
            achServ.UpdateLastCompletion(Id);
            
            loadingBar.UpdateBar(viewData.objectiveCount, CompletedCount);
            // Only the completed look is switched on here; nothing in this class switches it off
            // again.
            if (IsCompleted)
                ShowCompleted();
        }

        private void ShowCompleted()
        {
            // Swaps the count and the bar for the success mark and tints the background with
            // completedColor.
            sucess.gameObject.SetActive(true);
            count.gameObject.SetActive(false);
            loadingBar.gameObject.SetActive(false);
            background.color = completedColor;
        }

    }
}

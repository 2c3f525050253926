/*
 * Lists the log book's unlocked entries as text lines cloned from a template, and raises OnShow,
 * OnBack and OnHide for its owner. Prepare wires the back button once. Show rebuilds the lines,
 * raises the log book's read index to the highest unlocked id, reports the screen, then raises
 * OnShow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quarefen.VSS;
using TMPro;
using TorveLix.Perudo.PerudoServices;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// Shows LogBookService's LogBook: one line per entry up to the map index. Showing it marks
    /// those entries read.
    /// </summary>
    public class LogBookView : View
    {
        [SerializeField] private Button backButton;
        [SerializeField] private Transform entriesParent;
        [SerializeField] private TextMeshProUGUI entryTemplate;

        public event Action OnShow;
        public event Action OnBack;
        public event Action OnHide;

        private readonly List<TextMeshProUGUI> entryViews = new List<TextMeshProUGUI>();

        public LogBook LogBook => Services.Instance.GetService<LogBookService>().LogBook;

        public override void Prepare()
        {
            base.Prepare();
            // Clearing first keeps repeated Prepare calls from stacking handlers, so each click
            // raises OnBack once.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => OnBack?.Invoke());
        }

        public override void Show()
        {
            base.Show();
            // Lines from the previous Show are destroyed first, or each Show would append
            // duplicates.
            entryViews.ForEach(view => Destroy(view.gameObject));
            entryViews.Clear();
            List<LogEntry> unlocked = LogBook.UnlockedEntries;
            foreach (LogEntry entry in unlocked)
            {
                TextMeshProUGUI view = Instantiate(entryTemplate, entriesParent);
                // Date and title on the first line, description below it.
                view.text = entry.date + " - " + entry.title + "\n" + entry.description;
                view.gameObject.SetActive(true);
                entryViews.Add(view);
            }
            // Max throws on an empty sequence, hence the guard. Math.Max never lowers the index:
            // with LastReadIndex 7 and a highest id of 5, it stays 7.
            if (unlocked.Count > 0)
                LogBook.LastReadIndex = Math.Max(LogBook.LastReadIndex, unlocked.Max(entry => entry.id));
            Services.Instance.GetService<ScreenService>().SetScreen(PerudoServices.Analytics.Screens.logbook,
                PerudoServices.Analytics.Context.menu, PerudoServices.Analytics.ScreenPreviousNavAction.click_logbook_button);
            OnShow?.Invoke();
        }

        public override void Hide()
        {
            base.Hide();
            OnHide?.Invoke();
        }
    }
}

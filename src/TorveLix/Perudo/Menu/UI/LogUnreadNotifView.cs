using TMPro;
using UnityEngine;

namespace TorveLix.Perudo.Menu.UI
{
    /// <summary>
    /// Badge with the number of log entries up to the map index that come after the last read one;
    /// hidden when there is none.
    /// </summary>
    public class LogUnreadNotifView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI countText;

        private LogBook logBook;

        public void Prepare(LogBook logBook)
        {
            if (this.logBook != null) this.logBook.OnReadCountChange -= UpdateCount;
            this.logBook = logBook;
            logBook.OnReadCountChange += UpdateCount;
            UpdateCount();
        }

        public void UpdateCount()
        {
            int count = logBook.UnreadCount;
            countText.text = count.ToString();
            gameObject.SetActive(count > 0);
        }

        private void OnDestroy()
        {
            if (logBook != null) logBook.OnReadCountChange -= UpdateCount;
        }
    }
}

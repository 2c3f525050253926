using System.Linq;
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

        public int UnreadCount => logBook.Count(entry => entry.id <= logBook.MapIndex && entry.id > logBook.LastReadIndex);

        public void Prepare(LogBook logBook)
        {
            if (this.logBook != null) this.logBook.OnReadCountChange -= UpdateCount;
            this.logBook = logBook;
            logBook.OnReadCountChange += UpdateCount;
            UpdateCount();
        }

        public void UpdateCount()
        {
            int count = UnreadCount;
            countText.text = count.ToString();
            gameObject.SetActive(count > 0);
        }
    }
}

/*
 * Displays a player's countdown as mm:ss text and a radial fill. Set loads duration and remaining
 * milliseconds from a GameClock; when the clock is armed it also subtracts the time since the
 * clock's timestamp and restarts a coroutine that subtracts measured elapsed time once per
 * real-time second.
 */
using System;
using System.Collections;
using com.zenmerix.async;
using quarefen.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI {

    public class ClockPanel : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI timeLeftText;

        [SerializeField] private Image clockImage;

		private TimeSpan timeLeft = new TimeSpan();

		private TimeSpan oneSec = new TimeSpan(0, 0, 1);

		private TimeSpan totalTime;

		public void Set(GameClock playerClock)
        {
            if (!gameObject.activeInHierarchy)
            {
                this.gameObject.SetActive(true);
            }
            
            totalTime = TimeSpan.FromMilliseconds(playerClock.duration);
            timeLeft = TimeSpan.FromMilliseconds(playerClock.remaining);

            if (!playerClock.armed)
            {
                StopClock();
            }
            else
            {
                timeLeft -= DateTime.UtcNow - DateTimeHelper.TimestampMillisecondsToDateTime(playerClock.timestamp);
				// Stopping first keeps a single counting coroutine across repeated Set calls.
				StopClock();
				StartClock();
            }

            // Negative components clamp to 0, and Minutes drops whole hours; 90.5 seconds left
            // shows 01:30.
            timeLeftText.text = string.Format("{0:00}:{1:00}", Mathf.Clamp(timeLeft.Minutes, 0, 1000), Mathf.Clamp(timeLeft.Seconds, 0, 1000));
            // Fraction of the total left: 30 s of 60 s gives a fill of 0.5.
            clockImage.fillAmount = (float) timeLeft.Ticks / (float) totalTime.Ticks;
        }

        void StartClock () {
            StartCoroutine (UpdateTime ());
        }

        IEnumerator UpdateTime () {
            while (true) {
                DateTime before = DateTime.UtcNow;
                yield return new WaitForSecondsRealtime (1.0f);
                // Subtracts the measured gap rather than a fixed second, so slow frames do not
                // make the clock drift.
                timeLeft -= DateTime.UtcNow - before;
                timeLeftText.text = string.Format("{0:00}:{1:00}", Mathf.Clamp(timeLeft.Minutes, 0, 1000), Mathf.Clamp(timeLeft.Seconds, 0, 1000));
                clockImage.fillAmount = (float) timeLeft.Ticks / (float) totalTime.Ticks;
            }
        }

        void StopClock () {
            // Stops every coroutine on this component.
            StopAllCoroutines ();
        }

    }

}

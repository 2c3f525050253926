/*
 * Toggles a text's visibility at a fixed interval while the component is enabled.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace TorveLix.Perudo.Commons
{
    public class Blink : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textToBlink;
        [SerializeField] private float blinkTime;
        
        public void OnEnable()
        {
            StartCoroutine(BlinkCoroutine());
        }

        private IEnumerator BlinkCoroutine()
        {
            while (true)
            {
                textToBlink.enabled = !textToBlink.enabled;
                // Real-time waiting keeps the blink going when Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(blinkTime);
            }
        }

        public void OnDisable()
        {
            // The text keeps whichever visibility it had when disabled.
            StopAllCoroutines();
        }
    }
}

/*
 * Shows the latest bid as a count label and a die face sprite. Each part punch-scales only when
 * its value changes, and Clear empties and hides both.
 */
using DG.Tweening;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Game.UI
{
    public class LastBidUI : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI dieNumber = null;
        [SerializeField] Image dieValue = null;
        [SerializeField] DieSprites dieSprites = null;

        [SerializeField, Range(0f, 1f)] float punchDuration = 0.3f;
        [SerializeField, Range(0f, 2f)] float punchElasticity = 0.5f;
        [SerializeField, Range(0f, 2f)] float punchIntensity = 0.2f;

        /// <summary>
        /// Comparing with the current text and sprite skips the punch for unchanged parts; for
        /// example, going from three fours to three fives punches only the die image.
        /// </summary>
        public void SetLastBid(int dieNumber, int dieValue)
        {
            this.dieNumber.gameObject.SetActive(true);
            this.dieValue.gameObject.SetActive(true);

            if (this.dieNumber.text != dieNumber.ToString())
            {
                this.dieNumber.text = dieNumber.ToString();
                this.dieNumber.transform.DOPunchScale(Vector3.one * punchIntensity, punchDuration, 10, punchElasticity);
            }

            if (this.dieValue.sprite != dieSprites[dieValue])
            {
                this.dieValue.sprite = dieSprites[dieValue];
                this.dieValue.transform.DOPunchScale(Vector3.one * punchIntensity, punchDuration, 10, punchElasticity);
            }
        }

        /// <summary>
        /// Emptying the text and sprite makes the next SetLastBid see a change, so both parts punch
        /// again.
        /// </summary>
        internal void Clear()
        {
            dieNumber.text = string.Empty;
            dieValue.sprite = null;

            dieNumber.gameObject.SetActive(false);
            dieValue.gameObject.SetActive(false);
        }
    }
}

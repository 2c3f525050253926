/*
 * Replaces a TextMeshPro text with its translation, using the text present at Awake as the key,
 * and translates again whenever the language changes. A missing component is logged as a warning
 * and otherwise ignored.
 */
using TMPro;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices
{
    public class TranslateModule : MonoBehaviour
    {

        /// <summary>
        /// Captured once in Awake. Later changes to _text.text are never used as a key, so every
        /// Refresh starts from this original key.
        /// </summary>
        private string origin;

        [HideInInspector] public TextMeshProUGUI _text;

        private void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            if (_text)
            {
                origin = _text.text;
            }
            else
            {
                Debug.LogWarning("A TRANSLATE MODULE WAS PUT ON A GO WITH NO TEXTMESHPRO_UGUI", gameObject);
            }
        }

        private void OnEnable()
        {
            var translateService = quarefen.VSS.Services.Instance.GetService<LanguageService>();
            // Removing the handler before adding it keeps repeated OnEnable calls from subscribing
            // twice.
            translateService.OnLanguageChanged -= Refresh;
            translateService.OnLanguageChanged += Refresh;
            Refresh();
        }

        /// <summary>
        /// OnDisable does not unsubscribe, so a disabled module still refreshes on language changes
        /// until it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if(quarefen.VSS.Services.Instance != null)
            {
                var translateService = quarefen.VSS.Services.Instance.GetService<LanguageService>();
                if (translateService != null)
                    translateService.OnLanguageChanged -= Refresh;
            }
        }

        public void Refresh()
        {
            var translateService = quarefen.VSS.Services.Instance.GetService<LanguageService>();
            if (_text)
            {
                _text.text = translateService.GetString(origin);
            }
            else
            {
                Debug.LogWarning("A TRANSLATE MODULE WAS PUT ON A GO WITH NO TEXTMESHPRO_UGUI", gameObject);
            }
        }
    }
}

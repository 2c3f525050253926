/*
 * Plays a click sound when a Button or Toggle on the same object is used, with buttonClip when set
 * and the manager's default button clip otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorveLix.Perudo.Audio
{
    public class ButtonSound : MonoBehaviour
    {
        [SerializeField]
        AudioClip buttonClip;

        /// <summary>
        /// The delegates are kept so OnDisable removes the same instances it added; a new lambda
        /// would not match and the old listener would stay.
        /// </summary>
        UnityAction onClick;
        UnityAction<bool> onValueChanged;

        /// <summary>
        /// Listeners are added on every enable and removed on disable, so each click plays one
        /// sound.
        /// </summary>
        private void OnEnable()
        {
            Button b = GetComponent<Button>();
            if (b != null)
            {
                b.onClick.AddListener(onClick = () =>
                {
                    if (buttonClip != null)
                    {
                        AudioManager.Instance.PlayShortOneShot(buttonClip);
                    }
                    else
                    {
                        AudioManager.Instance.PlayButtonSound();
                    }
                });
            }
            Toggle t = GetComponent<Toggle>();
            if (t != null)
            {
                t.onValueChanged.AddListener(onValueChanged = (bool state) =>
                {
                    // Only switching on plays a sound, so in a toggle group only the newly
                    // selected toggle sounds, not the one turned off.
                    if (state == true)
                    {
                        if (buttonClip != null)
                        {
                            AudioManager.Instance.PlayShortOneShot(buttonClip);
                        }
                        else
                        {
                            AudioManager.Instance.PlayButtonSound();
                        }
                    }
                });
            }
        }

        private void OnDisable()
        {
            Button b = GetComponent<Button>();
            if (b != null)
            {
                b.onClick.RemoveListener(onClick);
            }
            Toggle t = GetComponent<Toggle>();
            if (t != null)
            {
                t.onValueChanged.RemoveListener(onValueChanged);
            }
        }
    }
}

/*
 * Binds a UI toggle to the profile's music or sound-effects setting. On enable it copies the saved
 * value into the toggle and animator, then listens for changes. Each change plays an on or off
 * click, mutes or unmutes the matching channel through AudioManager, sends an analytics event and
 * updates the animator.
 */
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using quarefen.services.analytics;
using quarefen.VSS;
using UnityEngine;
using UnityEngine.UI;
using AnalyticsService = quarefen.services.analytics.AnalyticsService;

namespace TorveLix.Perudo.Commons.UI
{
    public class AudioToggle : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private AudioToggleType toggleSoundType;
        [SerializeField] private AudioClip toggleOn;
        [SerializeField] private AudioClip toggleOff;

        private Animator animator;

        /// <summary>
        /// Read in Awake, so the service must already be available when this object wakes.
        /// </summary>
        private ProfileService ps;
        
        private enum AudioToggleType
        {
            MUSIC,
            SFX,
        }

        /// <summary>
        /// Hashed once and shared by every instance, so the parameter name is not re-hashed on
        /// every call.
        /// </summary>
        private static int TOGGLE_STATE = Animator.StringToHash("isOn");

        private void Awake()
        {
            ps = Services.Instance.GetService<ProfileService>();
            animator = GetComponent<Animator>();
        }

        /// <summary>
        /// isOn is set before the listener is added, so copying the saved value does not call
        /// Toggle and send a spurious event.
        /// </summary>
        private void OnEnable()
        {
            toggle.isOn = toggleSoundType == AudioToggleType.MUSIC
                ? ps.Profile.perudoSettings.isMusicEnabled
                : ps.Profile.perudoSettings.isSFXEnabled;
            if (animator)
            {
                animator.SetBool(TOGGLE_STATE, toggle.isOn);
            }

            toggle.onValueChanged.AddListener(Toggle);
        }

        private void OnDisable()
        {
            // Removes only listeners added from code; listeners set in the inspector stay
            // attached.
            toggle.onValueChanged.RemoveAllListeners();
        }

        /// <summary>
        /// The state is the toggle's new value. The event's old value is taken to be the opposite,
        /// so switching music on reports Inactive to Active.
        /// </summary>
        private void Toggle(bool state)
        {
            // The click uses the clip for the new state, so turning sound effects on plays
            // toggleOn.
            AudioManager.Instance.PlayShortOneShot(state ? toggleOn : toggleOff);
            
            if (state)
            {
                if (toggleSoundType == AudioToggleType.MUSIC)
                {
                    AudioManager.Instance.UnMuteMusic(true);
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new AudioSettingChange
                    {
                        setting = Setting.music,
                        valueOld = SettingValue.Inactive,
                        valueNew = SettingValue.Active
                    });
                }
                else
                {
                    AudioManager.Instance.UnMuteFX(true);
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new AudioSettingChange
                    {
                        setting = Setting.sfx,
                        valueOld = SettingValue.Inactive,
                        valueNew = SettingValue.Active
                    });
                }
                
            }
            else
            {
                if (toggleSoundType == AudioToggleType.MUSIC)
                {
                    AudioManager.Instance.MuteMusic(true);
                    
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new AudioSettingChange
                    {
                        setting = Setting.music,
                        valueOld = SettingValue.Active,
                        valueNew = SettingValue.Inactive
                    });
                }
                else
                {
                    AudioManager.Instance.MuteFX(true);
                    
                    AnalyticsService analyticsService = Services.Instance.GetService<AnalyticsService>();
                    analyticsService.SendEvent(new AudioSettingChange
                    {
                        setting = Setting.sfx,
                        valueOld = SettingValue.Active,
                        valueNew = SettingValue.Inactive
                    });
                }
            }

            // The animator is optional, so a toggle without one still works.
            if (animator)
            {
                animator.SetBool(TOGGLE_STATE, state);
            }
        }
    }
}

/*
 * Keeps one AudioManager across scene loads that owns the menu theme, a source for short UI
 * one-shots and the FX and music mixer volumes. Start creates both sources, so playing sounds or
 * entering the menu needs Start to have run. Fades are coroutines on this object that end with a
 * callback, which lets other components fade out sources and then destroy them. Mute and unmute
 * methods store the enabled flags in the player profile, optionally save it, and set the exposed
 * mixer volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;

namespace TorveLix.Perudo.Audio
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Names of the exposed volume parameters on the FX and music mixers.
        /// </summary>
        static string FX_VOLUME = "FX_VOLUME";
        static string MUSIC_VOLUME = "MUSIC_VOLUME";

        static AudioManager instance;
        [SerializeField]
        [Range(0f, 2f)]
        float fadeTime = 0.5f;
        [SerializeField]
        AudioMixerGroup FXGroup;
        /// <summary>
        /// Taken from FXGroup in Start; the mute methods need Start to have run first.
        /// </summary>
        AudioMixer fxMixer;
        [SerializeField]
        AudioMixerGroup MusicGroup;
        AudioMixer musicMixer;

        [Header("Main Menu")]
        [SerializeField]
        AudioClip mainThemeClip;
        [SerializeField]
        AudioClip buttonClip;
        [SerializeField]
        AudioMixerGroup buttonMixer;

        /// <summary>
        /// All short clips share this source through PlayOneShot, so they overlap instead of
        /// cutting each other off; it outputs to buttonMixer rather than FXGroup.
        /// </summary>
        AudioSource oneShotsShortSource;
        AudioSource mainTheme;

        public static AudioManager Instance
        {
            get
            {
                // Unity's overloaded bool check treats a destroyed manager as missing, so a fresh
                // search runs.
                if (!instance)
                {
                    instance = FindObjectOfType<AudioManager>();
                    if (!instance)
                    {
						// Instance then returns null, and callers must check for it.
						Kilogger.Warn("There is no AudioManager but one script is trying to access it");
                    }
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance != null)
            {
                // A later copy, for example from reloading the scene that holds one, destroys its
                // whole object so the first instance stays.
                if (instance != this)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Start()
        {
            fxMixer = FXGroup.audioMixer;
            musicMixer = MusicGroup.audioMixer;

            oneShotsShortSource = gameObject.AddComponent<AudioSource>();
            oneShotsShortSource.outputAudioMixerGroup = buttonMixer;
            oneShotsShortSource.playOnAwake = false;

            mainTheme = gameObject.AddComponent<AudioSource>();
            mainTheme.outputAudioMixerGroup = MusicGroup;
            mainTheme.playOnAwake = false;
            mainTheme.clip = mainThemeClip;
            mainTheme.loop = true;
        }

        public void PlayShortOneShot(AudioClip clip)
        {
            oneShotsShortSource.PlayOneShot(clip);
        }

        public void DoFadeIn(AudioSource source, System.Action callback)
        {
            StartCoroutine(FadeInCouroutine(source, callback));
        }

        public void DoFadeOut(AudioSource source, System.Action callback)
        {
            StartCoroutine(FadeOutCouroutine(source, callback));
        }

        /// <summary>
        /// Starts playback at volume 0, raises it to 1 and only then runs the callback.
        /// </summary>
        IEnumerator FadeInCouroutine(AudioSource source, System.Action callback)
        {
            float originalVolume = 0;
            // Starts from silence and rises to full volume in 50 steps.
            source.Play();
            float step = fadeTime / 50;
            for (int i = 0; i <= 50; ++i)
            {
                // With originalVolume 0 this is i / 50, so i = 25 gives 0.5 and i = 50 gives 1.
                // Each wait resumes on a later frame, so with fadeTime 0.5 the fade takes about 51
                // frames rather than 0.5 seconds.
                source.volume = (1 - originalVolume) / 50 * i + originalVolume;
                yield return new WaitForSeconds(step);
            }
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Ramps down from 1, not from the source's current volume: i from 49 to 0 gives 0.98 down
        /// to 0, then the source stops and the callback runs.
        /// </summary>
        IEnumerator FadeOutCouroutine(AudioSource source, System.Action callback)
        {
            float originalVolume = 1;
            float step = fadeTime / 50;
            for (int i = 49; i >= 0; --i)
            {
                source.volume = originalVolume / 50 * i;
                yield return new WaitForSeconds(step);
            }
            source.Stop();
            if (callback != null)
            {
                callback();
            }
        }


        /// <summary>
        /// Reapplies the stored music and FX flags without saving each time, saves once, then fades
        /// the menu theme in. The save result is ignored.
        /// </summary>
        public void EnterMainMenu()
        {
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			if (profileService.Profile.perudoSettings.isMusicEnabled) {
				UnMuteMusic(false);
			} else {
				MuteMusic(false);
			}
			if (profileService.Profile.perudoSettings.isSFXEnabled) {
				UnMuteFX(false);
			} else {
				MuteFX(false);
			}

			profileService.SaveSettings((bool success) => {
				
			});
			
            DoFadeIn(mainTheme, () => { });
        }

        /// <summary>
        /// Only fades the theme out; mixer volumes and the profile are left as they are.
        /// </summary>
        public void ExitMainMenu()
        {
            DoFadeOut(mainTheme, () => { });
        }

        public void PlayButtonSound()
        {
            PlayShortOneShot(buttonClip);
        }

		/// <summary>
		/// The same reapply-and-save sequence as EnterMainMenu without touching the theme.
		/// </summary>
		public void UpdateVolumes() 
		{
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			if (profileService.Profile.perudoSettings.isMusicEnabled) {
				UnMuteMusic(false);
			} else {
				MuteMusic(false);
			}
			if (profileService.Profile.perudoSettings.isSFXEnabled) {
				UnMuteFX(false);
			} else {
				MuteFX(false);
			}

			profileService.SaveSettings((bool success) => {
				
			});
		}

        public void MuteFX(bool saveSettings = true)
        {
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			profileService.Profile.perudoSettings.isSFXEnabled = false;
			if (saveSettings) {
				profileService.SaveSettings((bool sucess) => {
					
				});
			}

			// -80 dB is the mixer's lowest level, which silences the FX group.
			fxMixer.SetFloat(FX_VOLUME, -80);
        }

        public void UnMuteFX(bool saveSettings = true)
        {
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			profileService.Profile.perudoSettings.isSFXEnabled = true;
			if (saveSettings) {
				profileService.SaveSettings((bool sucess) => {
					
				});
			}

            // 0 dB leaves the FX group at its unchanged level.
            fxMixer.SetFloat(FX_VOLUME, 0);
        }

        /// <summary>
        /// Changes the mixer only; the profile flag stays set, so the next UpdateVolumes or
        /// EnterMainMenu brings the music back.
        /// </summary>
        public void MuteTemporarlyMusic()
        {
            musicMixer.SetFloat(MUSIC_VOLUME, -80);
        }

        public void MuteMusic(bool saveSettings = true)
        {
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			profileService.Profile.perudoSettings.isMusicEnabled = false;
			if (saveSettings) {
				profileService.SaveSettings((bool sucess) => {
					
				});
			}
            musicMixer.SetFloat(MUSIC_VOLUME, -80);
        }

        public void UnMuteMusic(bool saveSettings = true)
        {
			ProfileService profileService = Services.Instance.GetService<ProfileService>();

			profileService.Profile.perudoSettings.isMusicEnabled = true;
			if (saveSettings) {
				profileService.SaveSettings((bool sucess) => {
					
				});
			}

            // Music comes back at -9 dB, quieter than the 0 dB used for FX.
            musicMixer.SetFloat(MUSIC_VOLUME, -9);
        }
    }
}

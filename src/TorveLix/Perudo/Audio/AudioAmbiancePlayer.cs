/*
 * Plays a scene's ambience through per-entry mixer groups: a main theme cycled clip by clip, loop
 * clips replayed after a fixed gap, and random one-shots played after a jittered wait. Start sets
 * each group's "<group name>_VOLUME" parameter and adds AudioSources for the theme and loops to
 * the AudioManager's object. It then fades out the manager's menu theme and fades each loop in
 * before that loop's replay coroutine starts. Random sounds get their sources on this object
 * instead. OnDestroy fades out and removes the manager-held sources and brings the menu audio
 * back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace TorveLix.Perudo.Audio
{
    public class AudioAmbiancePlayer : MonoBehaviour
    {
        /// <summary>
        /// One entry of the random pool: a clip picked at random is played, then the next waits
        /// timeBetweenTwo ± randomTimeRange seconds after it ends.
        /// </summary>
        [System.Serializable]
        public class RandomSound
        {
            public List<AudioClip> clips;
            [HideInInspector]
            public AudioSource source;
            public float timeBetweenTwo;
            public float randomTimeRange;
            [HideInInspector]
            public float elapsedTime;
            public Coroutine coroutine;
            public AudioMixerGroup mixer;
            public float mixerVolume;
        }
        /// <summary>
        /// A single clip replayed timeBetweenLoops seconds after each play finishes.
        /// </summary>
        [System.Serializable]
        public class LoopSound
        {
            public AudioClip clip;
            public AudioMixerGroup mixer;
            public float timeBetweenLoops;
            [HideInInspector]
            public AudioSource source;
            public float mixerVolume;
        }

        /// <summary>
        /// Clips played in list order, wrapping to the start; index starts at -1 so the first
        /// advance lands on 0.
        /// </summary>
        [System.Serializable]
        public class MainTheme
        {
            public List<AudioClip> clips;
            public AudioMixerGroup mixer;
            [HideInInspector]
            public AudioSource source;
            [HideInInspector]
            public int index = -1;
            public float mixerVolume;
        }
        [SerializeField]
        MainTheme main;
        [SerializeField]
        List<LoopSound> loops;

        [SerializeField]
        List<RandomSound> randoms;

		/// <summary>
		/// The AudioManager's object, which holds the theme and loop sources, so those sources are
		/// not destroyed with this object and OnDestroy must remove them.
		/// </summary>
		GameObject audioParent;

        private void Start()
        {
			audioParent = AudioManager.Instance.gameObject;
			main.source = audioParent.AddComponent<AudioSource>();
            main.source.outputAudioMixerGroup = main.mixer;
            // The mixer must expose a parameter named after the group plus "_VOLUME"; for a group
            // named "Rain" this sets "Rain_VOLUME".
            main.source.outputAudioMixerGroup.audioMixer.SetFloat(main.mixer.name+"_VOLUME", main.mixerVolume);
            // The theme is never faded in; the coroutine plays its first clip at once because the
            // new source is not yet playing.
            StartCoroutine(mainThemeCoroutine());
            foreach (LoopSound loop in loops)
            {
				var loopSource = audioParent.AddComponent<AudioSource>();

                loop.source = loopSource;
                loop.source.outputAudioMixerGroup = loop.mixer;
                loop.source.outputAudioMixerGroup.audioMixer.SetFloat(loop.mixer.name+"_VOLUME", loop.mixerVolume);
                // Nothing plays until DoFadeIn calls Play, which gives each loop its first play.
                loop.source.playOnAwake = false;
                loop.source.clip = loop.clip;
            }
            // Fades the manager's menu theme out so it does not overlap the ambience.
            AudioManager.Instance.ExitMainMenu();
            foreach (LoopSound loop in loops)
            {
                // The replay coroutine starts only in the fade-in callback, after the source is at
                // full volume; each lambda captures its own loop entry.
                AudioManager.Instance.DoFadeIn(loop.source, () => { StartCoroutine(loopsCoroutine(loop));});
            }
            CreateRandomSounds();
        }

        private void OnDestroy()
        {
            // The fades run as coroutines on the AudioManager, so they finish after this object is
            // gone, and each source is destroyed only once its fade ends.
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.DoFadeOut(main.source, () => { Destroy(main.source); main.source = null; });
                foreach (LoopSound loop in loops)
                {
                    AudioManager.Instance.DoFadeOut(loop.source, () => { Destroy(loop.source); loop.source = null; });
                }
            }
            if (AudioManager.Instance)
            {
				// Restarts the menu theme's fade-in and reapplies the profile's mute settings.
				AudioManager.Instance.EnterMainMenu();
            }
        }

        /// <summary>
        /// Runs on this component, so it stops when this object is destroyed even though the source
        /// lives on the manager.
        /// </summary>
        IEnumerator loopsCoroutine(LoopSound loop)
        {
            WaitForEndOfFrame waiter = new WaitForEndOfFrame();
            while (true)
            {
                // Polls once per frame until the current play ends, including the first play
                // started by the fade-in.
                while (loop.source.isPlaying)
                {
                    yield return waiter;
                }

                yield return new WaitForSeconds(loop.timeBetweenLoops);
                loop.source.Play();
            }
        }

        /// <summary>
        /// Each time the source stops, advances to the next clip; with 3 clips the index runs 0, 1,
        /// 2, 0. An empty list ends the coroutine.
        /// </summary>
        IEnumerator mainThemeCoroutine()
        {
            WaitForEndOfFrame waiter = new WaitForEndOfFrame();
            while (true)
            {
                while (main.source.isPlaying)
                {
                    yield return waiter;
                }

                if (main.clips.Count > 0)
                {
                    main.index = (main.index + 1) % main.clips.Count;
                    main.source.clip = main.clips[main.index];
                    main.source.Play();
                }
                else
                {
                    break;
                }
            }
        }


        /// <summary>
        /// These sources sit on this object, so they are destroyed with it and need no explicit
        /// cleanup.
        /// </summary>
        private void CreateRandomSounds()
        {
            foreach (RandomSound rs in randoms)
            {
                rs.source = gameObject.AddComponent<AudioSource>();
                rs.source.outputAudioMixerGroup = rs.mixer;
                rs.mixer.audioMixer.SetFloat(rs.mixer.name + "_VOLUME", rs.mixerVolume);

                rs.source.playOnAwake = false;
                rs.source.loop = false;
                StartCoroutine(RandomCoroutine(rs));
            }
        }

        IEnumerator RandomCoroutine(RandomSound randomSound)
        {
            WaitForEndOfFrame waiter = new WaitForEndOfFrame();
            while (true)
            {
                while (randomSound.source.isPlaying)
                {
                    yield return waiter;
                }
                // The float overload includes both ends: timeBetweenTwo 10 and randomTimeRange 3
                // give a wait between 7 and 13 seconds.
                float timeToWait = Random.Range(randomSound.timeBetweenTwo - randomSound.randomTimeRange, randomSound.timeBetweenTwo + randomSound.randomTimeRange);
                yield return new WaitForSeconds(timeToWait);
                // The int overload excludes the upper bound, so the index is 0 to Count - 1; the
                // clip list must not be empty, since index 0 would then be out of range.
                int randomIndex = Random.Range(0, randomSound.clips.Count);
                randomSound.source.clip = randomSound.clips[randomIndex];
                randomSound.source.Play();
            }
        }
    }
}

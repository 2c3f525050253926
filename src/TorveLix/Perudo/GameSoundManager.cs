/*
 * Plays named sound effects configured in the inspector. Each public Play method passes a key and
 * a target GameObject to PlaySound, and methods without a target use the manager's own GameObject.
 * PlaySound starts a coroutine that adds a fresh AudioSource to the target and takes a random clip
 * and mixer group from the first fxs entry whose name equals the key. The coroutine then waits the
 * delay, plays the clip and removes the source once it stops. Because every call gets its own
 * source, overlapping sounds on one object do not cut each other off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace TorveLix.Perudo {
    namespace Game {
        namespace Sound {
            public class GameSoundManager : MonoBehaviour
            {
                /// <summary>
                /// One named effect: a set of interchangeable clips and the mixer group they are
                /// routed to.
                /// </summary>
                [System.Serializable]
                private class GameFX{
                    public string name;
                    public List<AudioClip> clips;
                    public AudioMixerGroup mixer;
                }

                [SerializeField]
                private List<GameFX> fxs;

                //UI
                private static string BET_DICES = "BET_DICES";
                private static string CALZA_VOICE = "CALZA_VOICE";
                private static string CUP_OPEN = "CUP_OPEN";
                private static string CUP_CLOSE = "CUP_CLOSE";
                private static string DUDO_VOICE = "DUDO_VOICE";
                private static string SELECT_DICE = "SELECT_DICE";

                //EndGamePanel
                private static string LOSE_GAME_VOICE = "LOSE_GAME_VOICE";
                private static string PALAFICO_VOICE = "PALAFICO_VOICE";
                private static string PERFECT_VOICE = "PERFECT_VOICE";
                private static string SCORE_ARRAY = "SCORE_ARRAY";
                private static string SHAKE_IMPACT_CONCRETE = "SHAKE_IMPACT_CONCRETE";
                private static string SHAKE_IMPACT_WOOD = "SHAKE_IMPACT_WOOD";

                //ScoreBullUI
                private static string DUDO_VOICES_WIN = "DUDO_VOICES_WIN";
                private static string SHAKE_DICES = "SHAKE_DICES";
                private static string FIRST_BET_DICES = "FIRST_BET_DICES";
                private static string CALZA_IMPACT = "CALZA_IMPACT";
                private static string CALZA_VOICE_GROUP = "CALZA_VOICE_GROUP";
                private static string CALZA_VOICE_LOSE = "CALZA_VOICE_LOSE";
                private static string CALZA_VOICE_WIN = "CALZA_VOICE_WIN";
                private static string DUDO_IMPACT = "DUDO_IMPACT";
                private static string LOSE_DICE = "LOSE_DICE";
                private static string LOSE_GAME = "LOSE_GAME";
                private static string STAKE_DICE = "STAKE_DICE";
                private static string WIN_GAME = "WIN_GAME";

                public void PlayCalzaVoice(float delay = 0f)
                {
                    PlaySound(CALZA_VOICE, this.gameObject, delay);
                }

                public void PlayCupOpen(GameObject cup, float delay = 0f)
                {
                    PlaySound(CUP_OPEN, cup, delay);
                }

                public void PlayCupClose(GameObject cup, float delay = 0f)
                {
                    PlaySound(CUP_CLOSE, cup, delay);
                }

                public void PlayDudoVoice(float delay = 0f)
                {
                    PlaySound(DUDO_VOICE, this.gameObject, delay);
                }

                public void PlaySelectDice(float delay = 0f)
                {
                    PlaySound(SELECT_DICE, this.gameObject, delay);
                }

                public void PlayLoseGameVoices(float delay = 0f)
                {
                    PlaySound(LOSE_GAME_VOICE, this.gameObject, delay);
                }

                public void PlayPalaficoVoice(float delay = 0f)
                {
                    PlaySound(PALAFICO_VOICE, this.gameObject, delay);
                }

                public void PlayPerfectVoice(float delay = 0f)
                {
                    PlaySound(PERFECT_VOICE, this.gameObject, delay);
                }

                public void PlayScoreArray(float delay = 0f)
                {
                    PlaySound(SCORE_ARRAY, this.gameObject, delay);
                }

                public void PlayDiceImpactConcrete(GameObject target, float delay = 0f)
                {
                    PlaySound(SHAKE_IMPACT_CONCRETE, target, delay);
                }

                public void PlayDiceImpactWood(GameObject target, float delay = 0f)
                {
                    PlaySound(SHAKE_IMPACT_WOOD, target, delay);
                }

                public void PlayDudoVoicesWin(float delay = 0f)
                {
                    PlaySound(DUDO_VOICES_WIN, this.gameObject, delay);
                }

                public void PlayShakeDices(GameObject target, float delay = 0f)
                {
                    PlaySound(SHAKE_DICES, target, delay);
                }

                public void PlayBet(float delay = 0f)
                {
                    PlaySound(FIRST_BET_DICES, this.gameObject, delay);
                }

                public void PlayCalzaImpact(float delay = 0f)
                {
                    PlaySound(CALZA_IMPACT, this.gameObject, delay);
                }

                public void PlayCalzaVoicesLose(float delay = 0f)
                {
                    PlaySound(CALZA_VOICE_LOSE, this.gameObject, delay);
                }

                public void PlayCalzaVoicesWin(float delay = 0f)
                {
                    PlaySound(CALZA_VOICE_WIN, this.gameObject, delay);
                }

                public void PlayDudoImpact(float delay = 0f)
                {
                    PlaySound(DUDO_IMPACT, this.gameObject, delay);
                }

                public void PlayLoseDice(GameObject target, float delay = 0f)
                {
                    PlaySound(LOSE_DICE, target, delay);
                }

                public void PlayLoseGame(float delay = 0f)
                {
                    PlaySound(LOSE_GAME, this.gameObject, delay);
                }

                public void PlayWinGame(float delay = 0f)
                {
                    PlaySound(WIN_GAME, this.gameObject, delay);
                }

                /// <summary>
                /// The coroutine runs on this manager, not on the target, so deactivating or
                /// destroying the manager stops pending sounds and leaves their AudioSource on the
                /// target.
                /// </summary>
                private void PlaySound(string name, GameObject target, float delay = 0f)
                {
                    StartCoroutine(SourcePlayer(name, target, delay));
                }

                private IEnumerator SourcePlayer(string name, GameObject target, float delay = 0f)
                {
                    // target must not be null. The source is added before the delay, so it sits
                    // idle on the target while waiting.
                    AudioSource source = target.AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    source.loop = false;

                    foreach(GameFX fx in this.fxs)
                    {
                        if(fx.name == name)
                        {
                            // Unity's integer Random.Range excludes its maximum, so with 3 clips
                            // the index is 0, 1 or 2. A matching entry with no clips gets index 0
                            // and indexing throws.
                            int selected = Random.Range(0, fx.clips.Count);
                            source.clip = fx.clips[selected];
                            source.outputAudioMixerGroup = fx.mixer;
                            // Only the first entry with a matching name is used, so duplicates
                            // never play.
                            break;
                        }
                    }

                    // WaitForSeconds uses scaled time, so Time.timeScale stretches or freezes the
                    // delay.
                    yield return new WaitForSeconds(delay);

                    source.Play();
                    // One yield instruction is reused for every frame of the wait.
                    WaitForEndOfFrame endFrame = new WaitForEndOfFrame();
                    // When no entry matched, the source has no clip, isPlaying is false at once
                    // and the loop ends immediately.
                    while(source.isPlaying)
                    {
                        yield return endFrame;
                    }

                    // Only the temporary AudioSource is destroyed; the target GameObject stays.
                    Destroy(source);
                }
            } 
        }
    }
}

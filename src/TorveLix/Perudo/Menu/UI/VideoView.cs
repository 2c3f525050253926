/*
 * Full-screen video player built on the AVPro MediaPlayer. Play fades the panel in, shows a
 * loading image, opens the file and waits for player events. ReadyToPlay starts playback, Started
 * fades the picture in and then calls onStarted, and FinishedPlaying or a button press calls Stop.
 * Stop restores audio volumes and fades the panel out; after that the video is closed, the object
 * deactivated and onEnd called. Callbacks are held in fields, so a new Play replaces those from an
 * earlier call.
 */
using System;
using TorveLix.Perudo.Audio;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.PerudoServices;
using DG.Tweening;
using quarefen.VSS;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class VideoView : View<PerudoVideo>
    {
        [SerializeField]
        private PerudoVideos videos;

        [SerializeField]
        private CanvasGroup group;
        [SerializeField]
        private Button button;
        [SerializeField]
        private RenderHeads.Media.AVProVideo.MediaPlayer player;
        [SerializeField]
        private RenderHeads.Media.AVProVideo.DisplayUGUI display;
        [SerializeField]
        private Image loading;

        private Action onVideoEnd;
        private Action onVideoStarted;
        [SerializeField]
        [Range(0f, 1f)]
        private float fadesDuration = 0.25f;

        private bool isFinished = false;
        public bool IsFinished => isFinished;

        public void Awake()
        {
            // The view stays inactive until Play activates it.
            gameObject.SetActive(false);
        }

        public void Play(Action onStarted=null, Action onEnd=null)
        {
            ProfileService profileService = Services.Instance.GetService<ProfileService>();
            // Picks the last unlocked video for the profile's current map index.
            var video = videos.GetLastUnlockedVideo(profileService.Profile.MapIndex);

            Play(video.type, onStarted, onEnd);
        }

        public void Play(PerudoVideo type, Action onStarted=null, Action onEnd=null)
        {
            gameObject.SetActive(true);
            onVideoStarted = onStarted;
            onVideoEnd = onEnd;

            // Removing listeners first keeps repeated Play calls from stacking Stop handlers on
            // the button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Stop);

            isFinished = false;
            // The picture starts transparent and is faded to white only on the Started event, so
            // the loading image is what shows until then.
            display.color = Color.clear;
            group.alpha = 0f;
            group.DOFade(1f, fadesDuration);
            loading.gameObject.SetActive(true);

            // The video is opened once the listener is set. Playback starts only when its
            // ReadyToPlay event arrives.
            player.m_VideoPath = videos[type].path;
            // The same clearing keeps OnPlayerEvent from being registered twice across Play calls.
            player.Events.RemoveAllListeners();
            player.Events.AddListener(OnPlayerEvent);
            player.OpenVideoFromFile(player.m_VideoLocation, player.m_VideoPath, false);
        }

        void OnPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
        {
            switch (et)
            {
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    mp.Control.Play();
                    break;
                case MediaPlayerEvent.EventType.Started:
                    display.DOColor(Color.white, fadesDuration).OnComplete(() => {
                        loading.gameObject.SetActive(false);
                        onVideoStarted?.Invoke();
                    });
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    Stop();
                    break;
            }
        }

        public void Stop()
        {
            //Restore Audio
            AudioManager.Instance.UpdateVolumes();
            
            isFinished = true;
            Hide();
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            // The video is closed and onEnd invoked only after the fade-out ends; a fade already
            // running is killed, so a second Stop does not invoke onEnd again.
            group.DOKill();
            group.DOFade(0f, fadesDuration).OnComplete(() => {
                player.Control.CloseVideo();
                gameObject.SetActive(false);
                onVideoEnd?.Invoke();
            });
        }

        private void OnDestroy()
        {
            // This kills every DOTween tween in the application, not only this view's.
            DOTween.KillAll();
        }
    }
}

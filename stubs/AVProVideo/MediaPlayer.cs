// Stand-in for the AVPro Video player (not its code), written from VideoView: a MediaPlayer component
// with a video location and path, OpenVideoFromFile, its control (Play, CloseVideo) and its events, and
// DisplayUGUI, the UI graphic that shows the picture (only its colour is used). Nothing is decoded or
// drawn: a video lasts a short virtual time (MediaPlayer.Duration, unscaled seconds). The first time the
// player is active with a path set, it opens that video by itself; OpenVideoFromFile opens one at any
// time; opening raises ReadyToPlay. Play raises Started on the next frame and FinishedPlaying once the
// duration has passed, opening the video first (ReadyToPlay) when none is open. CloseVideo ends it and
// raises nothing more. Events are raised from the player's Update, so only while its object is active.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            ReadyToPlay,
            Started,
            FinishedPlaying
        }
    }

    public interface IMediaControl
    {
        void Play();
        void CloseVideo();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl
    {
        /// <summary>Virtual length of every video, in unscaled seconds.</summary>
        public const float Duration = 1f;

        private enum State
        {
            Closed,
            Opening,
            Ready,
            Starting,
            Playing,
            Finished
        }

        public enum FileLocation
        {
            RelativeToStreamingAssetsFolder
        }

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;

        public string m_VideoPath;

        public MediaPlayerEvent Events = new MediaPlayerEvent();

        public IMediaControl Control => this;

        private State state = State.Closed;
        private bool openedOnce;
        private bool playWhenReady;
        private float startedAt;

        private void Update()
        {
            if (!openedOnce && state == State.Closed && !string.IsNullOrEmpty(m_VideoPath)) state = State.Opening;
            if (state == State.Opening) openedOnce = true;
            switch (state)
            {
                case State.Opening:
                    state = State.Ready;
                    Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                    if (playWhenReady && state == State.Ready) state = State.Starting;
                    playWhenReady = false;
                    break;
                case State.Starting:
                    state = State.Playing;
                    startedAt = Time.unscaledTime;
                    Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
                    break;
                case State.Playing:
                    if (Time.unscaledTime - startedAt >= Duration)
                    {
                        state = State.Finished;
                        Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
                    }
                    break;
            }
        }

        /// <summary>Opens the video at the path (ReadyToPlay follows), playing it once ready with autoPlay.</summary>
        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoLocation = location;
            m_VideoPath = path;
            if (string.IsNullOrEmpty(path)) return false;
            state = State.Opening;
            playWhenReady = autoPlay;
            return true;
        }

        void IMediaControl.Play()
        {
            switch (state)
            {
                case State.Closed:
                    if (string.IsNullOrEmpty(m_VideoPath)) return;
                    state = State.Opening;
                    playWhenReady = true;
                    break;
                case State.Opening:
                    playWhenReady = true;
                    break;
                case State.Ready:
                case State.Finished:
                    state = State.Starting;
                    break;
            }
        }

        void IMediaControl.CloseVideo()
        {
            state = State.Closed;
            playWhenReady = false;
        }
    }

    public class DisplayUGUI : Graphic
    {
    }
}

/*
 * Plays a video through a VideoView wired by hand the way its scene wires it, and checks that the
 * start and end callbacks each fire once and in order. The first test runs a fresh view to the
 * end. The second replays on the same view and taps skip twice, and the end must still come only
 * once.
 */
using System.Collections.Generic;
using System.Reflection;
using RenderHeads.Media.AVProVideo;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Menu.UI;
using TorveLix.Perudo.PerudoServices;
using TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Perudo.Tests.Store
{
    public class VideoTests : World
    {
        /// <summary>The video view as its scene holds it: a fading group, a skip button, the player, its picture, a spinner.</summary>
        private static VideoView BuildView(PerudoVideos videos)
        {
            // The root carries the CanvasGroup itself, so the group fades the whole view, and
            // every other part gets its own child object.
            var root = new GameObject("VideoView");
            var parts = new Dictionary<string, object>
            {
                ["videos"] = videos,
                ["group"] = root.AddComponent<CanvasGroup>(),
                ["button"] = new GameObject("Skip").AddComponent<Button>(),
                ["player"] = new GameObject("Player").AddComponent<MediaPlayer>(),
                ["display"] = new GameObject("Display").AddComponent<DisplayUGUI>(),
                ["loading"] = new GameObject("Loading").AddComponent<Image>(),
            };
            foreach (object part in parts.Values)
                if (part is Component c && c.gameObject != root) c.transform.SetParent(root.transform, false);
            // Added after the parts exist. Each dictionary key must name a private instance field
            // of VideoView, or GetField returns null and the SetValue call throws.
            VideoView view = root.AddComponent<VideoView>();
            foreach (var part in parts)
                typeof(VideoView).GetField(part.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, part.Value);
            return view;
        }

        [Fact]
        public void TheIntroVideoPlaysToItsEndThenTheViewCloses()
        {
            LoadProfile();
            var videos = ScriptableObject.CreateInstance<PerudoVideos>();
            videos.videos = new List<PerudoVideoData> { new PerudoVideoData { type = PerudoVideo.Video1, path = "Videos/Intro.mp4", mapIndex = 0 } };
            VideoView view = BuildView(videos);

            var steps = new List<string>();
            view.Play(() => steps.Add("started"), () => steps.Add("ended"));
            RunUntil(() => steps.Contains("started"));
            // Checked between the two callbacks: a video that has started but not yet ended is not
            // finished.
            Assert.False(view.IsFinished);
            RunUntil(() => steps.Contains("ended"));

            Assert.Equal(new[] { "started", "ended" }, steps);
            Assert.True(view.IsFinished);
            // The view turns its own object off when the video ends.
            Assert.False(view.gameObject.activeSelf);
        }

        [Fact]
        public void TheViewPlaysAgainAndTwoSkipTapsEndItOnce()
        {
            LoadProfile();
            var videos = ScriptableObject.CreateInstance<PerudoVideos>();
            videos.videos = new List<PerudoVideoData> { new PerudoVideoData { type = PerudoVideo.Video1, path = "Videos/Intro.mp4", mapIndex = 0 } };
            VideoView view = BuildView(videos);
            bool ended = false;
            // A null start callback is accepted, and this first run only brings the view to the
            // state the replay needs.
            view.Play(null, () => ended = true);
            RunUntil(() => ended);

            // The map replays a video on the view that the intro used.
            var steps = new List<string>();
            view.Play(() => steps.Add("started"), () => steps.Add("ended"));
            RunUntil(() => steps.Contains("started"));
            Button skip = view.GetComponentInChildren<Button>();
            skip.OnPointerClick(null);
            skip.OnPointerClick(null);
            RunUntil(() => steps.Contains("ended"));
            // Extra frames give a second end, from the second tap, time to show up before the
            // check.
            Host.Run(30);

            Assert.Equal(new[] { "started", "ended" }, steps);
        }
    }
}

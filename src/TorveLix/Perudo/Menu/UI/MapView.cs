/*
 * Shows the player's progress on a horizontally scrolling map. A flag sits on the marker for the
 * profile's map index, the scroll view snaps to it, and each map video appears once its map index
 * is reached. Prepare subscribes to login and logout so the map refreshes when the profile
 * changes, and it sums the marker widths to cap the content width. UpdateView delays the refresh
 * by two frames when the view is active. DoUpdateView animates the flag only when the position
 * differs from the last one stored on the profile, and then saves the new position.
 */
using System.Collections.Generic;
using TorveLix.Perudo.Commons;
using TorveLix.Perudo.Menu;
using TorveLix.Perudo.PerudoServices;
using quarefen.scenesmanagement;
using quarefen.tools;
using quarefen.VSS;
using TMPro;
using UnityEngine;
using Analytics = TorveLix.Perudo.PerudoServices.Analytics;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorveLix.Perudo.Menu.UI
{
    public class MapView : View
    {
        [SerializeField] private ScrollableRect scroll;

        [Header("Markers")]
        [SerializeField] private PerudoMapSections mapSections;
        [SerializeField] private MapFlag flag;
        [SerializeField] private RectTransform[] markers;
        [SerializeField] private bool alwaysCenterFlag;

        [SerializeField] private bool limitVisibleMap;
        /// <summary>
        /// Fraction of the viewport width kept visible past the player's marker when
        /// limitVisibleMap is on.
        /// </summary>
        [SerializeField][Range(0f,1f)] private float visibleMapRatio = 0.5f;
        [SerializeField] private ContentSizeFitter contentFitter;

        [Header("Videos")]
        [SerializeField][Scene] SceneStruct videoScene;
        [SerializeField] private PerudoVideos videos;
        [SerializeField] private List<MapVideoView> videosViews;

        private ProfileService profileService;
        /// <summary>
        /// Sum of the widths of all content children except the flag; upper bound for the content
        /// width.
        /// </summary>
        private float maxContentWidth;
        public MapFlag Flag { get { return flag; } }

        /// <summary>
        /// Clamped to the last map index once the profile reaches or passes it. For example, with
        /// LastMapIndex 9 and a stored MapIndex of 12, position 9 is shown.
        /// </summary>
        public int PlayerMapPosition { get { return PlayerReachedTheEnd ? mapSections.LastMapIndex : profileService.Profile.MapIndex; } }
        public bool PlayerReachedTheEnd { get { return profileService.Profile.MapIndex>=mapSections.LastMapIndex; } }
        public PerudoEnvironmentType CurrentEnvironment { get { return mapSections.GetByMapIndex(PlayerMapPosition).environment; } }
        /// <summary>
        /// Reads and writes the profile's LastMapIndex; DoUpdateView compares it with the current
        /// position to decide whether to animate.
        /// </summary>
        public int LastPlayerPosition { get { return profileService.Profile.LastMapIndex; } set { profileService.Profile.LastMapIndex = value; } }

        public override void Prepare()
        {
            profileService = Services.Instance.GetService<ProfileService>();
            // Remove then add, so repeated Prepare calls leave one handler per event.
            profileService.OnLogin -= UpdateView;
            profileService.OnLogout -= UpdateView;
            profileService.OnLogin += UpdateView;
            profileService.OnLogout += UpdateView;


            gameObject.SetActive(true);

            maxContentWidth = 0;
            // Enumerating a RectTransform yields its direct children; the flag is skipped so only
            // markers count toward the width.
            foreach (RectTransform marker in scroll.content)
            {
                if (marker.transform != flag.transform)
                    maxContentWidth += marker.rect.width;
            }
        }
        public void Prepare(System.Action<Game.GameMode> onSubmit)
        {
            Prepare();
            // Clearing first keeps a single handler on the flag; clicking it reports a solo game.
            flag.button.onClick.RemoveAllListeners();
            ScreenService screenService = Services.Instance.GetService<ScreenService>();
            flag.button.onClick.AddListener(() =>
            {
                if (onSubmit != null)
                {
                    screenService.SetScreen(Analytics.Screens.offline_game_setup, Analytics.Context.menu, Analytics.ScreenPreviousNavAction.click_flag_button);
                    onSubmit(Game.GameMode.Solo);
                }
            });

        }
        public void SetScrollable(bool state)
        {
            scroll.horizontal = state;
        }
        public void SetViewToFlag()
        {
            // Positions beyond the configured markers are ignored, and the flag stays where it
            // was.
            if (PlayerMapPosition >= markers.Length)
                return;

            flag.PlaceAt(markers[PlayerMapPosition]);

            // PlayerMapPosition is read again when the delayed snap runs, so it uses the position
            // current two frames later.
            this.DelayInvokeFrames(() =>
            {
                scroll.SnapTo(markers[PlayerMapPosition], true);
            }, 2);
        }
        public void UpdateView()
        {
            // Unity's overloaded equality makes a destroyed view that still receives login or
            // logout events do nothing.
            if (this != null)
            {
                // An active view refreshes after a two-frame delay; an inactive one refreshes
                // immediately.
                if (isActiveAndEnabled)
                {
                    this.DelayInvokeFrames(() =>
                    {
                        DoUpdateView();
                    }, 2);
                }
                else
                {
                    DoUpdateView();

                }
            }
        }
        private void DoUpdateView()
        {
            if (PlayerMapPosition >= markers.Length)
                return;

            UpdateContentWidth(markers[PlayerMapPosition]);
            UpdateVisibleVideos();

            // A changed position animates the flag, snaps the scroll and records the new position,
            // so the move plays once. An unchanged position just places the flag and snaps only
            // when alwaysCenterFlag is set.
            if (PlayerMapPosition != LastPlayerPosition)
            {
                LastPlayerPosition = PlayerMapPosition;
                flag.MoveTo(markers[PlayerMapPosition]);
                scroll.SnapXTo(markers[PlayerMapPosition], true);
            }
            else
            {
                flag.PlaceAt(markers[PlayerMapPosition]);
                if (alwaysCenterFlag)
                    scroll.SnapXTo(markers[PlayerMapPosition], true);
            }

           

        }
        private void UpdateContentWidth(RectTransform marker)
        {
            if (limitVisibleMap)
            {
                // The fitter is set to Unconstrained so it does not overwrite the width set by
                // hand below.
                contentFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                Vector2 markerWorldTargetPos = scroll.TargetRelativeLocalPos(marker);
                // Width is the marker's negated target x plus visibleMapRatio of the viewport
                // width, clamped to between 0 and maxContentWidth. For example, target x -800,
                // viewport 1000 and ratio 0.5 give 1300, which is then capped at maxContentWidth.
                scroll.content.sizeDelta = new Vector2(Mathf.Clamp(-markerWorldTargetPos.x + scroll.viewport.rect.width*visibleMapRatio,0, maxContentWidth),scroll.content.sizeDelta.y);
            }
            else
            {
                // Without the limit, the fitter sizes the content to its preferred width.
                contentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            

        }
        private void UpdateVisibleVideos()
        {
            videosViews.ForEach((view) =>
            {
                // A video's view appears once its map index is at or below the player's position;
                // at position 3, videos on indices 0 to 3 are shown.
                if(videos[view.Video].mapIndex<=PlayerMapPosition)
                {
                    view.Show(PlayVideo);
                }
                else
                {
                    view.Hide();
                }
            });
        }
        public void HideVideos()
        {
            videosViews.ForEach((view) =>
            {
                view.Hide();

            });
        }
        private void PlayVideo(PerudoVideo video)
        {
            // Loads the video scene and plays the clip once its VideoView is available, passing
            // null for both callbacks.
            SceneLoader.Load<VideoView>(videoScene,(videoView)=> {
                videoView.Play(video,null,null);
                });
        }
        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public void OnDestroy()
        {
            // Relies on Prepare having run, because profileService is only assigned there.
            profileService.OnLogout -= UpdateView;
            profileService.OnLogin -= UpdateView;
        }
    }
}

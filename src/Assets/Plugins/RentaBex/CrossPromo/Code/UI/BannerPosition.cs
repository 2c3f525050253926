using UnityEngine;
using RenderHeads.Media.AVProVideo;

namespace Assets.Plugins.RentaBex.CrossPromo.Code.UI
{
    /// <summary>
    /// Position (top or bottom) of a banner.
    /// </summary>
    public enum BannerPosition
    {
        /// <summary>
        /// Top of the screen.
        /// </summary>
        Top,
        /// <summary>
        /// Bottom of the screen.
        /// </summary>
        Bottom
    }
}

/*
 * Distinguishes plain transitions from transitions that carry a duration.
 */
namespace RentaBex.Common.Plugin.Utils
{
    public enum TransitionType
    {
        Normal,
        WithDuration
    }
}

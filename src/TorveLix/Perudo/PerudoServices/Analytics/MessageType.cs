/*
 * Analytics message kinds: information, which is zero, or error.
 */
namespace TorveLix.Perudo.PerudoServices.Analytics
{
    public enum MessageType
    {
        information,
        error
    }
}

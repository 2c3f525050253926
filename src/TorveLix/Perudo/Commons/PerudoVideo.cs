/*
 * Five video identifiers, Video1 through Video5, numbered zero to four.
 */
namespace TorveLix.Perudo.Commons
{
    public enum PerudoVideo
    {
        Video1, Video2, Video3, Video4, Video5
    }
}

/*
 * Declares video alpha packing layouts and error codes grouped by hundreds.
 */
namespace RenderHeads.Media.AVProVideo
{
    public enum AlphaPacking
    {
        None,
        TopBottom,
        LeftRight
    }


    public enum ErrorCode
    {
        None = 0,

        LoadFailed = 100,

        DecodeFailed = 200
    }
}

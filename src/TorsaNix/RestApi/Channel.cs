/*
 * Store channels with lower-case names, numbered 0 to 6 alphabetically.
 */
namespace TorsaNix.RestApi
{
    public enum Channel
    {
        amazonstore = 0,
        appstore = 1,
        googleplay = 2, 
        humblebundle = 3, 
        macstore = 4,
        nookstore = 5,
        steam = 6
    }
}

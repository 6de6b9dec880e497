/*
 * Three states; an unset field reads as UNKNOWN (0).
 */
namespace MELLENIA.Cache
{
    public enum AppleTrackAvailability
    {
        UNKNOWN,
        AVAILABLE,
        UNAVAILABLE
    }
}

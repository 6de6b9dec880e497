/*
 * One value only, Normal, which is also the default.
 */
namespace MELLENIA
{
    public enum GameState
    {
        Normal
    }
}

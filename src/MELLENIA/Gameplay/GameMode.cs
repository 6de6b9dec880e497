/*
 * Three modes; an unset field reads as Bundle (0).
 */
namespace MELLENIA.Gameplay
{
    public enum GameMode
    {
        Bundle,
        Multiplayer,
        Realtime
    }
}

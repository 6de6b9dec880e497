/*
 * Names are lowercase; an unset field reads as none (0).
 */
namespace MELLENIA.Gameplay
{
    public enum GameplayModulStates
    {
        none,
        loading,
        intro,
        playing,
        answered,
        suspended
    }
}

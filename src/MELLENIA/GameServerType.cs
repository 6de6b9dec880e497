/*
 * Three server choices; an unset field reads as Development (0).
 */
namespace MELLENIA
{
    public enum GameServerType
    {
        Development,
        Stage,
        Live
    }
}

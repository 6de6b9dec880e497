/*
 * Four view states; an unset field reads as Hidden (0).
 */
namespace MELLENIA.GUI
{
    public enum GuiViewState
    {
        Hidden,
        Showing,
        Shown,
        Hiding
    }
}

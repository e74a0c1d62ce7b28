/*
 * Implemented by the views a PopupContainer hosts: the container calls Close when the user closes
 * the popup window, so the view can cancel or clean up what it started.
 */
namespace MassPlanner.View.Tools
{
    public interface IClose
    {
        void Close();
    }
}

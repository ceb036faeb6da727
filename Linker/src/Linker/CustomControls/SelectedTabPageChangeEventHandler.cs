/*
 * Signature for handlers told when a control's selected tab page changes.
 */
namespace Linker.CustomControls
{
    public delegate void SelectedTabPageChangeEventHandler(object sender, TabPageChangeEventArgs e);
}

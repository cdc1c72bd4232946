using System.Windows.Controls;

namespace Obnevio.ImportAgent.Config.Dialogs
{
    /// <summary>
    /// A check box that raises Click but does not toggle itself: the click handler changes the
    /// bound selection, and the box shows it through its binding.
    /// </summary>
    public class DeceptiveCheckBox : CheckBox
    {
        protected override void OnToggle()
        {
        }
    }
}

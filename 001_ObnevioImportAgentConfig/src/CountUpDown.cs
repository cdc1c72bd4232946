using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Up-down box for the document count on the options dialog; its Text is read and written as
    /// the stored count.
    /// </summary>
    public class CountUpDown : NumericUpDown
    {
    }
}

/*
 * Line-removal processor for horizontal or vertical lines, with fixed minimum length, maximum
 * thickness, gap, cleanup and reconstruction values.
 */
using Microsoft.Win32;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    public class IALineRemoval : IABPProcessWrapper
    {
        public IALineRemoval(bool horizon)
            : base("BPPageFixClient91.LineRemoval.1")
        {
            SetProperty("ORIENTATION", horizon ? "HORIZONTAL" : "VERTICAL");
            SetProperty("MINLENGTH", (int)150);
            SetProperty("MAXTHICKNESS", (int)20);
            SetProperty("MAXGAP", (int)1);
            SetProperty("CLEANUP", (int)2);
            SetProperty("RECONSTRUCTION", (int)20);
        }
    }
}

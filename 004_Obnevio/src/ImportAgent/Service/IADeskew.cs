/*
 * Deskew processor set to detect skew by angle.
 */
using Microsoft.Win32;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    public class IADeskew : IABPProcessWrapper
    {
        public IADeskew()
            : base("BPPageFixClient91.Deskew.1")
        {
            this.SetProperty("DetectionType", "Angle");
        }
    }
}

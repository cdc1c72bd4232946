/*
 * Despeckle processor with character preservation turned on and a speck size given in pixels.
 */
using Microsoft.Win32;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    public class IADespeckle : IABPProcessWrapper
    {
        public IADespeckle(int sizeInPixel)
            : base("BPPageFixClient91.Despeckle.1")
        {
            this.SetProperty("CHARPRESERVE", (bool)true);
            this.SetProperty("SIZE", sizeInPixel);
        }
    }
}

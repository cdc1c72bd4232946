/*
 * Rotation processor that turns the page by the given angle.
 */
using Microsoft.Win32;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    public class IARotate : IABPProcessWrapper
    {
        public IARotate(int angle)
            : base("BPPageFixClient91.Rotate.1")
        {
            this.SetProperty("RotationAngle", angle);
        }
    }
}

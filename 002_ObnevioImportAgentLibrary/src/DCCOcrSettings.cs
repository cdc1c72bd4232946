namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// OCR and image clean-up options, for the local engine or the distributed processing server.
    /// The defaults are those LoadSettings falls back to.
    /// </summary>
    public class DCCOcrSettings
    {
        public string Ocr_Language = "English";
        public bool Ocr_Decolumnize = true;
        public int Ocr_Optimization = 1;
        public bool Ocr_PerformImageEnhancement;
        /// <summary>
        /// 0 orients automatically; 1 to 3 rotate by 90, 180 or 270 degrees.
        /// </summary>
        public int Ocr_RotationType;
        public bool Ocr_RotateImage;
        public bool Ocr_Deskew = true;
        public bool Ocr_Despeckle = true;
        public int Ocr_SpeckleSize = 2;
        public bool Ocr_HorizLineRemoval = true;
        public bool Ocr_VertLineRemoval = true;
        public int Ocr_LineRemovalCharProtection;
        public bool ImportModifiedImage;
        public string SchedulerName = "";
        public int PortNumber = 8108;

        /// <summary>
        /// True when the image is to be rotated, automatically or by a fixed amount.
        /// </summary>
        public bool CleanupRotateImage()
        {
            return Ocr_RotateImage;
        }

        public bool IsAutomaticallyRotate()
        {
            return Ocr_RotateImage && Ocr_RotationType == 0;
        }

        /// <summary>
        /// The fixed rotation in degrees, or 0 when none is set.
        /// </summary>
        public int GetRotateAmountInDegree()
        {
            return Ocr_RotateImage && Ocr_RotationType > 0 ? ((Ocr_RotationType - 1) % 3 + 1) * 90 : 0;
        }
    }
}

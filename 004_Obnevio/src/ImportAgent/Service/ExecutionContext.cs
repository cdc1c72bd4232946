/*
 * Runs OCR and image cleanup for the import worker threads. OcrImage maps a rotation angle to the
 * engine's orientation code and runs the OCR engine asynchronously into fresh .txt and .loc paths
 * derived from temp-file names. It waits up to 300 seconds; on success the caller owns the
 * returned files, and on any failure they are deleted. CleanUpImage runs one cleanup at a time
 * across all threads through a static lock, builds an ImageCleanupEngine from the OCR settings and
 * returns its location transform. The COM wrappers in this namespace also use CLSIDFromProgID to
 * turn ProgIDs into class IDs.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Obnevio.ImportAgent.Service
{
    public class ExecutionContext : IDisposable
    {
        static readonly object _lockObj = new object();
        /// <summary>
        /// Static, so cleanup runs one at a time across every ExecutionContext instance, not just
        /// within one worker thread.
        /// </summary>
        static readonly object _cleanupLock = new object();
        ISettingProvider _settingProvider;

        /// <summary>
        /// The HRESULT is returned as the result; a failed HRESULT is returned rather than thrown.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);


        public ExecutionContext(ISettingProvider settingProvider)
        {
            _settingProvider = settingProvider;
        }

        public void OcrImage(string language, bool decolumnize, bool autoOrient, 
            int orientation, int optimization, string imageFile, out string textFile, out string locationFile)
        {
            LfOmniOcrEngine ocrEngine = null;
            textFile = null;
            locationFile = null;
            string tempTextFile = null;
            string tempLocationFile = null;

            try
            {
                // The temp files only reserve unique names. The outputs reuse each base name with
                // a different extension, and the reserved files themselves are removed in the
                // finally block.
                tempTextFile = LongPath.GetTempFileName();
                tempLocationFile = LongPath.GetTempFileName();
                textFile = Path.ChangeExtension(tempTextFile, ".txt");
                locationFile = Path.ChangeExtension(tempLocationFile, ".loc");

                // A code is computed only when auto-orient is off; otherwise 0 is passed. Angles
                // map to reversed codes: 90 gives 3, 180 gives 2 and 270 gives 1. 450 % 360 = 90
                // also gives 3, while negative angles or angles that aren't multiples of 90 fall
                // to 0.
                int dccOrientation = 0;
                if (!autoOrient)
                {
                    switch (orientation % 360)
                    {
                        case 90:
                            dccOrientation = 3;
                            break;
                        case 180:
                            dccOrientation = 2;
                            break;
                        case 270:
                            dccOrientation = 1;
                            break;
                        default:
                            dccOrientation = 0;
                            break;
                    }
                }

                ocrEngine = new LfOmniOcrEngine();
                ocrEngine.SetOcrEngineOptions(autoOrient, dccOrientation, decolumnize, optimization, language);
                Task t = ocrEngine.OcrImageAsync(imageFile, textFile, locationFile);
                {
                    // Waits at most 300 s. On timeout the engine is disposed once the OCR task ends.
                    if (!t.Wait(300 * 1000))
                    {
                        // The engine can't be disposed while the OCR task still uses it. Ownership
                        // moves to a continuation that disposes it when the task ends, and the
                        // local is nulled so the finally block leaves it alone.
                        LfOmniOcrEngine runningEngine = ocrEngine;
                        ocrEngine = null;
                        t.ContinueWith(_ => runningEngine.Dispose());
                        throw new TimeoutException();
                    }
                    t.Dispose();
                }
            }
            catch
            {
                // On any failure, including a timeout, the output paths are deleted before
                // rethrowing. DeleteTempFile swallows any error from the delete.
                DeleteTempFile(textFile);
                DeleteTempFile(locationFile);
                throw;
            }
            finally
            {
                if (ocrEngine != null)
                {
                    ocrEngine.Dispose();
                    ocrEngine = null;
                }

                // The reserved temp names are removed in every case; only the .txt and .loc
                // outputs remain after a successful call.
                DeleteTempFile(tempTextFile);
                DeleteTempFile(tempLocationFile);
            }
        }

        public void OcrImage(DCCOcrSettings dccOcrSettings, string imageFile, out string textFile, out string locationFile)
        {
            _settingProvider.GetSettings();
            // Orientation 0 is passed because the angle is ignored when automatic rotation is on.
            // The stored optimization value is increased by one before it reaches the engine.
            OcrImage(dccOcrSettings.Ocr_Language, dccOcrSettings.Ocr_Decolumnize,
                                dccOcrSettings.IsAutomaticallyRotate(),
                                0,
                                dccOcrSettings.Ocr_Optimization + 1,
                                imageFile,
                                out textFile,
                                out locationFile);
        }

        public ILocationTransform CleanUpImage(DCCOcrSettings dccOcrSettings, string inputImagePath, string outputImagePath)
        {
            lock (_cleanupLock)
            {
                BPDllImporter.Import();

                using (ImageCleanupEngine engine = new ImageCleanupEngine(dccOcrSettings))
                {
                    ILocationTransform locationTransform = engine.CleanupImage(inputImagePath, outputImagePath);
                    GC.Collect();
                    return locationTransform;
                }
            }
        }

        /// <summary>
        /// Best-effort delete: any exception is swallowed so cleanup never replaces the error being
        /// rethrown.
        /// </summary>
        private void DeleteTempFile(string path)
        {
            try
            {
                LongFile.Delete(path);
            }
            catch
            { }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}

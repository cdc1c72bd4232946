/*
 * Builds the chain of COM cleanup processors that the OCR settings ask for and runs it over one
 * image. The constructor adds processors in a fixed order: rotate, deskew, horizontal then
 * vertical line removal, despeckle. If creating one fails, those already created are disposed.
 * CleanupImage copies the input to the output path and builds a location transform when the image
 * is rotated but the unmodified image is imported. It then applies every processor to the copy in
 * place and saves it. Errors from each step are collected and thrown together at the end, so one
 * failing processor doesn't stop the rest.
 */
using Obnevio.ImportAgent.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace Obnevio.ImportAgent.Service
{
    public class ImageCleanupEngine : IDisposable
    {
        List<IABPProcessWrapper> _bpProcesses = new List<IABPProcessWrapper>();
        DCCOcrSettings _settings;

        public ImageCleanupEngine(DCCOcrSettings settings)
        {
            _settings = settings;      
            
            // Read here to decide whether a rotate step is added; CleanupImage reads it again for
            // the transform.
            int angle = settings.GetRotateAmountInDegree();
            try
            {
                if (angle != 0)
                {
                    IARotate rotate = new IARotate(angle);
                    _bpProcesses.Add(rotate);
                    GC.Collect();
                }

                if (settings.Ocr_Deskew)
                {
                    IADeskew deskew = new IADeskew();
                    _bpProcesses.Add(deskew);
                    GC.Collect();
                }

                if (settings.Ocr_HorizLineRemoval)
                {
                    IALineRemoval lineRemoval = new IALineRemoval(true);
                    _bpProcesses.Add(lineRemoval);
                    GC.Collect();
                }

                if (settings.Ocr_VertLineRemoval)
                {
                    IALineRemoval lineRemoval = new IALineRemoval(false);
                    _bpProcesses.Add(lineRemoval);
                    GC.Collect();
                }

                if (settings.Ocr_Despeckle)
                {
                    IADespeckle despeckle = new IADespeckle(settings.Ocr_SpeckleSize);
                    _bpProcesses.Add(despeckle);
                    GC.Collect();
                }
            }
            catch
            {
                // Disposes the processors already created so a partial chain does not keep COM
                // objects alive.
                CleanProcessList();
                throw;
            }
        }

        public ILocationTransform CleanupImage(string inputImagePath, string outputImagePath)
        {
            // Processing happens in place on the output file; when both paths are equal, the input
            // file itself is modified.
            if (inputImagePath != outputImagePath)
            {
                LongFile.Copy(inputImagePath, outputImagePath, true);
            }
            StringBuilder errorMsg = new StringBuilder(128);
            ILocationTransform locationTransform = null;

            if (_settings.CleanupRotateImage())
            {
                try
                {
                    int angle = _settings.GetRotateAmountInDegree();
                    // Built only when rotating while the unmodified image is imported. It uses the
                    // image's width and height read before any processor runs.
                    if (angle != 0 && !_settings.ImportModifiedImage)
                    {
                        using (FileStream imageFile = LongFile.OpenRead(outputImagePath))
                        using (Imaging.LfiWriteableBitmap image = new Imaging.LfiWriteableBitmap(imageFile))
                        {
                            locationTransform = new LocationTransformation(image.PixelWidth, image.PixelHeight, angle);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A transform error is recorded and processing continues.
                    errorMsg.AppendLine(ex.Message);
                }
            }

            // With no processors the file is only copied. Null is returned unless the transform
            // step recorded an error, in which case that error is thrown.
            if (_bpProcesses.Count == 0)
            {
                if (errorMsg.Length > 0)
                {
                    throw new Exception(errorMsg.ToString());
                }
                else
                {
                    return null;
                }
            }

            using (IABPPageWrapper page = new IABPPageWrapper(outputImagePath))
            {
                foreach (IABPProcessWrapper process in _bpProcesses)
                {
                    try
                    {
                        process.Process(page);
                    }
                    catch (Exception ex)
                    {
                        // A processor's failure is recorded, and the remaining processors still
                        // run on the page.
                        errorMsg.AppendLine(ex.Message);
                    }
                }

                try
                {
                    // The image is saved even if a processor failed, so any partial cleanup is
                    // kept in the output file.
                    page.BPImageFile.BPImageFile.SaveImage();
                }
                catch (Exception ex)
                {
                    errorMsg.AppendLine(ex.Message);
                }
            }

            if (errorMsg.Length > 0)
            {
                // All collected messages are thrown as one exception, one per line, and the
                // location transform is not returned.
                throw new Exception(errorMsg.ToString());
            }

            return locationTransform;
        }

        protected virtual void CleanProcessList()
        {
            if (_bpProcesses != null)
            {
                foreach (IABPProcessWrapper process in _bpProcesses)
                {
                    process.Dispose();
                }
                _bpProcesses.Clear();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            CleanProcessList();
        }

        #endregion
    }
}

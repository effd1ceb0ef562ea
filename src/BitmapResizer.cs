/*
 * Runs image work for a batch-add form on a background thread, either making one thumbnail per
 * listed file or shrinking oversized images into new JPEG files. Each constructor stores the form,
 * the file list, a target size and one callback, and sets the other callback to null; which one is
 * null decides the branch the thread runs. Start launches the thread, and results return to the
 * form's thread through Invoke. For thumbnails that happens once per file, and for resizing once
 * at the end with a collection. The static helpers decode each file with the OpenNETCF imaging
 * factory and return null for pixel formats they do not accept.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

namespace SkyBook
{
    public class BitmapResizer
    {
        private BatchAddForm parentForm;

        private ResizeBitmapCallbackDelegate resizeCallback;
        private GetThumbnailCallbackDelegate thumbCallback;
        private ArrayList jpgFiles;
        private System.Drawing.Size tnSize;
        /// <summary>
        /// Created in the constructor but started only by Start; a Thread can be started once, so
        /// each instance runs a single batch.
        /// </summary>
        private Thread t = null;

        public BitmapResizer(BatchAddForm inParentForm, ArrayList al, System.Drawing.Size s, ResizeBitmapCallbackDelegate rbc)
        {
            parentForm = inParentForm;
            jpgFiles = al;
            tnSize = s;
            resizeCallback = rbc;
            thumbCallback = null;

            t = new Thread(new ThreadStart(ResizeBitmapThreadStart));
            t.IsBackground = true;
        }

        public BitmapResizer(BatchAddForm inParentForm, ArrayList al, System.Drawing.Size s, GetThumbnailCallbackDelegate gtc)
        {
            parentForm = inParentForm;
            jpgFiles = al;
            tnSize = s;
            thumbCallback = gtc;
            resizeCallback = null;

            t = new Thread(new ThreadStart(ResizeBitmapThreadStart));
            t.IsBackground = true;
        }

        public void Start()
        {
            t.Start();
        }
        public void Stop()
        {
            // If the thread is aborted before the resize loop finishes, the resize callback is
            // never invoked.
            t.Abort();
        }

        private void ResizeBitmapThreadStart()
        {
            Bitmap tn;
            int n;
            FileInfo fi;

            // Thumbnail mode is chosen whenever a thumbnail callback was supplied; otherwise the
            // resize path runs.
            if (thumbCallback != null)
            {
                n = 0;
                foreach (Object o in jpgFiles)
                {
                    // Every list element must be a FileInfo; anything else throws
                    // InvalidCastException on the worker thread.
                    fi = (FileInfo)o;
                    tn = CreateThumbnail(fi.FullName, tnSize);
                    // Invoke blocks until the form has handled the call. It passes the file's
                    // position in the list and the thumbnail, which is null for an unsupported
                    // format.
                    parentForm.Invoke(thumbCallback, new object[] { n, tn });
                    n++;
                }
            }
            else
            {
                Collection<FileInfo> newAdded = new Collection<FileInfo>();
                FileInfo result;

                foreach (Object o in jpgFiles)
                {
                    fi = (FileInfo)o;
                    result = ResizeBitmap(fi.FullName, tnSize);
                    // A null result keeps the original file. That covers an unsupported format, a
                    // failed resize or an image already small enough. newAdded therefore holds one
                    // entry per input, in input order.
                    if (result == null)
                    {
                        newAdded.Add(fi);
                    }
                    else
                    {
                        newAdded.Add(result);
                    }
                }

                parentForm.Invoke(resizeCallback, new object[] { newAdded });
            }

        }


        public static Bitmap CreateThumbnail(string path, Size size)
        {
            OpenNETCF.Drawing.Imaging.IImage image;
            OpenNETCF.Drawing.Imaging.IBitmapImage thumb;
            
            OpenNETCF.Drawing.Imaging.ImagingFactoryClass factory = new OpenNETCF.Drawing.Imaging.ImagingFactoryClass();
            factory.CreateImageFromStream(new OpenNETCF.Drawing.Imaging.StreamOnFile(path), out image);

            OpenNETCF.Drawing.Imaging.ImageInfo ii;
            image.GetImageInfo(out ii);

            // Only 16-bit RGB555/RGB565, 24-bit RGB and 32-bit RGB are accepted; any other format
            // gives null.
            if (ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format16bppRGB555 &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format16bppRGB565 &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format24bppRGB &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format32bppRGB)
            {
                return null;
            }

            // Scales to exactly the requested size, so the aspect ratio is not kept.
            factory.CreateBitmapFromImage(image, (uint)size.Width, (uint)size.Height, ii.PixelFormat, OpenNETCF.Drawing.Imaging.InterpolationHint.Default, out thumb);
            return OpenNETCF.Drawing.Imaging.ImageUtils.IBitmapImageToBitmap(thumb);
        }

        public static FileInfo ResizeBitmap(string path, Size size)
        {
            OpenNETCF.Drawing.Imaging.IImage image;
            OpenNETCF.Drawing.Imaging.IBitmapImage resized;

            OpenNETCF.Drawing.Imaging.ImagingFactoryClass factory = new OpenNETCF.Drawing.Imaging.ImagingFactoryClass();
            factory.CreateImageFromStream(new OpenNETCF.Drawing.Imaging.StreamOnFile(path), out image);

            OpenNETCF.Drawing.Imaging.ImageInfo ii;
            image.GetImageInfo(out ii);

            if (ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format16bppRGB555 &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format16bppRGB565 &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format24bppRGB &&
                ii.PixelFormat != OpenNETCF.Drawing.Imaging.PixelFormat.Format32bppRGB)
            {
                return null;
            }

            // Allows a 20% margin: with a 100x100 target, only images wider or taller than 120 are
            // resized, so a 110x115 image returns null and stays as it is.
            if (ii.Width > (int)(size.Width * 1.2) || ii.Height > (int)(size.Height * 1.2))
            {

                //resize the image but keep the appect ratio
                float tnAspect = (float)ii.Width / ii.Height; //keep the aspect ratio 

                try
                {
                    // The longer side is fitted to the target. A 200x100 image gives aspect 2 and
                    // a 100x50 result. A 100x300 image gives aspect 0.333 and, after the uint cast
                    // truncates, a 33x100 result.
                    if (tnAspect > 1)
                    {
                        factory.CreateBitmapFromImage(image, (uint)size.Width, (uint)(size.Width / tnAspect), ii.PixelFormat, OpenNETCF.Drawing.Imaging.InterpolationHint.Default, out resized);
                    }
                    else
                    {
                        factory.CreateBitmapFromImage(image, (uint)(tnAspect * size.Height), (uint)size.Height, ii.PixelFormat, OpenNETCF.Drawing.Imaging.InterpolationHint.Default, out resized);
                    }
                }
                catch
                {
                    return null;
                }

                // The suffix is appended to the full name, so photo.jpg is saved as photo.jpg.jpg
                // next to the original.
                string newPath = path + ".jpg";
                using (Bitmap saved = OpenNETCF.Drawing.Imaging.ImageUtils.IBitmapImageToBitmap(resized))
                {
                    saved.Save(newPath, ImageFormat.Jpeg);
                }
                return new FileInfo(newPath);
            }
            else
            {
                return null;
            }
        }
    }
}

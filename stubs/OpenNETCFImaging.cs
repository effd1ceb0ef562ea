// Stand-in for OpenNETCF's imaging API (OpenNETCF.Drawing.Imaging, a wrapper of Windows CE's imaging
// library), doing the work on System.Drawing, with only the members that BitmapResizer calls.
using System.Drawing;
using System.IO;

namespace OpenNETCF.Drawing.Imaging
{
    /// <summary>
    /// System.Drawing's values, so that an image's format maps over by a cast; any other format
    /// keeps its own value, which is none of these.
    /// </summary>
    public enum PixelFormat
    {
        Format16bppRGB555 = System.Drawing.Imaging.PixelFormat.Format16bppRgb555,
        Format16bppRGB565 = System.Drawing.Imaging.PixelFormat.Format16bppRgb565,
        Format24bppRGB = System.Drawing.Imaging.PixelFormat.Format24bppRgb,
        Format32bppRGB = System.Drawing.Imaging.PixelFormat.Format32bppRgb
    }

    public enum InterpolationHint
    {
        Default
    }

    public struct ImageInfo
    {
        public int Width;
        public int Height;
        public PixelFormat PixelFormat;
    }

    public interface IImage
    {
        void GetImageInfo(out ImageInfo info);
    }

    public interface IBitmapImage
    {
    }

    /// <summary>The file's bytes, read whole so that the file is not left locked.</summary>
    public class StreamOnFile : MemoryStream
    {
        public StreamOnFile(string path) : base(File.ReadAllBytes(path))
        {
        }
    }

    class BitmapImage : IImage, IBitmapImage
    {
        public Bitmap Bitmap;

        public BitmapImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void GetImageInfo(out ImageInfo info)
        {
            info = new ImageInfo { Width = Bitmap.Width, Height = Bitmap.Height, PixelFormat = (PixelFormat)Bitmap.PixelFormat };
        }
    }

    public class ImagingFactoryClass
    {
        public void CreateImageFromStream(StreamOnFile stream, out IImage image)
        {
            image = new BitmapImage(new Bitmap(stream));
        }

        public void CreateBitmapFromImage(IImage image, uint width, uint height, PixelFormat format, InterpolationHint hint, out IBitmapImage bitmap)
        {
            using (Bitmap scaled = new Bitmap(((BitmapImage)image).Bitmap, (int)width, (int)height))
            {
                bitmap = new BitmapImage(scaled.Clone(new Rectangle(0, 0, (int)width, (int)height), (System.Drawing.Imaging.PixelFormat)format));
            }
        }
    }

    public static class ImageUtils
    {
        public static Bitmap IBitmapImageToBitmap(IBitmapImage image)
        {
            return ((BitmapImage)image).Bitmap;
        }
    }
}

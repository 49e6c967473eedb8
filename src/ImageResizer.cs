/*
 * Static helpers for WPF bitmaps that decode a stream's first frame, scale a frame to exact pixel
 * dimensions and encode a frame as PNG bytes.
 */
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Media;


namespace _3D_Picture_Viewer
{
    class ImageResizer
    {
        public static BitmapFrame FastResize(BitmapFrame bfPhoto, int nWidth, int nHeight)
        {
            // The double casts avoid integer division, and separate X and Y factors give exactly
            // nWidth by nHeight without keeping aspect ratio, so 4000×3000 to 400×400 scales by
            // 0.1 and 0.133.
            TransformedBitmap tbBitmap = new TransformedBitmap(bfPhoto, new ScaleTransform((double)nWidth / bfPhoto.PixelWidth, (double)nHeight / bfPhoto.PixelHeight, 0, 0));
            return BitmapFrame.Create(tbBitmap);
        }

        public static byte[] ToByteArray(BitmapFrame bfResize)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                PngBitmapEncoder pbeEnc = new PngBitmapEncoder();
                pbeEnc.Frames.Add(bfResize);
                pbeEnc.Save(ms);
                return (ms.ToArray());
            }
        }

        public static BitmapFrame ReadBitmapFrame(Stream streamPhoto)
        {
            // With BitmapCacheOption.None, pixels are read from the stream on demand, so it must
            // stay open.
            BitmapDecoder bdDecode = BitmapDecoder.Create(streamPhoto, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            return bdDecode.Frames[0];
        }
    }
}

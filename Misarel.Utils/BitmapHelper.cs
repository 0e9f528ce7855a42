/*
 * Converts images between streams, byte arrays, GDI+ Image and WPF BitmapSource by encoding to or
 * decoding from a MemoryStream. Null input gives null, and the decode and thumbnail paths also
 * turn any failure into null. Decoded results are copied into frozen WriteableBitmaps, so they no
 * longer depend on the stream and can be read from other threads.
 */
namespace Misarel.Utils
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;
    using DRAWING = System.Drawing;
    using MEDIA = System.Windows.Media;
    using IMAGING = System.Windows.Media.Imaging;

    public static class BitmapHelper
    {
        public static byte[] ToBytes(this Stream stream)
        {
            // Non-seekable streams are read from their current position, to their end.
            if (stream.CanSeek) stream.Position = 0;
            // The input stream is disposed here, so callers cannot use it after this call.
            using (stream)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static Image ToImage(this byte[] byteArray)
        {
            if (byteArray == null) return null;
            // The stream is left open: GDI+ Bitmap needs it for as long as the image is used.
            return new Bitmap(new MemoryStream(byteArray));
        }

        public static byte[] ToByteArrayJpeg(this BitmapSource bitmapSource)
        {
            if (bitmapSource == null) return null;
            var encoder = new JpegBitmapEncoder();
            using (MemoryStream stream = new MemoryStream())
            {
                // Saves the whole source as one JPEG frame with the encoder's default settings.
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// new Uri needs an absolute path or URI, and a relative path throws here, outside any
        /// catch.
        /// </summary>
        public static BitmapSource GetTrumbnail(string path, int size)
        {
            BitmapSource source = new BitmapImage(new Uri(path)) { CacheOption = BitmapCacheOption.Default };
            return source.GetTrumbnail(size);
        }

        public static BitmapSource GetTrumbnail(this BitmapSource source, int size)
        {
            if (source == null) return null;
            try
            {
                // The scale makes the longer side equal size and keeps the aspect ratio: a
                // 1200x800 source with size 300 gives max 1200, scale 0.25 and a 300x200 result.
                var max = Math.Max(source.PixelHeight, source.PixelWidth);
                // An image already small enough is returned as the same instance, not a copy.
                if (max <= size) return source;
                var scale = (double)size / max;
                return new WriteableBitmap(new TransformedBitmap(source, new MEDIA.ScaleTransform(scale, scale)));
            }
            catch { return null; }
        }

        public static BitmapSource ToBitmapSourceJpeg(this byte[] byteArray)
        {
            if (byteArray == null || !byteArray.Any()) return null;
            try
            {
                using (var ms = new MemoryStream(byteArray))
                {
                    // With DelayCreation the frame is decoded only when the WriteableBitmap copies
                    // it, so the copy must happen before the using block closes the stream.
                    var source = new JpegBitmapDecoder(ms, BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
                    // Single throws unless there is exactly one frame, and the catch turns that
                    // into null.
                    var writeable = new WriteableBitmap(source.Frames.Single());
                    writeable.Freeze();
                    return writeable;
                }
            }
            catch
            {
                return null;
            }
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(
            this Image bitmap,
            ImageFormat useFormat = null)
        {
            if (bitmap == null) return null;
            if (useFormat == null) useFormat = DRAWING.Imaging.ImageFormat.Png;
            try
            {
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, useFormat);
                    // Save leaves the position at the end, so without rewinding the decoder would
                    // find no data.
                    ms.Seek(0, SeekOrigin.Begin);
                    // Create picks the decoder from the encoded bytes rather than from useFormat.
                    var framesDecorer = IMAGING.BitmapDecoder.Create(
                        ms,
                        BitmapCreateOptions.DelayCreation,
                        BitmapCacheOption.Default);
                    var source = new WriteableBitmap(framesDecorer.Frames.Single());
                    source.Freeze();
                    return source;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

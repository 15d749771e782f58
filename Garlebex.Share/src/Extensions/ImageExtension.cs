/*
 * Extension methods over System.Drawing images for cropping, resizing with or without an
 * aspect-ratio crop, saving with a quality setting, converting to bytes or Base64, per-pixel
 * filters and timed fade drawing. The pointer-based filters lock the bitmap as 24bpp and walk a
 * byte pointer three bytes per pixel, adding Stride minus Width*3 at each row end to skip padding.
 * Brightness, Invert, Contrast, BackAndWhite and KiMosaic change the bitmap they are given; the
 * other filters build a clone or a new bitmap, which the caller owns. Several filters catch
 * exceptions, show a message box and return null, so callers must check for null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Garlebex.Share.Extensions
{
    /// <summary>
    /// 图像处理静态类
    /// </summary>
    public static class ImageExtension
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Image Crop(this Image image, Rectangle rect)
        {
            // The new bitmap has rect's size, and the region rect of the source is drawn onto all
            // of it at one-to-one pixel scale. Parts of rect lying outside the source keep the new
            // bitmap's initial pixels. The caller owns and must dispose the returned bitmap.
            Bitmap bmp = new Bitmap(rect.Width, rect.Height);
            Graphics g = Graphics.FromImage(bmp);
            try
            {
                Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
                g.DrawImage(image, r, rect, GraphicsUnit.Pixel);
            }
            finally
            {
                // Disposing in finally releases the Graphics even when DrawImage throws.
                g.Dispose();
            }
            return bmp;
        }

        static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // Searches the installed codec list for the entry whose FormatID equals the format's
            // Guid. SingleOrDefault returns null when no entry matches and throws if more than one
            // does. The result goes straight to Image.Save in the SaveAs methods.
            return ImageCodecInfo.GetImageDecoders().SingleOrDefault(c => c.FormatID == format.Guid);
        }


        /// <summary>
        /// To compute the rectangle of an Image that matches the aspect ratio of the given size.
        /// </summary>
        /// <param name="Image">Source image.</param>
        /// <param name="Width">Target width.</param>
        /// <param name="Height">Target height.</param>
        /// <returns>The crop rectangle.</returns>
        static Rectangle EnsureAspectRatio(this Image Image, int Width, int Height)
        {
            // Ratio is the target width over its height, e.g. a 200×100 target gives 2. This is
            // float division, so a Height of 0 yields an infinite or NaN ratio instead of an
            // exception.
            float Ratio = (float)Width / Height;
            // Starts from the full image size; the branches below shrink one side so the rectangle
            // has the target shape and still fits, giving the largest crop of that shape.
            float newWidth = Image.Width, newHeight = Image.Height;

            // With a landscape image and a target wider than tall, or a portrait image and a
            // target taller than wide, the height is derived from the full width. Otherwise the
            // width is derived from the full height. Either way, a side that overflows is clamped
            // to the image and the other side is recomputed from it.
            if (Image.Width >= Image.Height)
            {
                if (Width > Height)
                {
                    // Example: a 400×300 image with a 200×100 target gives 400 / 2 = 200, which
                    // fits under 300, so the crop is 400×200.
                    newHeight = Image.Width / Ratio;
                    if (newHeight > Image.Height)
                    {
                        // Example: a 400×300 image with a 500×400 target (Ratio 1.25) first gives
                        // 320 > 300, so the height becomes 300 and the width 375.
                        newHeight = Image.Height;
                        newWidth = newHeight * Ratio;
                    }
                }
                else
                {
                    // Example: a 400×300 image with a square target gives a width of 300, so the
                    // crop is 300×300.
                    newWidth = Image.Height * Ratio;
                    if (newWidth > Image.Width)
                    {
                        newWidth = Image.Width;
                        newHeight = newWidth / Ratio;
                    }
                }
            }
            else
            {
                if (Width < Height)
                {
                    newHeight = Image.Width / Ratio;
                    if (newHeight > Image.Height)
                    {
                        // Example: a 300×400 image with a 100×200 target (Ratio 0.5) first gives
                        // 300 / 0.5 = 600 > 400, so the height is clamped to 400 and the width
                        // becomes 200.
                        newHeight = Image.Height;
                        newWidth = newHeight * Ratio;
                    }
                }
                else
                {
                    newWidth = Image.Height * Ratio;
                    if (newWidth > Image.Width)
                    {
                        // Example: a 300×400 image with a square target first gives a width of 400
                        // > 300, so the crop becomes 300×300.
                        newWidth = Image.Width;
                        newHeight = newWidth / Ratio;
                    }
                }
            }

            // The crop is centred horizontally but always starts at Y = 0, so any vertical surplus
            // is cut from the bottom. Rectangle.Ceiling rounds X, Y, width and height up; e.g. the
            // 300×300 crop of a 400×300 image gets X = (400 - 300) / 2 = 50.
            return Rectangle.Ceiling(new RectangleF((Image.Width - newWidth) / 2, 0, newWidth, newHeight));
        }

        #region Save Jpeg/Gif quality
        /// <summary>
        /// To save an Image as Jpeg with Encoder Parameter set to Quality.
        /// </summary>
        /// <param name="Img">Image to be saved.</param>
        /// <param name="FileName">Complete filename to be saved.</param>
        /// <param name="Quality">1 to 100 scale, the higher the better.</param>
        public static void SaveAsJpeg(this Image Img, string FileName, long Quality)
        {
            // Quality is a long, which selects EncoderParameter's single-value long constructor,
            // the value type the Quality encoder setting takes.
            ImageCodecInfo JpegCodecInfo = GetEncoder(ImageFormat.Jpeg);
            Encoder encoder = Encoder.Quality;
            // The using blocks dispose the parameter and its collection only after Save has
            // finished writing the file.
            using (EncoderParameters encoderParameters = new EncoderParameters(1))
            {
                using (EncoderParameter encoderParameter = new EncoderParameter(encoder, Quality))
                {
                    encoderParameters.Param[0] = encoderParameter;
                    Img.Save(FileName, JpegCodecInfo, encoderParameters);
                }
            }
        }

        /// <summary>
        /// To save an Image as Gif with Encoder Parameter set to Quality.
        /// </summary>
        /// <param name="Img">Image to be saved.</param>
        /// <param name="FileName">Complete filename to be saved.</param>
        /// <param name="Quality">1 to 100 scale, the higher the better.</param>
        public static void SaveAsGif(this Image Img, string FileName, long Quality)
        {
            // Same steps as SaveAsJpeg, with the GIF codec entry found through GetEncoder.
            ImageCodecInfo GifCodecInfo = GetEncoder(ImageFormat.Gif);
            Encoder encoder = Encoder.Quality;
            using (EncoderParameters encoderParameters = new EncoderParameters(1))
            {
                using (EncoderParameter encoderParameter = new EncoderParameter(encoder, Quality))
                {
                    encoderParameters.Param[0] = encoderParameter;
                    Img.Save(FileName, GifCodecInfo, encoderParameters);
                }
            }
        }
        #endregion

        #region Resize Imgae

        /// <summary>
        /// To resize an Image.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">New image width.</param>
        /// <param name="Height">New image height.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height)
        {
            // Uses HighQualityBicubic and stretches the whole image to Width×Height, so a
            // different aspect ratio distorts it. The caller owns the returned bitmap.
            return Resize(Img, Width, Height, InterpolationMode.HighQualityBicubic);
        }

        /// <summary>
        /// To resize an Image.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">New image width.</param>
        /// <param name="Height">New image height.</param>
        /// <param name="CropRectangle">The rectangle cropped from original image.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height, out Rectangle CropRectangle)
        {
            // Unlike the overload above, this crops the source to the target aspect ratio before
            // scaling, and reports the crop it used through CropRectangle.
            return Resize(Img, Width, Height, InterpolationMode.HighQualityBicubic, out CropRectangle);
        }

        /// <summary>
        /// To resize an Image using interpolation mode.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">New image width.</param>
        /// <param name="Height">New image height.</param>
        /// <param name="InterpolationMode">Interpolation mode to be used.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height, InterpolationMode InterpolationMode)
        {
            // The new bitmap uses the Bitmap constructor's default pixel format. The whole source
            // is stretched into it with no aspect correction.
            Image newImage = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;

                //Interpolation can cause light borders around tiles.
                //Use mode none when you don't need interpolations.
                g.InterpolationMode = InterpolationMode;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                g.DrawImage(Img, 0, 0, Width, Height);
            }

            return newImage;
        }

        /// <summary>
        /// To resize an Image using a rectangle interpolation mode.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">New image width.</param>
        /// <param name="Height">New image height.</param>
        /// <param name="InterpolationMode">Interpolation mode to be used.</param>
        /// <param name="CropRectangle">The rectangle cropped from original image.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height, InterpolationMode InterpolationMode, out Rectangle CropRectangle)
        {
            // The crop from EnsureAspectRatio is computed first and then scaled to exactly
            // Width×Height, so the result keeps the source proportions. Example: a 400×300 image
            // resized to 100×100 crops (50, 0, 300, 300) and scales that region down by 3.
            CropRectangle = Img.EnsureAspectRatio(Width, Height);

            Image newImage = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;

                //Interpolation can cause light borders around tiles.
                //Use mode none when you don't need interpolations.
                g.InterpolationMode = InterpolationMode;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Only the crop rectangle of the source, measured in pixels, is drawn into the
                // full destination.
                g.DrawImage(Img, new Rectangle(0, 0, Width, Height), CropRectangle, GraphicsUnit.Pixel);
            }

            return newImage;
        }

        /// <summary>
        /// To resize an Image using a rectangle.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">Image width given by the rectangle.</param>
        /// <param name="Height">Image height given by the rectangle.</param>
        /// <param name="CR">Rectangle to be used when resizing.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height, RectangleF CR)
        {
            // A Rectangle from the CropRectangle out parameter converts implicitly to RectangleF,
            // so a crop computed by the out overloads can be passed here again.
            return Resize(Img, Width, Height, InterpolationMode.HighQualityBicubic, CR);
        }

        /// <summary>
        /// To resize an Image using a rectangle and interpolation mode.
        /// </summary>
        /// <param name="Img">Image to be resized.</param>
        /// <param name="Width">Image width given by the rectangle.</param>
        /// <param name="Height">Image height given by the rectangle.</param>
        /// <param name="InterpolationMode">Interpolation mode to be used.</param>
        /// <param name="CR">Rectangle to be used when resizing.</param>
        /// <returns>The new image.</returns>
        public static Image Resize(this Image Img, int Width, int Height, InterpolationMode InterpolationMode, RectangleF CR)
        {
            Image newImage = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // CR is read as source pixels and is not checked against the image bounds; it is
                // scaled to fill the whole Width×Height result.
                g.DrawImage(Img, new Rectangle(0, 0, Width, Height), CR, GraphicsUnit.Pixel);
            }
            return (newImage);
        }
        #endregion

        #region IMAGE FILTERING
        /// <summary>
        /// 调整图片亮度 
        /// </summary>
        /// <param name="image">源图片</param>
        /// <param name="nBrightness">亮度调整值 -255~255(负数调暗 正数调亮)</param>
        /// <returns></returns>
        public static unsafe Boolean Brightness(this Bitmap image, Int32 nBrightness)
        {
            // Out-of-range values return false before the bitmap is locked, leaving it unchanged.
            if (nBrightness < -255 || nBrightness > 255)
                return false;

            //源图象加锁
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int nVal = 0;
            // nOffset is the row padding: Stride is the byte length of a locked row, and only
            // Width*3 of those bytes hold pixels. Example: a 5-pixel row holds 15 bytes, and with
            // a 16-byte stride one padding byte is skipped after each row.
            int nOffset = data.Stride - image.Width * 3;
            int nWidth = image.Width * 3;
            // The pixels are locked as 24bpp whatever the bitmap's own format, so p walks blue,
            // green and red bytes, and UnlockBits writes the changed bytes back into the bitmap.
            Byte* p = (Byte*)(void*)data.Scan0;

            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    // The same value is added to every channel byte and clamped. Example: 250 + 10
                    // gives 260, which becomes 255; 5 - 10 gives -5, which becomes 0.
                    nVal = p[0] + nBrightness;

                    if (nVal < 0) nVal = 0;
                    if (nVal > 255) nVal = 255;

                    p[0] = (Byte)nVal;

                    ++p;
                }

                // Skips the padding so that p starts the next row at its first byte.
                p += nOffset;
            }

            image.UnlockBits(data);
            return true;
        }

        /// <summary>
        /// 图片反转
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static unsafe Boolean Invert(this Bitmap b)
        {
            //图象数据
            BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Uses the same row walk as Brightness, but each channel byte becomes 255 minus
            // itself, e.g. 200 becomes 55. Applying it twice restores the image. The bitmap is
            // changed in place, and true is always returned.
            int nOffset = data.Stride - b.Width * 3;
            int nWidth = b.Width * 3;
            Byte* p = (Byte*)(void*)data.Scan0;

            for (int y = 0; y < b.Height; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    p[0] = (Byte)(255 - p[0]);
                    ++p;
                }
                p += nOffset;
            }

            b.UnlockBits(data);
            return true;
        }

        /// <summary>
        /// 对比度处理
        /// </summary>
        /// <param name="b"></param>
        /// <param name="nContrast"></param>
        /// <returns></returns>
        public static unsafe Boolean Contrast(this Bitmap b, Int32 nContrast)
        {
            // Only -100 to 100 is accepted; other values return false and leave the bitmap
            // untouched.
            if (nContrast < -100) return false;
            if (nContrast > 100) return false;

            double pixel = 0;
            // The factor is ((100 + n) / 100) squared: n = 50 gives 2.25, n = 0 gives 1 (no
            // change), and n = -100 gives 0.
            double contrast = (100.0 + nContrast) / 100.0;
            contrast *= contrast;
            int R, G, B;

            // Lock the bitmap's bits.  
            BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int nOffset = data.Stride - b.Width * 3;
            Byte* p = (Byte*)(void*)data.Scan0;

            // Each byte is scaled to 0..1, shifted to centre on 0.5, multiplied by the factor,
            // shifted back, then clamped and truncated. Example with factor 2.25: 200 maps to
            // about 290, which is clamped to 255, and 100 maps to 65. With factor 0 every byte
            // becomes 127.
            for (int i = 0; i < b.Height; ++i) //height
            {
                for (int k = 0; k < b.Width; ++k)  //width
                {
                    // All three bytes are read before any is written, and each result is stored
                    // back at the offset it came from. Every channel therefore gets the same
                    // curve, and channel order does not change the result.
                    R = p[0];
                    G = p[1];
                    B = p[2];

                    // 红  
                    pixel = B / 255.0;
                    pixel -= 0.5;
                    pixel *= contrast;
                    pixel += 0.5;
                    pixel *= 255;
                    if (pixel < 0)
                        pixel = 0;

                    if (pixel > 255)
                        pixel = 255;

                    p[2] = (Byte)pixel;

                    // 绿  
                    pixel = G / 255.0;
                    pixel -= 0.5;
                    pixel *= contrast;
                    pixel += 0.5;
                    pixel *= 255;

                    if (pixel < 0)
                        pixel = 0;

                    if (pixel > 255)
                        pixel = 255;

                    p[1] = (Byte)pixel;

                    // 蓝  
                    pixel = R / 255.0;
                    pixel -= 0.5;
                    pixel *= contrast;
                    pixel += 0.5;
                    pixel *= 255;

                    if (pixel < 0)
                        pixel = 0;

                    if (pixel > 255)
                        pixel = 255;

                    p[0] = (Byte)pixel;

                    // Steps to the next pixel; at the row end nOffset skips the padding, as in
                    // Brightness.
                    p += 3;
                }

                p += nOffset;
            }

            b.UnlockBits(data);
            return true;
        }

        /// <summary>
        /// 将 Image 转换为字节数组
        /// </summary>
        /// <param name="image"></param>
        /// <returns>返回字节数组</returns>
        public static byte[] ToBytes(this Image image)
        {
            // Defaults to BMP; pass a format to the overload below to choose another encoding.
            return ToBytes(image, ImageFormat.Bmp);
        }

        /// <summary>
        /// 将 Image 转换为字节数组
        /// </summary>
        /// <param name="image"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this Image image, ImageFormat format)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // The image is encoded into memory, and ToArray copies out the bytes written, so
                // the returned array stays valid after the stream is disposed.
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 获图倒影缓冲图像
        /// </summary>
        /// <param name="image"></param>
        /// <param name="reflectionHeight">反射图像高度</param>
        /// <param name="alpha">透明度</param>
        /// <param name="autoOffsetThreshold"></param>
        /// <param name="offset">水平偏差</param>
        /// <returns></returns>
        public static Image GetReflectionImage(this Image image, int reflectionHeight, int alpha, int autoOffsetThreshold, out int offset)
        {
            // A null image gives a null result and an offset of 0.
            Bitmap reflection = null;
            offset = 0;

            if (image != null)
            {
                // The reflection is as wide as the image and at most as tall. Rows are taken from
                // the bottom of the image upward, so the result is a vertical mirror of the
                // image's lower part.
                reflection = new Bitmap(image.Width, Math.Min(reflectionHeight, image.Height));
                // trans starts at alpha / 255 and falls by dy before each row. Example: alpha 128
                // and reflectionHeight 5 give a start of 0.502 and a dy of 0.1255, so the rows get
                // alpha factors of 0.376, 0.251, 0.125 and 0.
                float trans = alpha / 255.0f;
                float dy = trans / (reflectionHeight - 1);

                int yh = image.Height - 1;
                int yr = image.Height - Math.Min(reflectionHeight, image.Height);

                int ry = 0;
                int offy = 0;
                Color same = Color.Empty;
                bool detectSame = true;

                // The loop runs min(reflectionHeight, Height) - 1 times, filling destination rows
                // from 0 upward. y is the source row and ry is the destination row.
                for (int y = yh; y > yr; y--)
                {
                    trans -= dy;

                    for (int x = 0; x < image.Width; x++)
                    {
                        // The cast requires the Image to be a Bitmap at run time. GetPixel and
                        // SetPixel are called once for every pixel of each row.
                        Color pixel = ((Bitmap)image).GetPixel(x, y);

                        // Counts how many bottom rows hold one uniform colour. same tracks the
                        // last pixel seen, and detection stops at the first pixel that differs
                        // from it and whose alpha exceeds autoOffsetThreshold. Pixels at or below
                        // the threshold simply replace same.
                        if (detectSame)
                        {
                            if (same != Color.Empty && pixel != same && pixel.A > autoOffsetThreshold)
                                detectSame = false;
                            else
                                same = pixel;
                        }

                        // Only alpha is scaled; the colour channels are copied. Example: alpha 255
                        // with a factor of 0.376 gives 95.
                        Color ghost = Color.FromArgb((int)(pixel.A * trans), pixel.R, pixel.G, pixel.B);

                        reflection.SetPixel(x, ry, ghost);
                    }

                    // offy counts down once for each row in which detection never stopped, so it
                    // ends at minus the number of uniform bottom rows.
                    if (detectSame)
                        offy--;

                    ++ry;
                }

                // Example: three uniform rows at the bottom give an offy of -3 and an offset of
                // -4.
                offset = offy - 1;
            }

            return reflection;
        }

        /// <summary>
        /// 将Image转换为Base64字符串
        /// </summary>
        /// <returns></returns>
        public static string ToBase64String(this Bitmap bitmap)
        {
            try
            {
                // TypeDescriptor finds the Bitmap's type converter, which serializes the image to
                // a byte array. Any failure, including a null bitmap, yields string.Empty instead
                // of an exception.
                byte[] buffer = (byte[])TypeDescriptor.GetConverter(bitmap).ConvertTo(null, CultureInfo.InvariantCulture, bitmap, typeof(byte[]));
                return Convert.ToBase64String(buffer);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 生成图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <returns></returns>
        public static Image GetThumbnailImage(this Image image, int width, int height)
        {
            // A null image, or a width or height that is not positive, returns null instead of
            // throwing.
            if (image != null && width > 0 && height > 0)
            {
                Image thumbnailImage = new Bitmap(width, height);
                Graphics graphics = Graphics.FromImage(thumbnailImage);

                try
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.Clear(Color.Transparent);
                    // The whole source is stretched to width×height with no aspect correction.
                    graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                    // Returning inside try still runs the finally block, so the Graphics is
                    // disposed while the bitmap passes to the caller.
                    return thumbnailImage;
                }
                finally
                {
                    if (graphics != null) graphics.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Image扩展方法
        /// </summary>
        /// <param name="image"></param>
        /// <param name="savePath"></param>
        /// <param name="ici"></param>
        public static void Save(this Image image, string savePath, ImageCodecInfo ici)
        {
            //设置 原图片 对象的 EncoderParameters 对象  
            EncoderParameters parameters = new EncoderParameters(1);
            // Quality is fixed at 95 for every call. The codec argument, not savePath's extension,
            // decides the file format.
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, ((long)95));
            image.Save(savePath, ici, parameters);
            parameters.Dispose();
        }

        /// <summary>
        /// 浮雕效果算法
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static unsafe Image Relief(this Image image)
        {
            try
            {
                // The work is done on a clone, so the source image keeps its pixels. It is locked
                // as 24bpp whatever its own format, to match the 3 bytes stepped per pixel.
                Bitmap tempimg = (Bitmap)image.Clone();
                Rectangle imgRect = new Rectangle(0, 0, tempimg.Width, tempimg.Height);
                BitmapData imgData = tempimg.LockBits(imgRect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                int offset = imgData.Stride - tempimg.Width * 3; //偏移值偏移值
                byte* scanOne = (byte*)imgData.Scan0.ToPointer(); //初始位置指针
                // Stops before the last row and the last column, because each pixel is compared
                // with its neighbour one row down and one column right. Those edge pixels keep
                // their values.
                for (int i = 0; i < tempimg.Height - 1; i++)  
                {
                    for (int j = 0; j < tempimg.Width - 1; j++)
                    {
                        //获取相邻两像素点
                        byte* scanTwo = (byte*)(scanOne + imgData.Stride) + 3;
                        // Each channel becomes the difference from the down-right neighbour plus
                        // 128, then clamped. Equal pixels give a flat grey of 128, while 200 over
                        // 150 gives 178. The neighbour lies in a later row that has not been
                        // rewritten yet, so the differences use original values.
                        int iTB = scanOne[0] - scanTwo[0] + 128;
                        int iTG = scanOne[1] - scanTwo[1] + 128;
                        int iTR = scanOne[2] - scanTwo[2] + 128;

                        //正常化 RGB值
                        if (iTR > 255) iTR = 255;
                        if (iTR < 0) iTR = 0;
                        if (iTG > 255) iTG = 255;
                        if (iTG < 0) iTG = 0;
                        if (iTB > 255) iTB = 255;
                        if (iTB < 0) iTB = 0;

                        scanOne[0] = (byte)iTB;
                        scanOne[1] = (byte)iTG;
                        scanOne[2] = (byte)iTR;

                        //跳过3个字节，处理下一个
                        scanOne += 3;
                    }

                    // The last pixel of the row is not processed, so it is skipped with the padding.
                    scanOne += offset + 3;
                }
                tempimg.UnlockBits(imgData);
                return tempimg;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }

        /// <summary>
        /// 底片效果算法 
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static unsafe Image Negative(this Bitmap image)
        {
            try
            {
                // A clone is inverted so the caller's bitmap is not changed. It is locked as 24bpp,
                // to match the 3 bytes stepped per pixel.
                var tempimg = (Bitmap)image.Clone();
                var imgRect = new Rectangle(0, 0, tempimg.Width, tempimg.Height);
                var imgData = tempimg.LockBits(imgRect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                int offset = imgData.Stride - tempimg.Width * 3; //初始偏移值 

                var scanOne = (byte*)imgData.Scan0; //初始位置指针

                // Every pixel, edges included, has each channel inverted, e.g. 30 becomes 225.
                // Unlike Invert, the result is a separate bitmap that the caller must dispose.
                for (int i = 0; i < tempimg.Height; i++)
                {
                    for (int j = 0; j < tempimg.Width; j++)
                    {
                        //反色
                        scanOne[0] = (byte)(255 - scanOne[0]);
                        scanOne[1] = (byte)(255 - scanOne[1]);
                        scanOne[2] = (byte)(255 - scanOne[2]);
                        scanOne += 3;
                    }

                    scanOne += offset;
                }

                tempimg.UnlockBits(imgData);
                return tempimg;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;

            }
        }

        /// <summary>
        /// 灰度化算法
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        /// 
        public static Image GrayScale(this Image image)
        {
            try
            {
                // BackAndWhite converts the clone in place, and the clone is returned. For an
                // Image that is not a Bitmap the cast throws, which leads to the message box and a
                // null result.
                var bitmap = (Bitmap)image.Clone();
                bitmap.BackAndWhite();
                return bitmap;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息提示");
                return null;
            }
        }

        /// <summary>
        /// This method changes the bitmap in place, while GrayScale calls it on a clone. It locks the
        /// bitmap as 24bpp whatever its own format, to match the 3 bytes stepped per pixel.
        /// </summary>
        public static unsafe void BackAndWhite(this Bitmap image)
        {
            // choice selects which switch case runs; it is fixed at 2, the weighted average.
            var choice = 2;
            var imgRect = new Rectangle(0, 0, image.Width, image.Height);
            var imgData = image.LockBits(imgRect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int offset = imgData.Stride - image.Width * 3; //初始偏移值 
            var scanOne = (byte*)imgData.Scan0.ToPointer(); //初始位置指针
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {

                    //取颜色通道的值
                    var r = *(scanOne + 2);
                    var g = *(scanOne + 1);
                    var b = *scanOne;
                    //此处为灰度化的三种方式，可自行选择其中之一
                    switch (choice)
                    {
                        case 0://平均值法
                            {
                                *(scanOne + 2) = *(scanOne + 1) = *scanOne =
                                    (byte)((b + g + r) / 3);
                                break;
                            }
                        case 1://最大值法、
                            {
                                *(scanOne + 2) = *(scanOne + 1) = *scanOne =
                                    Math.Max(Math.Max(b, g), r);
                                break;
                            }
                        case 2://加权平均值法
                            {
                                *(scanOne + 2) = *(scanOne + 1) = *scanOne =
                                    (byte)(0.299 * r + 0.587 * g + 0.114 * b);
                                break;
                            }
                    }
                    scanOne += 3;
                }
                scanOne += offset;
            }
            image.UnlockBits(imgData);
        }

        /// <summary>
        /// 模糊算法
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static unsafe Bitmap KiBlur(this Bitmap image)
        {

            // A null bitmap returns null without throwing.
            if (image == null)
                return null;

            //获取图片的长宽
            int width = image.Width;
            int height = image.Height;
            RGB temp;
            try
            {
                // The result is a new 24bpp bitmap, so any alpha in the source is dropped.
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                // The source is locked read-only and the result write-only as separate buffers, so
                // every average reads unblurred source pixels.
                BitmapData bmData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData imgData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                byte* psrc = (byte*)bmData.Scan0.ToPointer();
                byte* pdata = (byte*)imgData.Scan0.ToPointer();

                int stride = bmData.Stride;

                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        // Edge pixels lack a full 3×3 neighbourhood and are copied unchanged, so
                        // an image only 1 or 2 pixels wide or tall is copied whole.
                        if (x == 0 || x == width - 1||y==0||y==height-1)
                        {
                            pdata[0] = psrc[0];
                            pdata[1] = psrc[1];
                            pdata[2] = psrc[2];
                        }
                        else
                        {
                            // Neighbours are read through the RGB struct, whose byte fields match
                            // a 24bpp pixel's memory order. -stride reaches the row above, +stride
                            // the row below, and ±3 the pixel to the left or right.
                            temp = (*(RGB*)(psrc - stride - 3));

                            int R = temp.R;
                            int G =temp.G;
                            int B = temp.B;

                            temp = (*(RGB*)(psrc - stride));

                            int R1 = temp.R;
                            int G1 = temp.G;
                            int B1 = temp.B;

                            temp = (*(RGB*)(psrc - stride + 3));

                            int R2 = temp.R;
                            int G2 = temp.G;
                            int B2 = temp.B;

                            temp = (*(RGB*)(psrc - 3));

                            int R3 = temp.R;
                            int G3 = temp.G;
                            int B3 = temp.B;

                            temp = (*(RGB*)(psrc + 3));
                            int R4 = temp.R;
                            int G4 = temp.G;
                            int B4 = temp.B;

                            temp = (*(RGB*)(psrc + stride - 3));

                            int R5 = temp.R;
                            int G5 = temp.G;
                            int B5 = temp.B;

                            temp = (*(RGB*)(psrc + stride));

                            int R6 = temp.R;
                            int G6 = temp.G;
                            int B6 = temp.B;

                            temp = (*(RGB*)(psrc + stride + 3));
                            int R7 = temp.R;
                            int G7 = temp.G;
                            int B7 = temp.B;

                            temp = (*(RGB*)(psrc));
                            int R8 = temp.R;
                            int G8 = temp.G;
                            int B8 = temp.B;

                            // The nine samples, centre included, are summed for each channel and
                            // divided by 9, then truncated: e.g. a sum of 1000 gives 111.1, stored
                            // as 111.
                            float sumR = (R + R1 + R2 + R3 + R4 + R5 + R6 + R7 + R8);
                            float sumG = (G + G1 + G2 + G3 + G4 + G5 + G6 + G7 + G8);
                            float sumB = (B + B1 + B2 + B3 + B4 + B5 + B6 + B7 + B8);

                            sumR /= 9.0f;
                            sumG /= 9.0f;
                            sumB /= 9.0f;

                            pdata[0] = (byte)(sumB);
                            pdata[1] = (byte)(sumG);
                            pdata[2] = (byte)(sumR);
                        }

                        psrc += 3;
                        pdata += 3;
                    }

                    // Both bitmaps have the same width and are locked as 24bpp, so their strides
                    // are equal and the source's padding serves for both pointers.
                    psrc += (bmData.Stride - width * 3);
                    pdata += (bmData.Stride - width * 3);
                }
          
                image.UnlockBits(bmData);
                bmp.UnlockBits(imgData);
                return bmp;
            }
            catch
            {
                // Any exception returns null with no message.
                return  null;
            }
        }

        //锐化
        public static Image Sharpen(this Image image)
        {
            try
            {
                int height = image.Height;
                int width = image.Width;
                Bitmap newImage = new Bitmap(width, height);
                // The source must be a Bitmap at run time. An invalid cast is caught and gives
                // null after a message box.
                Bitmap oldImage = (Bitmap)image;
                Color pixel;
                //拉普拉斯算子
                int[] gradient = new int[9] { -1, -1, -1, -1, 9, -1, -1, -1, -1 };
                // Only interior pixels are computed. The one-pixel border of newImage is never set
                // and keeps the new bitmap's initial pixels.
                for (int x = 1; x < width - 1; x++)
                {
                    for (int y = 1; y < height - 1; y++)
                    {
                        int r = 0;
                        int g = 0;
                        int b = 0; int Index = 0;
                        //3×3的矩乘以图片矩阵
                        for (int col = -1; col <= 1; col++)
                        {
                            for (int row = -1; row <= 1; row++)
                            {
                                // The kernel is symmetric, so the order Index visits it in does
                                // not matter. The result is 9 × centre minus the 8 neighbours: a
                                // flat area of 100 stays 100, while a centre of 150 among 100s
                                // gives 1350 - 800 = 550, clamped to 255.
                                pixel = oldImage.GetPixel(x + row, y + col);
                                r += pixel.R * gradient[Index];
                                g += pixel.G * gradient[Index];
                                b += pixel.B * gradient[Index];
                                Index++;
                            }
                        }
                        r = r > 255 ? 255 : r;
                        r = r < 0 ? 0 : r;
                        g = g > 255 ? 255 : g;
                        g = g < 0 ? 0 : g;
                        b = b > 255 ? 255 : b;
                        b = b < 0 ? 0 : b;
                        // FromArgb with three values sets alpha to 255, so source transparency is
                        // lost.
                        newImage.SetPixel(x, y, Color.FromArgb(r, g, b));
                    }
                }
                return newImage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息提示");
                return null;
            }
        }


        /// <summary>
        /// 锐化
        /// </summary>
        /// <param name="b"></param>
        /// <param name="val">锐化程度</param>
        /// <returns></returns>
        public static unsafe Bitmap KiSharpen(this Bitmap b, float val)
        {
            // A null bitmap returns null without throwing.
            if (b == null)
                return null;


            int w = b.Width;
            int h = b.Height;
            try
            {

                // As in KiBlur, the output is a new 24bpp bitmap and the source is a separate
                // read-only buffer, so each pixel is computed from unsharpened neighbours.
                Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                BitmapData bmData = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData imgData = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                byte* psrc = (byte*)bmData.Scan0.ToPointer();
                byte* pdata = (byte*)imgData.Scan0.ToPointer();

                int stride = bmData.Stride;

                for (int y = 0; y < h; ++y)
                {
                    for (int x = 0; x < w; ++x)
                    {
                        // Border pixels are copied unchanged because they lack a full set of
                        // neighbours.
                        if (x == 0 || x == w - 1 || y == 0 || y == h - 1)
                        {
                            pdata[0] = psrc[0];
                            pdata[1] = psrc[1];
                            pdata[2] = psrc[2];
                        }
                        else
                        {
                            int R = (*(RGB*)(psrc - stride - 3)).R;
                            int G = (*(RGB*)(psrc - stride - 3)).G;
                            int B = (*(RGB*)(psrc - stride - 3)).B;

                            int R1 = (*(RGB*)(psrc - stride)).R;
                            int G1 = (*(RGB*)(psrc - stride)).G;
                            int B1 = (*(RGB*)(psrc - stride)).B;

                            int R2 = (*(RGB*)(psrc - stride + 3)).R;
                            int G2 = (*(RGB*)(psrc - stride + 3)).G;
                            int B2 = (*(RGB*)(psrc - stride + 3)).B;

                            int R3 = (*(RGB*)(psrc - 3)).R;
                            int G3 = (*(RGB*)(psrc - 3)).G;
                            int B3 = (*(RGB*)(psrc - 3)).B;

                            int R4 = (*(RGB*)(psrc + 3)).R;
                            int G4 = (*(RGB*)(psrc + 3)).G;
                            int B4 = (*(RGB*)(psrc + 3)).B;

                            int R5 = (*(RGB*)(psrc + stride - 3)).R;
                            int G5 = (*(RGB*)(psrc + stride - 3)).G;
                            int B5 = (*(RGB*)(psrc + stride - 3)).B;

                            int R6 = (*(RGB*)(psrc + stride)).R;
                            int G6 = (*(RGB*)(psrc + stride)).G;
                            int B6 = (*(RGB*)(psrc + stride)).B;

                            int R7 = (*(RGB*)(psrc + stride + 3)).R;
                            int G7 = (*(RGB*)(psrc + stride + 3)).G;
                            int B7 = (*(RGB*)(psrc + stride + 3)).B;

                            int R8 = (*(RGB*)(psrc)).R;
                            int G8 = (*(RGB*)(psrc)).G;
                            int B8 = (*(RGB*)(psrc)).B;

                            // For each channel, this is the difference between the centre and the
                            // mean of its 8 neighbours.
                            float sumR = R8 - (R + R1 + R2 + R3 + R4 + R5 + R6 + R7) / 8.0f;
                            float sumG = G8 - (G + G1 + G2 + G3 + G4 + G5 + G6 + G7) / 8.0f;
                            float sumB = B8 - (B + B1 + B2 + B3 + B4 + B5 + B6 + B7) / 8.0f;

                            // The difference is scaled by val and added back. Example: a centre of
                            // 150 among neighbours averaging 100, with val 0.5, gives 150 + 25 =
                            // 175. A val of 0 copies the image, and a negative val pulls pixels
                            // toward their neighbours.
                            sumR = R8 + sumR * val;
                            sumG = G8 + sumG * val;
                            sumB = B8 + sumB * val;

                            // Clamps each channel to 0..255; the byte cast below then truncates
                            // the fraction.
                            if (sumR > 0)
                            {
                                sumR = Math.Min(255, sumR);
                            }
                            else
                            {
                                sumR = Math.Max(0, sumR);
                            }

                            if (sumG > 0)
                            {
                                sumG = Math.Min(255, sumG);
                            }
                            else
                            {
                                sumG = Math.Max(0, sumG);
                            }

                            if (sumB > 0)
                            {
                                sumB = Math.Min(255, sumB);
                            }
                            else
                            {
                                sumB = Math.Max(0, sumB);
                            }

                            pdata[0] = (byte)(sumB);
                            pdata[1] = (byte)(sumG);
                            pdata[2] = (byte)(sumR);
                        }

                        psrc += 3;
                        pdata += 3;
                    }

                    // Both bitmaps share width and 24bpp format, so one padding value advances
                    // both pointers.
                    psrc += (bmData.Stride - w * 3);
                    pdata += (bmData.Stride - w * 3);
                }

                b.UnlockBits(bmData);
                bmp.UnlockBits(imgData);
                return bmp;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 颗粒效果算法
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static unsafe Image Atomization(this Image image)
        {

            try
            {
                int height = image.Height;
                int width = image.Width;
                // Works on a clone, which is locked as 24bpp and changed in place; the caller's
                // image is untouched.
                Bitmap tempImg = (Bitmap)image.Clone();
                Rectangle imgRect = new Rectangle(0, 0, tempImg.Width, tempImg.Height);
                BitmapData imgData = tempImg.LockBits(imgRect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                byte* pOne = (byte*)imgData.Scan0.ToPointer();
                // A new Random is created on each call, and its draws set every pixel's
                // displacement.
                Random ran = new Random();
                int i, j, iMid, jMid, rndR;
                // Only interior rows and columns are replaced; the outer border keeps its original
                // pixels.
                for (i = 1; i < tempImg.Height - 1; i++)  
                {
                    // Each row starts from its own first pixel; the step below moves on to column 1.
                    pOne = (byte*)imgData.Scan0.ToPointer() + i * imgData.Stride;
                    for (j = 1; j < tempImg.Width - 1; j++) 
                    {
                        pOne += 3;
                        //计算随机偏移量 iMid、jMid
                        rndR = ran.Next(123456);
                        // The same remainder, 0 to 18, is used on both axes, so each pixel is
                        // copied from a point diagonally down and to the right. Example: an rndR
                        // of 40 gives 40 % 19 = 2, so pixel (j, i) takes the colour of (j + 2, i +
                        // 2).
                        jMid = j + rndR % 19;
                        iMid = i + rndR % 19;
                        // Clamping keeps the source inside the image: near the right or bottom
                        // edge the offset shrinks to reach the last column or row.
                        if (jMid >= width) jMid = width - 1;
                        if (iMid >= height) iMid = height - 1;

                        // The source is either the pixel itself or lies in a later row or the
                        // untouched last column, so it has not been rewritten yet, and copies come
                        // from original colours.
                        byte* pOther = (byte*)(pOne + 3 * (jMid - j) + (iMid - i) * imgData.Stride);
                        pOne[0] = pOther[0];
                        pOne[1] = pOther[1];
                        pOne[2] = pOther[2];
                    }
                }
                tempImg.UnlockBits(imgData);
                return tempImg;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "信息提示");
                return null;
            }
        }

        /// <summary>
        /// 图片照亮算法
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static Image Light(this Image image)
        {
            // The cast requires a Bitmap. Unlike most filters here, this method has no try/catch,
            // so errors reach the caller.
            Bitmap tempBitmap = (Bitmap)image.Clone();
            int width = image.Width / 2;
            int height = image.Height / 2;
            Point mid = new Point(width, height);
            // The radius is the smaller half-dimension, so the lit disc fits inside the image
            // around its centre.
            int r = Math.Min(width, height);
            // Both loops stop at 1, so column 0 and row 0 are never visited.
            for (int i = image.Width - 1; i >= 1; i--)
            {
                for (int j = image.Height - 1; j >= 1; j--)
                {
                    float dist = (float)Math.Sqrt(Math.Pow(i - mid.X, 2) + Math.Pow(j - mid.Y, 2));
                    // Pixels at or beyond the radius keep their colour. An image 1 pixel wide or
                    // tall gives an r of 0, so nothing changes.
                    if (dist >= r) continue;
                    Color c = tempBitmap.GetPixel(i, j);
                    // The boost falls linearly from 220 at the centre to 0 at the rim. Example: an
                    // r of 100 and a distance of 50 give 110, so a grey of 100 becomes 210.
                    float adjusted = (220f * (1 - dist / r));
                    int red = c.R + (int)adjusted;
                    red = Math.Max(0, Math.Min(red, 255));
                    int grn = c.G + (int)adjusted;
                    grn = Math.Max(0, Math.Min(grn, 255));
                    int blu = c.B + (int)adjusted;
                    blu = Math.Max(0, Math.Min(blu, 255));
                    // Alpha is set to 255 for every pixel inside the disc.
                    Color newcolor = Color.FromArgb(255, red, grn, blu);
                    tempBitmap.SetPixel(i, j, newcolor);
                }
            }
            return tempBitmap;
        }

        /// <summary>
        /// 图片马赛克算法 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static unsafe Bitmap KiMosaic(this Bitmap image, int val)
        {
            // A null bitmap returns null without throwing.
            if (image == null)
                return null;

            int width = image.Width;
            int height = image.Height;
            int b = 0;
            int g = 0;
            int r = 0;
            // Locks and changes the given bitmap in place. The same instance is returned, not a
            // copy.
            BitmapData imgData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* scan0 = (byte*)imgData.Scan0.ToPointer();

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // val is the block size and must be at least 1, since 0 makes the modulo
                    // throw. On rows that are multiples of val, the pixel at each multiple of val
                    // is sampled, and the rest of that block row gets the sample.
                    if (i % val == 0)
                    {
                        if (j % val == 0)
                        {
                            // The sampled and written bytes use matching offsets, byte 0 back to
                            // byte 0 and so on, so the block keeps the sampled pixel's colour.
                            b = scan0[2];
                            g = scan0[1];
                            r = scan0[0];
                        }
                        else
                        {
                            scan0[0] = (byte)r;
                            scan0[1] = (byte)g;
                            scan0[2] = (byte)b;
                        }
                    }
                    else
                    {
                        // Every other row copies the row above, which is already filled, so each
                        // val×val block ends up with its top-left pixel. Example: with a val of 4,
                        // pixel (6, 5) copies row 4, where column 6 already holds the sample from
                        // (4, 4).
                        byte* p1 = (byte*)(scan0 - imgData.Stride);
                        scan0[0] = p1[0];
                        scan0[1] = p1[1];
                        scan0[2] = p1[2];
                    }

                    scan0 += 3;
                }

                scan0 += imgData.Stride - width * 3;
            }

            image.UnlockBits(imgData);
            return image;
        }

        /// <summary>
        /// 图片切割算法 
        /// </summary>
        /// <param name="b"></param>
        /// <param name="StartX"></param>
        /// <param name="StartY"></param>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        /// <returns></returns>
        public static Bitmap KiCut(this Bitmap b, int StartX, int StartY, int iWidth, int iHeight)
        {
            if (b == null)
                return null;

            int w = b.Width;
            int h = b.Height;

            // A start outside the image returns null. A region running past the right or bottom
            // edge is trimmed; e.g. a width of 100 with a StartX of 80 and an iWidth of 50 gives
            // an iWidth of 20.
            if (StartX >= w || StartY >= h)
                return null;

            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }

            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }

            try
            {
                // The result is 24bpp, so alpha is dropped. A zero or negative size makes the
                // Bitmap constructor throw, which is caught and returns null.
                Bitmap cutBitmap = new Bitmap(iWidth, iHeight, PixelFormat.Format24bppRgb);
                Graphics g = Graphics.FromImage(cutBitmap);
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);
                g.Dispose();
                return cutBitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 图片旋转方式
        /// </summary>
        /// <param name="image"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Image Rotate(this Bitmap image, RotateFlipType type)
        {
            // The clone is rotated or flipped, leaving the caller's bitmap as it was. RotateFlip
            // swaps width and height for 90 and 270 degree rotations.
            Bitmap bmp = (Bitmap)image.Clone();
            bmp.RotateFlip(type);
            return bmp;
        }


        //渐渐显示一个图片
        public static void FadeIn(this Image image, Graphics g, Point point)
        {
            try
            {
                // A clone is drawn and then disposed at the end, so the source image is not
                // touched.
                Image tempimg = (Image)image.Clone();
                int w = image.Width;
                int h = image.Height;
                ImageAttributes ia = new ImageAttributes();//创建ImageAttributes类对象
                var colorMatrix = new ColorMatrix(); //颜色矩阵

                //颜色阵
                colorMatrix.Matrix00 = 0;
                colorMatrix.Matrix01 = 0;
                colorMatrix.Matrix02 = 0;
                colorMatrix.Matrix03 = 0;
                colorMatrix.Matrix04 = 0;
                colorMatrix.Matrix10 = 0;
                colorMatrix.Matrix11 = 0;
                colorMatrix.Matrix12 = 0;
                colorMatrix.Matrix13 = 0;
                colorMatrix.Matrix14 = 0;
                colorMatrix.Matrix20 = 0;
                colorMatrix.Matrix21 = 0;
                colorMatrix.Matrix22 = 0;
                colorMatrix.Matrix23 = 0;
                colorMatrix.Matrix24 = 0;
                colorMatrix.Matrix30 = 0;
                colorMatrix.Matrix31 = 0;
                colorMatrix.Matrix32 = 0;
                colorMatrix.Matrix33 = 0;
                colorMatrix.Matrix34 = 0;
                colorMatrix.Matrix40 = 0;
                colorMatrix.Matrix41 = 0;
                colorMatrix.Matrix42 = 0;
                colorMatrix.Matrix43 = 0;
                colorMatrix.Matrix44 = 0;

                //最后一个参数为透明度，1f不透明，0f不能看到
                colorMatrix.Matrix33 = 1;

                //还有缩放系数
                colorMatrix.Matrix44 = 1;

                // The red, green, blue and alpha diagonal entries are set to i, rising from 0 in
                // steps of 0.02. That gives about 50 frames with a 50 ms pause each, blocking the
                // calling thread for roughly 2.5 seconds. Entry 44 stays at 1 as the matrix's
                // homogeneous term.
                for (var i = 0f; i < 1; i = (float)(i + 0.02))
                {
                    colorMatrix.Matrix00 = i;
                    colorMatrix.Matrix11 = i;
                    colorMatrix.Matrix22 = i;
                    colorMatrix.Matrix33 = i;
                    ia.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    // Each frame is drawn at point over the previous ones without clearing, so the
                    // partly transparent frames build up on the target.
                    g.DrawImage(tempimg, new Rectangle(point.X, point.Y, w, h),
                                                                0, 0, w, h, GraphicsUnit.Pixel, ia);
                    System.Threading.Thread.Sleep(50);
                }
                ia.Dispose();
                tempimg.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息提示");
            }
        }

        /// <summary>
        /// 渐渐隐藏一个图像,用来实现过渡效果
        /// </summary>
        /// <param name="image"></param>
        /// <param name="control"></param>
        public static void FadeOut(this Image image, Control control)
        {
            try
            {
                // Draws directly on the control's surface and clears it to grey once. Such drawing
                // is not retained, so the control's next repaint replaces it.
                Graphics g = control.CreateGraphics();
                g.Clear(Color.Gray);
                var w = image.Width;
                var h = image.Height;
                ImageAttributes ia = new ImageAttributes();
                ColorMatrix colorMatrix = new ColorMatrix();
                colorMatrix.Matrix00 = 0;
                colorMatrix.Matrix01 = 0;
                colorMatrix.Matrix02 = 0;
                colorMatrix.Matrix03 = 0;
                colorMatrix.Matrix04 = 0;
                colorMatrix.Matrix10 = 0;
                colorMatrix.Matrix11 = 0;
                colorMatrix.Matrix12 = 0;
                colorMatrix.Matrix13 = 0;
                colorMatrix.Matrix14 = 0;
                colorMatrix.Matrix20 = 0;
                colorMatrix.Matrix21 = 0;
                colorMatrix.Matrix22 = 0;
                colorMatrix.Matrix23 = 0;
                colorMatrix.Matrix24 = 0;
                colorMatrix.Matrix30 = 0;
                colorMatrix.Matrix31 = 0;
                colorMatrix.Matrix32 = 0;
                colorMatrix.Matrix33 = 0;
                colorMatrix.Matrix34 = 0;
                colorMatrix.Matrix40 = 0;
                colorMatrix.Matrix41 = 0;
                colorMatrix.Matrix42 = 0;
                colorMatrix.Matrix43 = 0;
                colorMatrix.Matrix44 = 0;
                colorMatrix.Matrix33 = 1;
                colorMatrix.Matrix44 = 1;
                // The factor falls from 1 in steps of 0.01, giving about 100 frames at 20 ms each
                // and blocking the caller for roughly 2 seconds. The frames are drawn at (0, 0)
                // over one another.
                for (float i = 1; i > 0; i = (float)(i - 0.01))
                {
                    colorMatrix.Matrix00 = i;
                    colorMatrix.Matrix11 = i;
                    colorMatrix.Matrix22 = i;
                    colorMatrix.Matrix33 = i;
                    ia.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    g.DrawImage(image, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel, ia);
                    System.Threading.Thread.Sleep(20);
                }
                ia.Dispose();
                g.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "信息提示");

            }
        }

        /// <summary>
        /// Three byte fields in B, G, R order with the default sequential layout, so the struct is
        /// 3 bytes. Casting a pointer to RGB* reads one 24bpp pixel, with blue at the lowest
        /// address.
        /// </summary>
        internal struct RGB //结构体内存排列以及结构体内嵌套结构体内存排列
        {
            public byte B;
            public byte G;
            public byte R;
        }
        #endregion
    }
}

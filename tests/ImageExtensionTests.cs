/*
 * Checks the Bitmap extension methods by filling small bitmaps with known colours and comparing
 * exact pixel values, sizes and alpha after each call. Some methods change the bitmap in place and
 * return a bool or the same bitmap, while others return a new image and leave the source as it
 * was, and the tests check which is which. A last test writes JPEG, GIF and PNG files to a temp
 * folder and round-trips the bytes and Base64 text.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Garlebex.Share.Extensions;
using Xunit;

namespace Tests
{
    public class ImageExtensionTests
    {
        /// <summary>
        /// Defaults to 24 bits per pixel, which has no alpha channel, while the negative and grey
        /// tests ask for 32-bit ARGB.
        /// </summary>
        static Bitmap Filled(int width, int height, Color color, PixelFormat format = PixelFormat.Format24bppRgb)
        {
            var bmp = new Bitmap(width, height, format);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        /// <summary>
        /// Compares only red, green and blue, so alpha never fails a check.
        /// </summary>
        static void AssertRgb(int r, int g, int b, Color c)
        {
            Assert.Equal(new[] { r, g, b }, new int[] { c.R, c.G, c.B });
        }

        [Fact]
        public void CropCutRotateAndThumbnail()
        {
            var bmp = Filled(10, 6, Color.Red);
            // The rectangle runs 2 pixels past the right edge: column 1 maps to source x 9 and is
            // red, while column 3 maps to x 11 and is left transparent.
            var crop = (Bitmap)bmp.Crop(new Rectangle(8, 0, 4, 4));
            Assert.Equal(new Size(4, 4), crop.Size);
            AssertRgb(255, 0, 0, crop.GetPixel(1, 1));
            Assert.Equal(0, crop.GetPixel(3, 1).A);

            // KiCut clips to the bitmap, so from (8,3) only 10 − 8 = 2 columns and 6 − 3 = 3 rows
            // remain. A start on the right edge or a zero width gives null.
            Assert.Equal(new Size(2, 3), bmp.KiCut(8, 3, 50, 5).Size);
            Assert.Null(bmp.KiCut(10, 0, 1, 1));
            Assert.Null(bmp.KiCut(0, 0, 0, 1));

            // Rotate returns a new bitmap with its sides swapped and leaves the source at 10 × 6.
            var rotated = bmp.Rotate(RotateFlipType.Rotate90FlipNone);
            Assert.Equal(new Size(6, 10), rotated.Size);
            Assert.Equal(new Size(10, 6), bmp.Size);

            Assert.Equal(new Size(5, 3), bmp.GetThumbnailImage(5, 3).Size);
            Assert.Null(bmp.GetThumbnailImage(0, 3));
        }

        [Fact]
        public void ResizeOverloadsAndAspectRatioCrop()
        {
            var bmp = Filled(80, 60, Color.Blue);
            Assert.Equal(new Size(20, 10), bmp.Resize(20, 10).Size);
            Assert.Equal(new Size(20, 10), bmp.Resize(20, 10, InterpolationMode.NearestNeighbor).Size);
            Assert.Equal(new Size(5, 5), bmp.Resize(5, 5, new RectangleF(0, 0, 10, 10)).Size);

            Rectangle crop;
            // A 2:1 target is wider than 80 × 60, so the full width is kept and 80 / 2 = 40 rows
            // are taken from the top, not the middle.
            var wide = bmp.Resize(40, 20, out crop);
            Assert.Equal(new Rectangle(0, 0, 80, 40), crop);
            Assert.Equal(new Size(40, 20), wide.Size);
            // For a square target the full height of 60 is kept, and the 60 columns are centred at
            // x = (80 − 60) / 2 = 10.
            bmp.Resize(20, 20, out crop);
            Assert.Equal(new Rectangle(10, 0, 60, 60), crop);
            // From 60 × 80 to a 1:2 target the full height stays, the width becomes 80 / 2 = 40,
            // and it is centred at (60 − 40) / 2 = 10.
            Filled(60, 80, Color.Blue).Resize(20, 40, InterpolationMode.Bilinear, out crop);
            Assert.Equal(new Rectangle(10, 0, 40, 80), crop);
        }

        [Fact]
        public void ReflectionFadesTheBottomRows()
        {
            var bmp = new Bitmap(4, 10);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 0, 0, 2, 6);
            }
            int offset;
            // Asks for a 5-row reflection fading from 255 to 0; the top row comes back at alpha
            // 191, and two rows lower it is 63, which is 128 less.
            var reflection = (Bitmap)bmp.GetReflectionImage(5, 255, 0, out offset);
            Assert.Equal(new Size(4, 5), reflection.Size);
            Assert.Equal(191, reflection.GetPixel(0, 0).A);
            Assert.Equal(63, reflection.GetPixel(0, 2).A);
            Assert.Equal(-5, offset);
        }

        [Fact]
        public void PointFiltersChangePixelsAsWritten()
        {
            var bmp = Filled(3, 3, Color.FromArgb(100, 150, 200));
            // Brightness adds the amount to each channel in place, so 100, 150, 200 become 110,
            // 160, 210. An amount of 256 is refused with false.
            Assert.True(bmp.Brightness(10));
            AssertRgb(110, 160, 210, bmp.GetPixel(1, 1));
            Assert.False(bmp.Brightness(256));

            // Invert subtracts each channel from 255: 255 − 110 = 145, 255 − 160 = 95 and 255 −
            // 210 = 45.
            Assert.True(bmp.Invert());
            AssertRgb(145, 95, 45, bmp.GetPixel(2, 2));

            var contrast = Filled(3, 3, Color.FromArgb(200, 100, 128));
            // Contrast 100 pushes channels away from mid-grey: 200 clips at 255, 100 drops to 17,
            // and 128 moves only to 129. An amount of 101 is out of range.
            Assert.True(contrast.Contrast(100));
            AssertRgb(255, 17, 129, contrast.GetPixel(0, 0));
            Assert.False(contrast.Contrast(101));

            var source = Filled(2, 2, Color.FromArgb(255, 0, 0), PixelFormat.Format32bppArgb);
            // Negative and GrayScale return new images, and the red source is checked as unchanged
            // after each.
            var negative = (Bitmap)source.Negative();
            AssertRgb(0, 255, 255, negative.GetPixel(1, 0));
            AssertRgb(255, 0, 0, source.GetPixel(1, 0));

            var gray = (Bitmap)source.GrayScale();
            // Pure red comes out as grey 76; BackAndWhite gives the same value but writes it into
            // the source.
            AssertRgb(76, 76, 76, gray.GetPixel(0, 1));
            AssertRgb(255, 0, 0, source.GetPixel(0, 1));
            source.BackAndWhite();
            AssertRgb(76, 76, 76, source.GetPixel(0, 1));
        }

        [Fact]
        public void NeighbourhoodFiltersChangePixelsAsWritten()
        {
            var dot = Filled(5, 5, Color.Black);
            dot.SetPixel(2, 2, Color.FromArgb(90, 90, 90));
            // Each pixel becomes the average of its 3 × 3 window, so the lone 90 spreads as 90 / 9
            // = 10 over every pixel whose window holds it, and (0,0) lies outside.
            var blur = dot.KiBlur();
            AssertRgb(10, 10, 10, blur.GetPixel(2, 2));
            AssertRgb(10, 10, 10, blur.GetPixel(1, 1));
            AssertRgb(0, 0, 0, blur.GetPixel(0, 0));

            // Amount 0.5 lifts the bright pixel to 90 × 1.5 = 135 and dark neighbours clamp at 0,
            // while amount 0 leaves 90 as it was.
            var sharp = dot.KiSharpen(0.5f);
            AssertRgb(135, 135, 135, sharp.GetPixel(2, 2));
            AssertRgb(0, 0, 0, sharp.GetPixel(1, 1));
            AssertRgb(90, 90, 90, dot.KiSharpen(0).GetPixel(2, 2));

            var laplace = (Bitmap)dot.Sharpen();
            // The edge filter saturates the lone bright pixel to white.
            AssertRgb(255, 255, 255, laplace.GetPixel(2, 2));
            AssertRgb(0, 0, 0, laplace.GetPixel(1, 1));

            // Each pixel less its lower-right neighbour, plus 128; rows of 3 pixels are padded.
            var bump = Filled(3, 3, Color.FromArgb(100, 100, 100));
            bump.SetPixel(1, 1, Color.FromArgb(150, 150, 150));
            var relief = (Bitmap)bump.Relief();
            // (0,0) gives 100 − 150 + 128 = 78, (1,0) gives 100 − 100 + 128 = 128 and (1,1) gives
            // 150 − 100 + 128 = 178, while (2,1) has no lower-right neighbour and keeps 100.
            AssertRgb(78, 78, 78, relief.GetPixel(0, 0));
            AssertRgb(128, 128, 128, relief.GetPixel(1, 0));
            AssertRgb(178, 178, 178, relief.GetPixel(1, 1));
            AssertRgb(100, 100, 100, relief.GetPixel(2, 1));

            // Grain takes each inner pixel from one below and to the right, so the top row keeps its own.
            var stripe = Filled(10, 10, Color.White);
            for (int x = 0; x < 10; x++) stripe.SetPixel(x, 0, Color.Red);
            var grain = (Bitmap)stripe.Atomization();
            // Rows 1 to 9 can only draw on white rows below them, so they stay white.
            for (int i = 0; i < 100; i++)
                Assert.Equal((i < 10 ? Color.Red : Color.White).ToArgb(), grain.GetPixel(i % 10, i / 10).ToArgb());

            var light = (Bitmap)Filled(11, 11, Color.FromArgb(10, 10, 10)).Light();
            // Light brightens around the centre: (5,5) goes from 10 to 230, while (1,1) stays
            // dark.
            AssertRgb(230, 230, 230, light.GetPixel(5, 5));
            AssertRgb(10, 10, 10, light.GetPixel(1, 1));

            var mosaic = Filled(4, 4, Color.White);
            mosaic.SetPixel(0, 0, Color.Red);
            mosaic.SetPixel(2, 2, Color.Blue);
            // KiMosaic works in place and returns the same bitmap. Each 2 × 2 block takes its
            // top-left colour, so (1,1) turns red, (3,3) turns blue and (2,0) stays white.
            Assert.Same(mosaic, mosaic.KiMosaic(2));
            AssertRgb(255, 0, 0, mosaic.GetPixel(1, 1));
            AssertRgb(0, 0, 255, mosaic.GetPixel(3, 3));
            AssertRgb(255, 255, 255, mosaic.GetPixel(2, 0));
        }

        [Fact]
        public void SavedImagesLoadAgain()
        {
            string dir = Path.Combine(Path.GetTempPath(), "share-images");
            Directory.CreateDirectory(dir);
            var bmp = Filled(8, 8, Color.Red);

            string jpeg = Path.Combine(dir, "a.jpg");
            bmp.SaveAsJpeg(jpeg, 90);
            string gif = Path.Combine(dir, "a.gif");
            bmp.SaveAsGif(gif, 90);
            string png = Path.Combine(dir, "a.png");
            // PNG is saved through the framework's own encoder, looked up by format GUID.
            bmp.Save(png, FindCodec(ImageFormat.Png));
            using (var image = Image.FromFile(jpeg)) Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            using (var image = Image.FromFile(gif)) Assert.Equal(ImageFormat.Gif, image.RawFormat);
            using (var image = Image.FromFile(png)) Assert.Equal(ImageFormat.Png, image.RawFormat);

            using (var image = Image.FromStream(new MemoryStream(bmp.ToBytes())))
                AssertRgb(255, 0, 0, ((Bitmap)image).GetPixel(4, 4));
            // ToBytes defaults to BMP, whose data starts with "BM", while PNG bytes carry "PNG" at
            // offsets 1 to 3.
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp.ToBytes(), 0, 2));
            Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(bmp.ToBytes(ImageFormat.Png), 1, 3));
            using (var image = Image.FromStream(new MemoryStream(System.Convert.FromBase64String(bmp.ToBase64String()))))
                AssertRgb(255, 0, 0, ((Bitmap)image).GetPixel(4, 4));
        }

        static ImageCodecInfo FindCodec(ImageFormat format)
        {
            foreach (var codec in ImageCodecInfo.GetImageEncoders())
                if (codec.FormatID == format.Guid) return codec;
            return null;
        }
    }
}

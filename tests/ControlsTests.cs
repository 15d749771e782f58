/*
 * Exercises two shared controls by driving them directly. ColorGrid keeps one colour per cell in a
 * row-major array, and a cell takes the selected colour when it becomes current. SpinnerControl is
 * compared frame by frame, with Paint and Pixels turning each rendering into a flat pixel array.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garlebex.Share.Controls;
using Garlebex.Share.Extensions;
using Xunit;

namespace Tests
{
    public class ControlsTests
    {
        [Fact]
        public void ColorGridKeepsTheColoursOfItsCells()
        {
            var grid = new ColorGrid { Width = 443, Height = 200 };
            grid.Init(3, 8, y => "r" + y, x => "c" + x);
            Assert.Equal(3, grid.RowCount);
            Assert.Equal(8, grid.ColumnCount);
            // The width is trimmed from 443 to 440, which gives 55 pixels to each of the 8
            // columns.
            Assert.Equal(440, grid.Width);

            var colors = Enumerable.Range(0, 24).Select(i => Color.FromArgb(i, 0, 0)).ToArray();
            grid.SetColors(colors);
            Assert.Equal(colors, grid.GetColors());

            var cells = grid.GetControls<DataGridView>().Single();
            grid.SetSelectedColor(Color.Red);
            // Making a cell current paints it with the selected colour, stored at index column +
            // row × 8.
            cells.CurrentCell = cells[2, 1];
            Assert.Equal(Color.Red, grid.GetColors()[2 + 1 * 8]);
            grid.SetSelectedColor(Color.Blue);
            cells.CurrentCell = cells[3, 1];
            // A new colour only affects cells made current after it is set, so cell (2,1) stays
            // red.
            Assert.Equal(Color.Red, grid.GetColors()[2 + 1 * 8]);
            Assert.Equal(Color.Blue, grid.GetColors()[3 + 1 * 8]);
        }

        [Fact]
        public void SpinnerTurnsWhileStartedAndStopsWhenStopped()
        {
            var spinner = new SpinnerControl { Width = 40, Height = 40 };
            Bitmap first = Paint(spinner);
            // Even before Start, the first frame has pixels much darker in red than the
            // background.
            Assert.Contains(Pixels(first), c => c.R < spinner.BackColor.R - 50);

            spinner.Start();
            ShareExtensionsTests.Pump(() => !Pixels(Paint(spinner)).SequenceEqual(Pixels(first)));
            spinner.Stop();
            Bitmap stopped = Paint(spinner);
            // The stopped frame differs from the first one, so Stop leaves the spinner where it
            // had turned to.
            Assert.NotEqual(Pixels(first), Pixels(stopped));
            // Waiting and pumping messages after Stop must leave the picture unchanged.
            System.Threading.Thread.Sleep(250);
            Application.DoEvents();
            Assert.Equal(Pixels(stopped), Pixels(Paint(spinner)));
        }

        static Bitmap Paint(Control control)
        {
            var bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        static Color[] Pixels(Bitmap bmp)
        {
            // Pixels are listed row by row, with index i at x = i % width and y = i / width.
            return Enumerable.Range(0, bmp.Width * bmp.Height).Select(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width)).ToArray();
        }
    }
}

/*
 * Shows a grid of colored cells that the user paints: selecting cells writes the current brush
 * color, set by SetSelectedColor, into their styles, and clicking a column header paints the whole
 * column. Init must run first to size the grid and store the row header texts that the custom
 * header painting reads. GetColors and SetColors move all cell colors as one row-major array.
 * Headers are drawn by hand, with the current cell's row and column headers filled in the brush
 * color.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garlebex.Share.Controls
{
    public class ColorGrid : UserControl
    {
        public ColorGrid()
        {
            // The settings below stop users from adding, deleting, reordering, resizing or
            // editing, so colors change only through the handlers and methods here.
            dataGrid = new DataGridView();
            this.Controls.Add(dataGrid);

            #region dataGrid initial mode
            dataGrid.BorderStyle = BorderStyle.None;
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.AllowUserToOrderColumns = false;
            dataGrid.AllowUserToResizeColumns = false;
            dataGrid.AllowUserToResizeRows = false;
            dataGrid.CausesValidation = false;
            dataGrid.ReadOnly = true;
            dataGrid.ShowCellErrors = false;
            dataGrid.ShowCellToolTips = false;
            dataGrid.ShowEditingIcon = false;
            dataGrid.ShowRowErrors = false;
            dataGrid.RowHeadersWidth = 40;

            // we need to takle with populating cell values manually
            dataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            //  trick from https://stackoverflow.com/questions/20153068/how-to-custom-fill-columns-in-datagridview
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;

            this.dataGrid.CellPainting += dataGrid_CellPainting;
            this.dataGrid.ColumnHeaderMouseClick += dataGrid_ColumnHeaderMouseClick;
            this.dataGrid.SelectionChanged += dataGrid_SelectionChanged;
            this.dataGrid.CellMouseDown += dataGrid_CellMouseDown;

            #endregion  dataGrid initial mode

            HeaderForceColor = Color.White;
            HeaderBackColor = Color.FromArgb(2, 27, 57);
            HeaderFont = new Font(dataGrid.RowHeadersDefaultCellStyle.Font.Name, 7f, FontStyle.Regular);
        }

        #region properties
        public Color HeaderBackColor { get { return headerBackColor; } set { headerBackColor = value; } }
        public Color HeaderForceColor { get { return headerForceColor; } set { headerForceColor = value; } }
        public Font HeaderFont { get { return headerFont; } set { headerFont = value; } }
        public int RowCount { get { return dataGrid.RowCount; } }
        public int ColumnCount { get { return dataGrid.ColumnCount; } }
        #endregion properties

        /// <summary>
        /// Both counts must be above zero, since the cell sizes divide by them. The control's Width
        /// and Height are split evenly among the cells, then trimmed of the remainder: Width 443,
        /// 40-pixel row headers and 8 columns give (443 - 40) / 8 = 50 per column and a new Width
        /// of 40 + 50 * 8 = 440. Row texts go to rows for the header painting.
        /// </summary>
        public void Init(int rowCount, int columnCount, Func<int, string> rowHeaderText, Func<int, string> columnHeaderText)
        {
            dataGrid.ColumnCount = columnCount;
            dataGrid.RowCount = rowCount;
            rows = new string[rowCount];

            int cellXSize = (this.Width - dataGrid.RowHeadersWidth) / dataGrid.ColumnCount;
            for (int x = 0; x < dataGrid.ColumnCount; x++)
            {               
                dataGrid.Columns[x].HeaderText = columnHeaderText(x);
                dataGrid.Columns[x].Width = cellXSize;
            }

            int cellYSize = (this.Height - dataGrid.ColumnHeadersHeight) / dataGrid.RowCount;
            for (int y = 0; y < dataGrid.RowCount; y++)
            {
                rows[y]= rowHeaderText(y);
                dataGrid.Rows[y].Height = cellYSize;
            }        

            this.Width = dataGrid.RowHeadersWidth + cellXSize * dataGrid.ColumnCount;
            this.Height = dataGrid.ColumnHeadersHeight + cellYSize * dataGrid.RowCount;
        }

        /// <summary>
        /// Returns a one-dimension array of just such colors: [x, y, x, y, x, y]
        /// </summary>
        /// <returns></returns>
        public Color[] GetColors()
        {
            // Row-major order, i = x + y * ColumnCount: with 3 columns, column 1 of row 2 lands at
            // 7.
            Color[] cells = new  Color[RowCount * ColumnCount];
            for (int y = 0; y < RowCount; y++)
            {
                for (int x = 0; x < ColumnCount; x++)
                {
                    int i = x + y * ColumnCount;
                    cells[i] = dataGrid[x, y].Style.BackColor;
                }
            }
            return cells;
        }

        /// <summary>
        /// Same layout as GetColors; colors needs at least RowCount * ColumnCount entries.
        /// </summary>
        public void SetColors(Color[] colors)
        {
            for (int y = 0; y < RowCount; y++)
            {
                for (int x = 0; x < ColumnCount; x++)
                {
                    int i = x + y * ColumnCount;
                    dataGrid[x, y].Style.BackColor = colors[i];
                }
            }
        }

        /// <summary>
        /// Selected cells first take the old SelectionBackColor as their own BackColor, so they
        /// keep that color after ClearSelection drops the highlight. The new color then serves as
        /// both the brush and the highlight, so a cell looks the same while selected as afterwards.
        /// </summary>
        public void SetSelectedColor(Color color)
        {
            foreach (DataGridViewTextBoxCell cell in dataGrid.SelectedCells)
            {
                cell.Style.BackColor = dataGrid.DefaultCellStyle.SelectionBackColor; 
            }
            dataGrid.ClearSelection();
            cellBackColor = color;
            dataGrid.DefaultCellStyle.SelectionBackColor = cellBackColor;
        }

        /// <summary>
        /// A mouse-down on a column header selects the top cell of that column and makes it
        /// current, so the header painting highlights that column header.
        /// </summary>
        private void dataGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex == -1 && e.ColumnIndex != -1)
            {
                dataGrid[e.ColumnIndex, 0].Selected = true;
                dataGrid.CurrentCell = dataGrid[e.ColumnIndex, 0];
            }
            // invalidate redrws all cells/headers:
            dataGrid.Invalidate();
        }

        /// <summary>
        /// Writes the brush color into each selected cell's own style, so selecting paints cells
        /// for good; deselecting does not undo it.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewTextBoxCell cell in dataGrid.SelectedCells)
            {
                cell.Style.BackColor = cellBackColor; 
            }
        }

        private void dataGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Clearing first leaves the column shown in its stored color rather than the selection
            // highlight.
            dataGrid.ClearSelection();
            for (int r = 0; r < dataGrid.RowCount; r++)
            {
                dataGrid[e.ColumnIndex, r].Style.BackColor = cellBackColor;
            }
            dataGrid.Invalidate();
        }

        void dataGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Data cells stay unhandled, so the grid draws them itself with their Style.BackColor.
            if (e.RowIndex != -1 && e.ColumnIndex != -1)
            {
                // this is a cell
                return;
            }
            else
            {
                // this is a header cell. paint it!
                using (Brush backgroundBrush = (dataGrid.CurrentCell != null && !(dataGrid.CurrentCell.RowIndex != e.RowIndex && dataGrid.CurrentCell.ColumnIndex != e.ColumnIndex)) 
                    ? new SolidBrush(cellBackColor) : new SolidBrush(HeaderBackColor))
                {
                    // The brush is the brush color when a current cell shares this header's row or
                    // column: with the current cell at column 2, row 3, column header 2 and row
                    // header 3 get it, and all others get HeaderBackColor. The corner never
                    // matches, as current cell indexes are 0 or more.
                    e.Graphics.FillRectangle(backgroundBrush, e.CellBounds);
                }

                ControlPaint.DrawBorder(e.Graphics, e.CellBounds, Color.Black, ButtonBorderStyle.Outset);

                if (e.RowIndex == -1 && e.ColumnIndex == -1)
                {
                    return;
                }
                else if (e.RowIndex == -1)
                {
                    // column header cell:
                    TextRenderer.DrawText(e.Graphics,
                    dataGrid.Columns[e.ColumnIndex].HeaderText,
                        HeaderFont, e.CellBounds, HeaderForceColor,
                        TextFormatFlags.Bottom);
                }
                else
                {
                    // Row header text comes from rows, filled by Init, not from the grid's header
                    // cells.
                    TextRenderer.DrawText(e.Graphics,
                        rows[e.RowIndex],
                        HeaderFont, e.CellBounds, HeaderForceColor,
                        TextFormatFlags.Bottom | TextFormatFlags.Right);
                }
                // Handled keeps the grid from drawing its default header over this one.
                e.Handled = true;
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ColorGrid
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "ColorGrid";
            this.ResumeLayout(false);

        }

        #endregion
        private string[] rows;
        private Color cellBackColor;
        private DataGridView dataGrid;

        private Color headerBackColor;
        private Color headerForceColor;
        private Font headerFont;
    }
}

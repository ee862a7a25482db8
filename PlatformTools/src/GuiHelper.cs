/*
 * Windows Forms helpers: pick a caption from the first open form or a fixed product name, show
 * warning or error message boxes with it, turn on double buffering, and set DataGridView fill
 * weights so chosen columns take a given share of the grid width.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace PlatformTools {
    public static class GuiHelper {
        public static Form MainForm {
            get {
                if (Application.OpenForms.Count > 0)
                    return Application.OpenForms[0];
                else return null;
            }
        }

        /// <summary>
        /// The first open form's title is used as the dialog caption; ProductName is used when no
        /// form is open.
        /// </summary>
        public static string DefaultProgramName { get { return MainForm == null ? ProductName : MainForm.Text; } }

        public static string ProductName = "Программный комплекс «Пульсар»";

        public static void EnableDoubleBuffered(Control c) {
            // Skipped in remote sessions; otherwise sets the non-public DoubleBuffered property
            // through reflection.
            if (SystemInformation.TerminalServerSession) return;
            var prop = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            prop.SetValue(c, true, null); // Turn on the DoubleBuffered property
        }

        public static void ShowDialog(string text, bool error = false) {
            MessageBox.Show(text, DefaultProgramName,
                            MessageBoxButtons.OK,
                            error ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
        }

        public static bool ShowDialogQuery(string text, bool error = false) {
            return MessageBox.Show(text, DefaultProgramName,
                                   MessageBoxButtons.YesNo,
                                   error ? MessageBoxIcon.Error : MessageBoxIcon.Warning)
                          == DialogResult.Yes;
        }

        /// <param name="dynamicColumns">{ {DGVColumn1, weight1}, {DGVColumn2, weight2}, ... }</param>
        public static void RecalculateDataGridViewColumnWidth(DataGridViewColumn mainColumn, params object[] dynamicColumns) {
            // Each weight is a boxed int read as a width in grid pixels and turned into a fill
            // weight out of 100. For a 400 pixel grid, multiplier is 4, so a weight of 100 gives
            // FillWeight 25 and the main column receives 75, but never less than 1. A zero-width
            // grid returns early.
            float multiplier = mainColumn.DataGridView.Width / 100f;
            if (multiplier <= 0)
                return;
            float dynamicTotalWeight = 0f;
            for (int i = 0; i < dynamicColumns.Length / 2; i++) {
                var column = (DataGridViewColumn)dynamicColumns[i * 2];
                var weight = (int)dynamicColumns[i * 2 + 1];
                column.FillWeight = weight / multiplier;
                dynamicTotalWeight += column.FillWeight;
            }
            mainColumn.FillWeight = Math.Max(1f, 100f - dynamicTotalWeight);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace sat_ws
{
    class Reportes
    {
        public static void ExportarExcel(DataGridView DGV)
        {
            SaveFileDialog Guardar = new SaveFileDialog();
            // The save dialog lists only files with the .xls extension.
            Guardar.Filter = "Excel (*.xls)|*.xls";                     
            if (Guardar.ShowDialog() == DialogResult.OK)
            {
                // Tab-separated text, which Excel opens as a sheet: the column headers, then one
                // line per row. The grid's empty new row is left out.
                StringBuilder Contenido = new StringBuilder();
                Contenido.AppendLine(string.Join("\t", DGV.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
                foreach (DataGridViewRow Fila in DGV.Rows.Cast<DataGridViewRow>().Where(f => !f.IsNewRow))
                {
                    Contenido.AppendLine(string.Join("\t", Fila.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value))));
                }
                File.WriteAllText(Guardar.FileName, Contenido.ToString(), Encoding.UTF8);
            }
        }
    }
}

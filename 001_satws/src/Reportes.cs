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
            Guardar.ShowDialog();        
        }
    }
}

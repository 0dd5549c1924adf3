using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace sat_ws
{
    /// <summary>
    /// Keeps the metadata of the downloaded packages as XMLMetadatos.xml next to the executable,
    /// one Metadato element per line of each .txt, its attributes named after the header's columns.
    /// </summary>
    class CargaMetadatos
    {
        public static void AgregaTxtAXML(string RutaTxt)
        {
            string RutaXMLMetadatos = Application.StartupPath + "\\" + "XMLMetadatos.xml";

            if (!File.Exists(RutaXMLMetadatos))
            {
                XDocument xNuevo = new XDocument(
                                        new XDeclaration("1.0", "utf-8", "yes"),
                                        new XElement("MetadatosDescargaMasivaSATCFDI33"));

                xNuevo.Save(RutaXMLMetadatos);
            }

            XDocument xDocument = XDocument.Load(RutaXMLMetadatos);

            // The first line is the header: Uuid~RfcEmisor~NombreEmisor~... A line with fewer
            // fields leaves the last attributes empty.
            string[] Lineas = File.ReadAllLines(RutaTxt);
            string[] Columnas = Lineas[0].Split('~');
            foreach (string Linea in Lineas.Skip(1).Where(l => l.Trim().Length > 0))
            {
                string[] Valores = Linea.Split('~');
                xDocument.Element("MetadatosDescargaMasivaSATCFDI33").Add(new XElement("Metadato",
                    Columnas.Select((c, i) => new XAttribute(c.Trim(), i < Valores.Length ? Valores[i].Trim() : ""))));
            }

            xDocument.Save(RutaXMLMetadatos);
        }
    }
}

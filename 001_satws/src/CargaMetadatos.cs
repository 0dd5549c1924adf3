using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace sat_ws
{
    /// <summary>
    /// Keeps the metadata of the downloaded packages in XMLMetadatos.xml next to the executable, one Metadato element
    /// per line of each .txt, its attributes named after the header's columns (Uuid~RfcEmisor~NombreEmisor~...).
    /// </summary>
    class CargaMetadatos
    {
        public static void AgregaTxtAXML(string RutaTxt)
        {
            string RutaXMLMetadatos = Application.StartupPath + "\\" + "XMLMetadatos.xml";

            if (!File.Exists(RutaXMLMetadatos))
            {
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("MetadatosDescargaMasivaSATCFDI33")).Save(RutaXMLMetadatos);
            }

            XDocument xDocument = XDocument.Load(RutaXMLMetadatos);
            string[] Lineas = File.ReadAllLines(RutaTxt);
            string[] Columnas = Lineas[0].Split('~');
            foreach (string Linea in Lineas.Skip(1).Where(l => l.Trim() != ""))
            {
                string[] Valores = Linea.Split('~');
                xDocument.Root.Add(new XElement("Metadato", Columnas.Select((c, i) => new XAttribute(c.Trim(), i < Valores.Length ? Valores[i].Trim() : ""))));
            }
            xDocument.Save(RutaXMLMetadatos);
        }
    }
}

using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace sat_ws
{
    /// <summary>
    /// Keeps the main data of the downloaded CFDI 3.3 files as XMLCFDI.xml next to the executable,
    /// one CFDI element per file.
    /// </summary>
    class CargaCFDIXML
    {
        public static void AgregaCFDIXMLAXML(string RutaXML)
        {
            string RutaXMLCFDI = Application.StartupPath + "\\" + "XMLCFDI.xml";

            if (!File.Exists(RutaXMLCFDI))
            {
                XDocument xNuevo = new XDocument(
                                        new XDeclaration("1.0", "utf-8", "yes"),
                                        new XElement("CFDIDescargaMasivaSATCFDI33"));

                xNuevo.Save(RutaXMLCFDI);
            }

            XDocument xDocument = XDocument.Load(RutaXMLCFDI);

            XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
            XElement Comprobante = XDocument.Load(RutaXML).Root;
            XElement Emisor = Comprobante.Element(cfdi + "Emisor");
            XElement Receptor = Comprobante.Element(cfdi + "Receptor");
            XElement Timbre = Comprobante.Descendants(XName.Get("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")).First();

            xDocument.Element("CFDIDescargaMasivaSATCFDI33").Add(new XElement("CFDI",
                                                           new XAttribute("UUID", Valor(Timbre, "UUID")),
                                                           new XAttribute("RFCEmisor", Valor(Emisor, "Rfc")),
                                                           new XAttribute("NombreEmisor", Valor(Emisor, "Nombre")),
                                                           new XAttribute("RFCReceptor", Valor(Receptor, "Rfc")),
                                                           new XAttribute("NombreReceptor", Valor(Receptor, "Nombre")),
                                                           new XAttribute("Fecha", Valor(Comprobante, "Fecha")),
                                                           new XAttribute("TipoDeComprobante", Valor(Comprobante, "TipoDeComprobante")),
                                                           new XAttribute("SubTotal", Valor(Comprobante, "SubTotal")),
                                                           new XAttribute("Total", Valor(Comprobante, "Total")),
                                                           new XAttribute("Moneda", Valor(Comprobante, "Moneda"))));

            xDocument.Save(RutaXMLCFDI);
        }

        // An optional attribute that is absent is stored empty.
        private static string Valor(XElement Elemento, string Atributo)
        {
            return (string)Elemento.Attribute(Atributo) ?? "";
        }
    }
}

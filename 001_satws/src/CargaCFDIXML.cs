/*
 * Appends one CFDI element to the XMLCFDI.xml store beside the executable for each CFDI 3.3 file
 * it is given. The element holds the UUID, both parties' RFC and name, the date, type, subtotal,
 * total and currency. The store is created with an empty root on first use, and the whole file is
 * loaded and saved again on every call.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace sat_ws
{
    /// <summary>
    /// Keeps the main data of the downloaded CFDI 3.3 files in XMLCFDI.xml next to the executable, one CFDI element per file.
    /// </summary>
    class CargaCFDIXML
    {
        public static void AgregaCFDIXMLAXML(string RutaXML)
        {
            string RutaXMLCFDI = Application.StartupPath + "\\" + "XMLCFDI.xml";

            if (!File.Exists(RutaXMLCFDI))
            {
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("CFDIDescargaMasivaSATCFDI33")).Save(RutaXMLCFDI);
            }

            XDocument xDocument = XDocument.Load(RutaXMLCFDI);
            XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
            // A file without a cfd/3 Emisor or Receptor, or without a TimbreFiscalDigital anywhere
            // below its root, throws here or at the next attribute read, and then the store is not
            // saved.
            XElement Comprobante = XDocument.Load(RutaXML).Root;
            XElement Emisor = Comprobante.Element(cfdi + "Emisor"), Receptor = Comprobante.Element(cfdi + "Receptor");
            XElement Timbre = Comprobante.Descendants(XName.Get("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")).First();

            // Nombre is optional and stored empty when absent.
            xDocument.Root.Add(new XElement("CFDI", new XAttribute("UUID", Timbre.Attribute("UUID").Value),
                new XAttribute("RFCEmisor", Emisor.Attribute("Rfc").Value), new XAttribute("NombreEmisor", (string)Emisor.Attribute("Nombre") ?? ""),
                new XAttribute("RFCReceptor", Receptor.Attribute("Rfc").Value), new XAttribute("NombreReceptor", (string)Receptor.Attribute("Nombre") ?? ""),
                new XAttribute("Fecha", Comprobante.Attribute("Fecha").Value), new XAttribute("TipoDeComprobante", Comprobante.Attribute("TipoDeComprobante").Value),
                new XAttribute("SubTotal", Comprobante.Attribute("SubTotal").Value), new XAttribute("Total", Comprobante.Attribute("Total").Value),
                new XAttribute("Moneda", Comprobante.Attribute("Moneda").Value)));
            xDocument.Save(RutaXMLCFDI);
        }
    }
}

using System;
using System.Linq;
using System.Xml.Linq;

namespace sat_ws
{
    class ValidaEstatusSATCFDI
    {
        /// <summary>
        /// Asks the SAT's CFDI status query service for the CFDI in RutaXML, by issuer, receiver,
        /// total and UUID. Returns false when the file cannot be read or the call fails.
        /// </summary>
        public static bool ValidaEstatus(string RutaXML, out string Estatus, out string CodigoEstatus, out string EsCancelable)
        {
            Estatus = "";
            CodigoEstatus = "";
            EsCancelable = "";
            try
            {
                XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
                XElement Comprobante = XDocument.Load(RutaXML).Root;
                string ExpresionImpresa = "?re=" + Comprobante.Element(cfdi + "Emisor").Attribute("Rfc").Value +
                    "&rr=" + Comprobante.Element(cfdi + "Receptor").Attribute("Rfc").Value +
                    "&tt=" + Comprobante.Attribute("Total").Value +
                    "&id=" + Comprobante.Descendants(XName.Get("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")).First().Attribute("UUID").Value;

                sat_ws.ConsultaCFDIService.ConsultaCFDIServiceClient servicio = new sat_ws.ConsultaCFDIService.ConsultaCFDIServiceClient();
                sat_ws.ConsultaCFDIService.Acuse acuse = servicio.Consulta(ExpresionImpresa);

                Estatus = acuse.Estado;
                CodigoEstatus = acuse.CodigoEstatus;
                EsCancelable = acuse.EsCancelable;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

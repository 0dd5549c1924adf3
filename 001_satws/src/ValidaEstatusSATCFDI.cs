using System;
using System.Linq;
using System.Xml.Linq;

namespace sat_ws
{
    class ValidaEstatusSATCFDI
    {
        /// <summary>
        /// Asks the SAT's CFDI status query service for the CFDI in RutaXML, by issuer, receiver, total and UUID.
        /// Returns false when the file cannot be read or the call fails.
        /// </summary>
        public static bool ValidaEstatus(string RutaXML, out string Estatus, out string CodigoEstatus, out string EsCancelable)
        {
            Estatus = CodigoEstatus = EsCancelable = "";
            try
            {
                XElement[] Nodos = XDocument.Load(RutaXML).Root.DescendantsAndSelf().ToArray();
                Func<string, string, string> Valor = (Nodo, Atributo) => Nodos.First(n => n.Name.LocalName == Nodo).Attribute(Atributo).Value;
                sat_ws.ConsultaCFDIService.Acuse acuse = new sat_ws.ConsultaCFDIService.ConsultaCFDIServiceClient().Consulta("?re=" + Valor("Emisor", "Rfc") +
                    "&rr=" + Valor("Receptor", "Rfc") + "&tt=" + Valor("Comprobante", "Total") + "&id=" + Valor("TimbreFiscalDigital", "UUID"));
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

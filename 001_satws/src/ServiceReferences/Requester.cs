// Proxy of the SAT's request service (SolicitaDescargaService), in the shape a service reference
// generates from its contract; the client reads its endpoint from the executable's config.
using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace sat_ws.Requester
{
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Requester.ISolicitaDescargaService")]
    public interface ISolicitaDescargaService
    {
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescarga", ReplyAction = "*")]
        [XmlSerializerFormat]
        RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud);
    }

    public class SolicitaDescargaServiceClient : ClientBase<ISolicitaDescargaService>, ISolicitaDescargaService
    {
        public RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud)
        {
            return Channel.SolicitaDescarga(solicitud);
        }
    }

    public enum TipoDescargaMasivaTerceros { CFDI, Metadata }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class SolicitudDescargaMasivaTercero
    {
        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")] public SignatureType Signature { get; set; }
        [XmlAttribute] public string RfcEmisor { get; set; }
        [XmlAttribute] public string RfcReceptor { get; set; }
        [XmlAttribute] public string RfcSolicitante { get; set; }
        [XmlAttribute] public DateTime FechaInicial { get; set; }
        [XmlAttribute] public DateTime FechaFinal { get; set; }
        [XmlAttribute] public TipoDescargaMasivaTerceros TipoSolicitud { get; set; }
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaSolicitudDescMasTercero
    {
        [XmlAttribute] public string IdSolicitud { get; set; }
        [XmlAttribute] public string CodEstatus { get; set; }
        [XmlAttribute] public string Mensaje { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType { public SignedInfoType SignedInfo; public byte[] SignatureValue; public KeyInfoType KeyInfo; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignedInfoType { public CanonicalizationMethodType CanonicalizationMethod; public SignatureMethodType SignatureMethod; public ReferenceType Reference; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class CanonicalizationMethodType { [XmlAttribute] public string Algorithm; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureMethodType { [XmlAttribute] public string Algorithm; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType { public DigestMethodType DigestMethod; public byte[] DigestValue; [XmlAttribute] public string URI; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class DigestMethodType { [XmlAttribute] public string Algorithm; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class KeyInfoType { public X509DataType X509Data; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class X509DataType { public X509IssuerSerialType X509IssuerSerial; public byte[] X509Certificate; }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class X509IssuerSerialType { public string X509IssuerName; public string X509SerialNumber; }
}

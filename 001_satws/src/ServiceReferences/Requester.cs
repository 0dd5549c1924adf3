// Proxy of the SAT's request service as a service reference makes it; the endpoint is in the exe's config.
using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace sat_ws
{
    /// <summary>
    /// Declared in sat_ws so that the Requester, Verifier and Downloader namespaces nested in it
    /// can use Ns unqualified.
    /// </summary>
    static class Xmldsig { public const string Ns = "http://www.w3.org/2000/09/xmldsig#"; }
}

namespace sat_ws.Requester
{
    /// <summary>
    /// ConfigurationName must match the contract of the request endpoint in the config.
    /// </summary>
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Requester.ISolicitaDescargaService")]
    public interface ISolicitaDescargaService
    {
        /// <summary>
        /// XmlSerializerFormat makes the XmlAttribute and XmlElement attributes on the classes
        /// below shape the message; ReplyAction "*" accepts any reply action.
        /// </summary>
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/ISolicitaDescargaService/SolicitaDescarga", ReplyAction = "*"), XmlSerializerFormat]
        RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud);
    }

    public class SolicitaDescargaServiceClient : ClientBase<ISolicitaDescargaService>
    {
        public RespuestaSolicitudDescMasTercero SolicitaDescarga(SolicitudDescargaMasivaTercero solicitud) { return Channel.SolicitaDescarga(solicitud); }
    }

    /// <summary>
    /// Sent by name, so TipoSolicitud goes out as CFDI or Metadata.
    /// </summary>
    public enum TipoDescargaMasivaTerceros { CFDI, Metadata }

    public class SolicitudDescargaMasivaTercero
    {
        [XmlElement(Namespace = Xmldsig.Ns)] public SignatureType Signature;
        [XmlAttribute] public string RfcEmisor, RfcReceptor, RfcSolicitante;
        [XmlAttribute] public DateTime FechaInicial, FechaFinal;
        [XmlAttribute] public TipoDescargaMasivaTerceros TipoSolicitud;
    }

    public class RespuestaSolicitudDescMasTercero
    {
        /// <summary>
        /// IdSolicitud is the value the verification service later takes to report on this request.
        /// </summary>
        [XmlAttribute] public string IdSolicitud, CodEstatus, Mensaje;
    }

    /// <summary>
    /// Each proxy namespace keeps its own copy of these xmldsig types, serialized in the xmldsig
    /// namespace with byte arrays as base64.
    /// </summary>
    [XmlType(Namespace = Xmldsig.Ns)] public class SignatureType { public SignedInfoType SignedInfo; public byte[] SignatureValue; public KeyInfoType KeyInfo; }
    [XmlType(Namespace = Xmldsig.Ns)] public class SignedInfoType { public CanonicalizationMethodType CanonicalizationMethod; public SignatureMethodType SignatureMethod; public ReferenceType Reference; }
    [XmlType(Namespace = Xmldsig.Ns)] public class CanonicalizationMethodType { [XmlAttribute] public string Algorithm; }
    [XmlType(Namespace = Xmldsig.Ns)] public class SignatureMethodType { [XmlAttribute] public string Algorithm; }
    [XmlType(Namespace = Xmldsig.Ns)] public class ReferenceType { public DigestMethodType DigestMethod; public byte[] DigestValue; [XmlAttribute] public string URI; }
    [XmlType(Namespace = Xmldsig.Ns)] public class DigestMethodType { [XmlAttribute] public string Algorithm; }
    [XmlType(Namespace = Xmldsig.Ns)] public class KeyInfoType { public X509DataType X509Data; }
    [XmlType(Namespace = Xmldsig.Ns)] public class X509DataType { public X509IssuerSerialType X509IssuerSerial; public byte[] X509Certificate; }
    [XmlType(Namespace = Xmldsig.Ns)] public class X509IssuerSerialType { public string X509IssuerName, X509SerialNumber; }
}

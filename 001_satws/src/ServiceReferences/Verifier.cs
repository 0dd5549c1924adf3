// Proxy of the SAT's verification service as a service reference makes it; the endpoint is in the exe's config.
using System.ServiceModel;
using System.Xml.Serialization;

namespace sat_ws.Verifier
{
    /// <summary>
    /// ConfigurationName must match the contract of the verification endpoint in the config.
    /// </summary>
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Verifier.IVerificaSolicitudDescargaService")]
    public interface IVerificaSolicitudDescargaService
    {
        /// <summary>
        /// XmlSerializerFormat lets the XmlAttribute and XmlElement attributes below shape request
        /// and reply; ReplyAction "*" takes any reply action.
        /// </summary>
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/IVerificaSolicitudDescargaService/VerificaSolicitudDescarga", ReplyAction = "*"), XmlSerializerFormat]
        RespuestaVerificaSolicitudDescMasTercero VerificaSolicitudDescarga(VerificaSolicitudDescargaMasivaTercero solicitud);
    }

    public class VerificaSolicitudDescargaServiceClient : ClientBase<IVerificaSolicitudDescargaService>
    {
        public RespuestaVerificaSolicitudDescMasTercero VerificaSolicitudDescarga(VerificaSolicitudDescargaMasivaTercero solicitud) { return Channel.VerificaSolicitudDescarga(solicitud); }
    }

    public class VerificaSolicitudDescargaMasivaTercero
    {
        [XmlElement(Namespace = Xmldsig.Ns)] public SignatureType Signature;
        /// <summary>
        /// IdSolicitud is the one returned by SolicitaDescarga.
        /// </summary>
        [XmlAttribute] public string IdSolicitud, RfcSolicitante;
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaVerificaSolicitudDescMasTercero
    {
        /// <summary>
        /// Without XmlArray, each id arrives as its own IdsPaquetes element; each one is an
        /// IdPaquete for the download service.
        /// </summary>
        [XmlElement] public string[] IdsPaquetes;
        /// <summary>
        /// CodEstatus answers the call itself, and CodigoEstadoSolicitud the processing of the
        /// request.
        /// </summary>
        [XmlAttribute] public string CodEstatus, CodigoEstadoSolicitud, Mensaje;
        [XmlAttribute] public int EstadoSolicitud, NumeroCFDIs;
    }

    /// <summary>
    /// xmldsig types for this proxy's Signature, serialized in the xmldsig namespace with byte
    /// arrays as base64.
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

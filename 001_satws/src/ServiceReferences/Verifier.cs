// Proxy of the SAT's verification service (VerificaSolicitudDescargaService), in the shape a service
// reference generates from its contract; the client reads its endpoint from the executable's config.
using System.ServiceModel;
using System.Xml.Serialization;

namespace sat_ws.Verifier
{
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Verifier.IVerificaSolicitudDescargaService")]
    public interface IVerificaSolicitudDescargaService
    {
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/IVerificaSolicitudDescargaService/VerificaSolicitudDescarga", ReplyAction = "*")]
        [XmlSerializerFormat]
        RespuestaVerificaSolicitudDescMasTercero VerificaSolicitudDescarga(VerificaSolicitudDescargaMasivaTercero solicitud);
    }

    public class VerificaSolicitudDescargaServiceClient : ClientBase<IVerificaSolicitudDescargaService>, IVerificaSolicitudDescargaService
    {
        public RespuestaVerificaSolicitudDescMasTercero VerificaSolicitudDescarga(VerificaSolicitudDescargaMasivaTercero solicitud)
        {
            return Channel.VerificaSolicitudDescarga(solicitud);
        }
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class VerificaSolicitudDescargaMasivaTercero
    {
        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")] public SignatureType Signature { get; set; }
        [XmlAttribute] public string IdSolicitud { get; set; }
        [XmlAttribute] public string RfcSolicitante { get; set; }
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaVerificaSolicitudDescMasTercero
    {
        [XmlElement("IdsPaquetes")] public string[] IdsPaquetes { get; set; }
        [XmlAttribute] public string CodEstatus { get; set; }
        [XmlAttribute] public int EstadoSolicitud { get; set; }
        [XmlAttribute] public string CodigoEstadoSolicitud { get; set; }
        [XmlAttribute] public int NumeroCFDIs { get; set; }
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

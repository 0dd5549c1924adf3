// Proxy of the SAT's download service; the endpoint is in the exe's config. The reply's status is a SOAP header and
// its package base64 in the body: Mono's typed message contracts read neither, so the operation reads the messages.
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;

namespace sat_ws.Downloader
{
    /// <summary>
    /// ConfigurationName must match the contract of the download endpoint in the config, or the
    /// client finds no endpoint.
    /// </summary>
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Downloader.IDescargaMasivaTercerosService")]
    public interface IDescargaMasivaTercerosService
    {
        /// <summary>
        /// Taking and returning a raw Message, with ReplyAction "*" accepting any reply, lets the
        /// client write the body and read the reply's header and body itself.
        /// </summary>
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar", ReplyAction = "*")]
        Message Descargar(Message request);
    }

    public class DescargaMasivaTercerosServiceClient : ClientBase<IDescargaMasivaTercerosService>
    {
        /// <summary>
        /// Serializes the request into a document and sends it as a SOAP 1.1 message. It then
        /// deserializes the status from the respuesta header and the package from the body. Paquete
        /// is always a stream, empty when the reply carries no package.
        /// </summary>
        public RespuestaDescargaMasivaTerceros Descargar(PeticionDescargaMasivaTerceros peticionDescarga, out Stream Paquete)
        {
            XmlDocument cuerpo = new XmlDocument();
            // The writer appends the serialized element to the empty document and must be closed
            // before DocumentElement is read.
            using (XmlWriter w = cuerpo.CreateNavigator().AppendChild())
            {
                new XmlSerializer(typeof(PeticionDescargaMasivaTercerosEntrada)).Serialize(w, new PeticionDescargaMasivaTercerosEntrada { peticionDescarga = peticionDescarga });
            }
            // This action must equal the Action of the OperationContract.
            Message respuesta = Channel.Descargar(Message.CreateMessage(MessageVersion.Soap11,
                "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar", new XmlNodeReader(cuerpo.DocumentElement)));

            // FindHeader gives -1 when the reply has no respuesta header, and reading at that
            // index throws.
            RespuestaDescargaMasivaTerceros resultado = (RespuestaDescargaMasivaTerceros)new XmlSerializer(typeof(RespuestaDescargaMasivaTerceros))
                .Deserialize(respuesta.Headers.GetReaderAtHeader(respuesta.Headers.FindHeader("respuesta", "http://DescargaMasivaTerceros.sat.gob.mx")));
            // The body is read after the header, and only once, as a Message body can be consumed
            // a single time; XmlSerializer decodes Paquete from base64.
            RespuestaDescargaMasivaTercerosSalida salida = (RespuestaDescargaMasivaTercerosSalida)new XmlSerializer(typeof(RespuestaDescargaMasivaTercerosSalida))
                .Deserialize(respuesta.GetReaderAtBodyContents());
            Paquete = new MemoryStream(salida.Paquete ?? new byte[0]);
            return resultado;
        }
    }

    /// <summary>
    /// Wrapper whose element takes the class name and holds the request as its peticionDescarga
    /// child.
    /// </summary>
    [XmlRoot(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class PeticionDescargaMasivaTercerosEntrada
    {
        public PeticionDescargaMasivaTerceros peticionDescarga;
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class PeticionDescargaMasivaTerceros
    {
        [XmlElement(Namespace = Xmldsig.Ns)] public SignatureType Signature;
        [XmlAttribute] public string IdPaquete, RfcSolicitante;
    }

    [XmlRoot("respuesta", Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaDescargaMasivaTerceros
    {
        [XmlAttribute] public string CodEstatus, Mensaje;
    }

    [XmlRoot(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaDescargaMasivaTercerosSalida
    {
        public byte[] Paquete;
    }

    /// <summary>
    /// These xmldsig classes serialize Signature in the xmldsig namespace, with DigestValue,
    /// SignatureValue and X509Certificate as base64.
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

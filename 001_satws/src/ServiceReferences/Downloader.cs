// Proxy of the SAT's download service (DescargaMasivaTercerosService), in the shape a service
// reference generates from its contract; the client reads its endpoint from the executable's config.
// The reply carries its status in a SOAP header and the package in base64 in the body; the operation
// sends and reads the messages itself, since Mono's typed message contracts read neither.
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;

namespace sat_ws.Downloader
{
    [ServiceContract(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx", ConfigurationName = "Downloader.IDescargaMasivaTercerosService")]
    public interface IDescargaMasivaTercerosService
    {
        [OperationContract(Action = "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar", ReplyAction = "*")]
        Message Descargar(Message request);
    }

    public class DescargaMasivaTercerosServiceClient : ClientBase<IDescargaMasivaTercerosService>
    {
        public RespuestaDescargaMasivaTerceros Descargar(PeticionDescargaMasivaTerceros peticionDescarga, out Stream Paquete)
        {
            XmlDocument cuerpo = new XmlDocument();
            using (XmlWriter w = cuerpo.CreateNavigator().AppendChild())
            {
                new XmlSerializer(typeof(PeticionDescargaMasivaTercerosEntrada)).Serialize(w, new PeticionDescargaMasivaTercerosEntrada { peticionDescarga = peticionDescarga });
            }
            Message respuesta = Channel.Descargar(Message.CreateMessage(MessageVersion.Soap11,
                "http://DescargaMasivaTerceros.sat.gob.mx/IDescargaMasivaTercerosService/Descargar", new XmlNodeReader(cuerpo.DocumentElement)));

            RespuestaDescargaMasivaTerceros resultado = (RespuestaDescargaMasivaTerceros)new XmlSerializer(typeof(RespuestaDescargaMasivaTerceros))
                .Deserialize(respuesta.Headers.GetReaderAtHeader(respuesta.Headers.FindHeader("respuesta", "http://DescargaMasivaTerceros.sat.gob.mx")));
            RespuestaDescargaMasivaTercerosSalida salida = (RespuestaDescargaMasivaTercerosSalida)new XmlSerializer(typeof(RespuestaDescargaMasivaTercerosSalida))
                .Deserialize(respuesta.GetReaderAtBodyContents());
            Paquete = new MemoryStream(salida.Paquete ?? new byte[0]);
            return resultado;
        }
    }

    [XmlRoot(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class PeticionDescargaMasivaTercerosEntrada
    {
        public PeticionDescargaMasivaTerceros peticionDescarga;
    }

    [XmlType(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class PeticionDescargaMasivaTerceros
    {
        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")] public SignatureType Signature { get; set; }
        [XmlAttribute] public string IdPaquete { get; set; }
        [XmlAttribute] public string RfcSolicitante { get; set; }
    }

    [XmlRoot("respuesta", Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaDescargaMasivaTerceros
    {
        [XmlAttribute] public string CodEstatus { get; set; }
        [XmlAttribute] public string Mensaje { get; set; }
    }

    [XmlRoot(Namespace = "http://DescargaMasivaTerceros.sat.gob.mx")]
    public class RespuestaDescargaMasivaTercerosSalida
    {
        public byte[] Paquete;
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

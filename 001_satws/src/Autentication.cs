using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel.Configuration;
using System.Text;
using System.Xml;

namespace sat_ws
{
    /// <summary>
    /// Gets the token of the authentication service. The request carries a WS-Security header: a
    /// timestamp valid for five minutes, the FIEL certificate and the signature of the timestamp
    /// made with the PFX's key.
    /// </summary>
    class Autentication
    {
        private const String Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const String Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const String X509v3 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

        private String path;
        private String password;

        public Autentication(String path, String password)
        {
            this.path = path;
            this.password = password;
        }

        /// <summary>
        /// Returns the token, or "Error - " and the reason when the service refuses the FIEL or the
        /// call fails.
        /// </summary>
        public string AuthenticationToken()
        {
            try
            {
                X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);
                DateTime creado = DateTime.UtcNow;

                string timestamp = "<u:Timestamp xmlns:u=\"" + Wsu + "\" u:Id=\"_0\"><u:Created>" + creado.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") +
                    "</u:Created><u:Expires>" + creado.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</u:Expires></u:Timestamp>";
                string signedInfo = "<SignedInfo xmlns=\"http://www.w3.org/2000/09/xmldsig#\">" +
                    "<CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/><SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>" +
                    "<Reference URI=\"#_0\"><Transforms><Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></Transforms>" +
                    "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/><DigestValue>" + Convert.ToBase64String(SHA1.Create().ComputeHash(Canonico(timestamp))) +
                    "</DigestValue></Reference></SignedInfo>";
                byte[] firma = credential.GetRSAPrivateKey().SignData(Canonico(signedInfo), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

                string sobre = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header><o:Security s:mustUnderstand=\"1\" xmlns:o=\"" + Wsse + "\">" + timestamp +
                    "<o:BinarySecurityToken xmlns:u=\"" + Wsu + "\" u:Id=\"FIEL\" ValueType=\"" + X509v3 + "\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" +
                    Convert.ToBase64String(credential.RawData) + "</o:BinarySecurityToken><Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">" + signedInfo +
                    "<SignatureValue>" + Convert.ToBase64String(firma) + "</SignatureValue><KeyInfo><o:SecurityTokenReference><o:Reference ValueType=\"" + X509v3 +
                    "\" URI=\"#FIEL\"/></o:SecurityTokenReference></KeyInfo></Signature></o:Security></s:Header>" +
                    "<s:Body><Autentica xmlns=\"http://DescargaMasivaTerceros.gob.mx\"/></s:Body></s:Envelope>";

                XmlDocument respuesta = Enviar(sobre);
                XmlNode token = respuesta.GetElementsByTagName("AutenticaResult")[0];
                if (token != null)
                {
                    return token.InnerText;
                }
                XmlNode falla = respuesta.GetElementsByTagName("faultstring")[0];
                return "Error - " + (falla != null ? falla.InnerText : "El servicio de autenticación no devolvió el token");
            }
            catch (Exception ex)
            {
                return "Error - " + ex.Message;
            }
        }

        /// <summary>
        /// Exclusive canonical form, as the signature names it.
        /// </summary>
        private static byte[] Canonico(string xml)
        {
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xml);
            XmlDsigExcC14NTransform c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(documento);
            return ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
        }

        /// <summary>
        /// Posts the envelope to the address of the Autenticacion endpoint in the config; a SOAP
        /// fault comes back with an HTTP error and is read all the same.
        /// </summary>
        private static XmlDocument Enviar(string sobre)
        {
            ClientSection clientes = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            Uri direccion = clientes.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == "Autenticacion.IAutenticacion").Address;

            HttpWebRequest peticion = (HttpWebRequest)WebRequest.Create(direccion);
            peticion.Method = "POST";
            peticion.ContentType = "text/xml; charset=utf-8";
            peticion.Headers.Add("SOAPAction", "\"http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica\"");
            byte[] datos = Encoding.UTF8.GetBytes(sobre);
            using (Stream s = peticion.GetRequestStream())
            {
                s.Write(datos, 0, datos.Length);
            }

            WebResponse respuesta;
            try
            {
                respuesta = peticion.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                respuesta = ex.Response;
            }
            XmlDocument documento = new XmlDocument();
            using (respuesta)
            {
                documento.Load(respuesta.GetResponseStream());
            }
            return documento;
        }
    }
}

/*
 * Obtains an access token from the authentication service. AuthenticationToken loads the PFX given
 * to the constructor and builds a WS-Security SOAP envelope as one string. It signs the envelope's
 * timestamp with the certificate's RSA key and posts it to the address configured for the
 * Autenticacion.IAutenticacion contract. The token is read from AutenticaResult and a refusal from
 * the fault's faultstring. Every exception becomes the same "Error - " text, so callers get a
 * string and never a throw.
 */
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
    /// Gets the token of the authentication service: a WS-Security header carries a timestamp valid
    /// for five minutes, the FIEL certificate, and the timestamp's signature made with the PFX's key.
    /// </summary>
    class Autentication
    {
        /// <summary>
        /// Path of the PFX file, and below its password; both are only used when a token is asked
        /// for, so a wrong value shows up as an error string then.
        /// </summary>
        private String path;
        private String password;

        public Autentication(String path, String password)
        {
            this.path = path;
            this.password = password;
        }

        /// <summary>
        /// Returns the token, or "Error - " and the reason when the service refuses the FIEL or the call fails.
        /// </summary>
        public string AuthenticationToken()
        {
            try
            {
                X509Certificate2 credential = new X509Certificate2(path, password, X509KeyStorageFlags.DefaultKeySet);
                // The "s" format has no offset, so the Z is appended by hand, which holds because
                // the time is UTC: a call at 10:00:00 UTC sends Created ending T10:00:00Z and
                // Expires ending T10:05:00Z.
                DateTime creado = DateTime.UtcNow;
                string timestamp = "<u:Timestamp xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" u:Id=\"_0\"><u:Created>" +
                    creado.ToString("s") + "Z</u:Created><u:Expires>" + creado.AddMinutes(5).ToString("s") + "Z</u:Expires></u:Timestamp>";
                // The digest is SHA1 over the exclusive canonical form of the timestamp alone.
                // Because the timestamp declares its own u prefix, that form matches the one the
                // service gets from the element inside the envelope, found through its Id _0,
                // which is the target of Reference URI #_0.
                string signedInfo = "<SignedInfo xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>" +
                    "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/><Reference URI=\"#_0\"><Transforms><Transform Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/></Transforms>" +
                    "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/><DigestValue>" + Convert.ToBase64String(SHA1.Create().ComputeHash(Canonico(timestamp))) + "</DigestValue></Reference></SignedInfo>";
                string X509v3 = "ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\"";
                // The signature is RSA with SHA1 and PKCS#1 v1.5 padding over the canonical
                // SignedInfo, which also declares its own namespace; the certificate travels as
                // the BinarySecurityToken with Id FIEL, which KeyInfo references.
                string sobre = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header><o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">" +
                    timestamp + "<o:BinarySecurityToken xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" u:Id=\"FIEL\" " + X509v3 +
                    " EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + Convert.ToBase64String(credential.RawData) +
                    "</o:BinarySecurityToken><Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">" + signedInfo + "<SignatureValue>" +
                    Convert.ToBase64String(credential.GetRSAPrivateKey().SignData(Canonico(signedInfo), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)) +
                    "</SignatureValue><KeyInfo><o:SecurityTokenReference><o:Reference " + X509v3 + " URI=\"#FIEL\"/></o:SecurityTokenReference></KeyInfo></Signature></o:Security></s:Header>" +
                    "<s:Body><Autentica xmlns=\"http://DescargaMasivaTerceros.gob.mx\"/></s:Body></s:Envelope>";

                // The address is the Autenticacion endpoint's in the config; a SOAP fault comes back with an HTTP error.
                WebClient cliente = new WebClient();
                cliente.Headers.Add("Content-Type", "text/xml; charset=utf-8");
                // SOAP 1.1 expects the SOAPAction value in quotes.
                cliente.Headers.Add("SOAPAction", "\"http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica\"");
                XmlDocument respuesta = new XmlDocument();
                try
                {
                    // First throws when no configured endpoint has that contract; that error, like
                    // any other, becomes the returned "Error - " text.
                    respuesta.LoadXml(cliente.UploadString(((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints
                        .Cast<ChannelEndpointElement>().First(e => e.Contract == "Autenticacion.IAutenticacion").Address, sobre));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // The fault is read from the error response's body; a WebException without a
                    // response, such as a failed connection, passes the filter by and reaches the
                    // outer catch.
                    respuesta.Load(ex.Response.GetResponseStream());
                }
                XmlNode token = respuesta.GetElementsByTagName("AutenticaResult")[0];
                // With neither AutenticaResult nor faultstring in the reply, the indexer gives
                // null and the resulting exception is returned as an error string as well.
                return token != null ? token.InnerText : "Error - " + respuesta.GetElementsByTagName("faultstring")[0].InnerText;
            }
            catch (Exception ex)
            {
                return "Error - " + ex.Message;
            }
        }

        /// <summary>
        /// Exclusive canonicalization, without comments, of a UTF-8 XML string, giving the bytes
        /// that are hashed or signed.
        /// </summary>
        private static byte[] Canonico(string xml)
        {
            XmlDsigExcC14NTransform c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            return ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
        }
    }
}

// Proxy of the SAT's CFDI status query service as a service reference makes it; the endpoint is in the exe's config.
using System.ServiceModel;
using System.Xml.Serialization;

namespace sat_ws.ConsultaCFDIService
{
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ConsultaCFDIService.IConsultaCFDIService")]
    public interface IConsultaCFDIService
    {
        [OperationContract(Action = "http://tempuri.org/IConsultaCFDIService/Consulta", ReplyAction = "*"), XmlSerializerFormat]
        Acuse Consulta(string expresionImpresa);
    }

    public class ConsultaCFDIServiceClient : ClientBase<IConsultaCFDIService>
    {
        public Acuse Consulta(string expresionImpresa) { return Channel.Consulta(expresionImpresa); }
    }

    [XmlType(Namespace = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio")]
    public class Acuse
    {
        public string CodigoEstatus, EsCancelable, Estado;
    }
}

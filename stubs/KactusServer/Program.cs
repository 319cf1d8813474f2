// Stand-in of the Kactus application server: a WCF ServiceHost over net.tcp that serves IBridgeService's calls from memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPreahBD.ServiceReference;

namespace KactusServer
{
    [ServiceContract(Namespace = "http://kactus", SessionMode = SessionMode.Required)]
    public interface IKactusHost
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KactusHost : IKactusHost
    {
        private const string Ns = "http://kactus";
        private readonly ServidorKactus servidor = new ServidorKactus();

        public Message Process(Message request)
        {
            string accion = request.Headers.Action;
            string nombre = accion.Substring(accion.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IBridgeService).GetMethod(nombre);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            XmlDictionaryReader lector = request.GetReaderAtBodyContents();
            lector.ReadStartElement(nombre, Ns);
            lector.MoveToContent();
            while (lector.IsStartElement())
            {
                int i = Array.FindIndex(parametros, p => p.Name == lector.LocalName);
                argumentos[i] = Serializador(ParteTipo(parametros[i].ParameterType), parametros[i].Name).ReadObject(lector);
                lector.MoveToContent();
            }
            List<string> entradas = new List<string>();
            foreach (ParameterInfo p in parametros)
            {
                if (!p.IsOut)
                {
                    entradas.Add(Texto(argumentos[p.Position]));
                }
            }
            Console.WriteLine(nombre + " [" + servidor.Usuario + "] (" + string.Join(", ", entradas) + ")");
            if (servidor.Usuario == null && nombre != "ProgramLogin")
            {
                return Falla(request, "Sesion sin ingreso: llame primero a ProgramLogin");
            }
            object resultado;
            try
            {
                resultado = metodo.Invoke(servidor, argumentos);
            }
            catch (TargetInvocationException e)
            {
                return Falla(request, e.InnerException.Message);
            }
            MemoryStream cuerpo = new MemoryStream();
            XmlDictionaryWriter escritor = XmlDictionaryWriter.CreateTextWriter(cuerpo);
            escritor.WriteStartElement(nombre + "Response", Ns);
            if (metodo.ReturnType != typeof(void))
            {
                Serializador(metodo.ReturnType, nombre + "Result").WriteObject(escritor, resultado);
            }
            foreach (ParameterInfo p in parametros)
            {
                if (p.ParameterType.IsByRef)
                {
                    Serializador(ParteTipo(p.ParameterType), p.Name).WriteObject(escritor, argumentos[p.Position]);
                }
            }
            escritor.WriteEndElement();
            escritor.Flush();
            cuerpo.Position = 0;
            XmlDictionaryReader respuesta = XmlDictionaryReader.CreateTextReader(cuerpo, XmlDictionaryReaderQuotas.Max);
            return Message.CreateMessage(request.Version, accion + "Response", respuesta);
        }

        private static Message Falla(Message request, string texto)
        {
            MessageFault falla = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), texto);
            return Message.CreateMessage(request.Version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
        }

        private static Type ParteTipo(Type tipo)
        {
            return tipo.IsByRef ? tipo.GetElementType() : tipo;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Ns, new Type[] { typeof(object[]) });
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo == null)
            {
                return valor == null ? "null" : valor.ToString();
            }
            return "{" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "}";
        }
    }

    public class Program
    {
        static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/KNmPreahWCF";
            ServiceHost host = new ServiceHost(typeof(KactusHost));
            host.AddServiceEndpoint(typeof(IKactusHost), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Servidor Kactus (stand-in) escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

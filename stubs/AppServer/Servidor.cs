// Stand-in for the remote app server that KBpCatbe reaches over WCF net.tcp (the contract in
// src/ServiceReference/IKBpCatbeWCF.cs). It speaks .NET Message Framing with binary SOAP 1.2 on
// 127.0.0.1 and answers each operation from an in-memory SQLite database (Servicio.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KBpCatbeBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        private const string Espacio = "http://kactus";
        private static readonly Type[] TiposConocidos = { typeof(object[]) };
        private readonly TcpListener escucha;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private readonly SqliteConnection baseDatos = new SqliteConnection("Data Source=:memory:");

        public int Puerto { get; private set; }

        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(int.Parse(args[0]));
            Console.WriteLine("AppServer escuchando en net.tcp://127.0.0.1:" + servidor.Puerto + "/IKBpCatbeWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Makes the database from appserver.sql and listens on 127.0.0.1 at the port (0 = any free
        /// one, then Puerto says which).
        /// </summary>
        public Servidor(int puerto)
        {
            baseDatos.Open();
            using (StreamReader guion = new StreamReader(typeof(Servidor).Assembly.GetManifestResourceStream("appserver.sql")))
            using (SqliteCommand comando = new SqliteCommand(guion.ReadToEnd(), baseDatos))
            {
                comando.ExecuteNonQuery();
            }
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            Task.Run(Aceptar);
        }

        /// <summary>
        /// Closes the listener and every open connection, so that each client sees its connection lost.
        /// </summary>
        public void Detener()
        {
            escucha.Stop();
            lock (conexiones)
            {
                foreach (TcpClient conexion in conexiones)
                    conexion.Close();
            }
            lock (baseDatos)
            {
                baseDatos.Close();
            }
        }

        private async Task Aceptar()
        {
            while (true)
            {
                TcpClient conexion;
                try
                {
                    conexion = await escucha.AcceptTcpClientAsync();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                lock (conexiones)
                {
                    conexiones.Add(conexion);
                }
                _ = Task.Run(() => Atender(conexion));
            }
        }

        /// <summary>
        /// One connection is one session: the preamble, then sized envelopes until the end record.
        /// </summary>
        private void Atender(TcpClient conexion)
        {
            Servicio sesion = new Servicio(baseDatos);
            MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager memoria = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (conexion)
                {
                    NetworkStream flujo = conexion.GetStream();
                    int registro;
                    while ((registro = flujo.ReadByte()) != 0x0C)
                    {
                        // The version, mode, via and known-encoding records are read and skipped
                        // without any check, so any via path is accepted. A WCF service host
                        // instead matches the via against its endpoints and answers an unknown one
                        // with a fault record.
                        if (registro == 0x00)
                            Leer(flujo, 2);
                        else if (registro == 0x01 || registro == 0x03)
                            Leer(flujo, 1);
                        else if (registro == 0x02)
                            Leer(flujo, LeerTamano(flujo));
                        else
                            return;
                    }
                    flujo.WriteByte(0x0B);
                    while ((registro = flujo.ReadByte()) == 0x06)
                    {
                        Message pedido = codificador.ReadMessage(new ArraySegment<byte>(Leer(flujo, LeerTamano(flujo))), memoria);
                        ArraySegment<byte> respuesta = codificador.WriteMessage(Responder(sesion, pedido), int.MaxValue, memoria);
                        List<byte> cabecera = new List<byte> { 0x06 };
                        int tamano = respuesta.Count;
                        for (; tamano >= 0x80; tamano >>= 7)
                            cabecera.Add((byte)(tamano | 0x80));
                        cabecera.Add((byte)tamano);
                        flujo.Write(cabecera.ToArray());
                        flujo.Write(respuesta);
                    }
                    if (registro == 0x07)
                        flujo.WriteByte(0x07);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // The client or Detener closed the connection.
            }
            finally
            {
                lock (conexiones)
                {
                    conexiones.Remove(conexion);
                }
            }
        }

        private static byte[] Leer(NetworkStream flujo, int cuantos)
        {
            byte[] datos = new byte[cuantos];
            flujo.ReadExactly(datos);
            return datos;
        }

        /// <summary>
        /// A record's size: 7 bits a byte, low bits first, the high bit set when more follow.
        /// </summary>
        private static int LeerTamano(NetworkStream flujo)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int octeto = Leer(flujo, 1)[0];
                tamano |= (octeto & 0x7F) << desplazamiento;
                if (octeto < 0x80)
                    return tamano;
            }
        }

        /// <summary>
        /// Reads the operation's in and ref parameters from the body, runs it on the session and
        /// answers its result and out and ref parameters, or a fault with the exception's message.
        /// </summary>
        private Message Responder(Servicio sesion, Message pedido)
        {
            string accion = pedido.Headers.Action;
            MethodInfo metodo = typeof(IKBpCatbeWCF).GetMethod(accion.Substring(accion.LastIndexOf('/') + 1));
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            Message respuesta;
            try
            {
                using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(metodo.Name, Espacio);
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (!parametros[i].IsOut)
                            argumentos[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
                    }
                }
                object resultado;
                lock (baseDatos)
                {
                    if (metodo.Name != "ProgramLogin" && sesion.Usuario == null)
                        throw new InvalidOperationException("Sesión no iniciada");
                    resultado = metodo.Invoke(sesion, argumentos);
                }
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(metodo, resultado, argumentos));
            }
            catch (Exception ex)
            {
                string motivo = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), motivo, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, TiposConocidos);
        }

        /// <summary>
        /// The reply's body: OperationResponse holding OperationResult (unless void), then each out
        /// and ref parameter in order.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] argumentos;

            public Cuerpo(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Espacio);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                ParameterInfo[] parametros = metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                        Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, argumentos[i]);
                }
                escritor.WriteEndElement();
            }
        }
    }
}

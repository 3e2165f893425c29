// Stand-in for the application server, which can't be had here: a plain WCF host for the
// IKNmParEnWCF contract over an in-memory SQLite database filled from datos.sql, run under Mono,
// so that the library's code has something to talk to. Start: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Mono.Data.Sqlite;
using KNmParEnBD.ServiceReference;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string port = args[0];
            Datos.Abrir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql"));
            ServiceHost host = new ServiceHost(typeof(Servicio), new Uri("net.tcp://localhost:" + port + "/"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmParEnWCF), new NetTcpBinding(SecurityMode.None), "IKNmParEnWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ConArreglos(operation));
            }
            host.Description.Behaviors.Add(new Fallas());
            host.Open();
            Console.WriteLine("listening on net.tcp://localhost:" + port + "/IKNmParEnWCF");
            while (Console.In.ReadLine() != null)
            {
            }
            host.Abort();
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so object[] is added to the
    /// known types of every serializer here.
    /// </summary>
    class ConArreglos : DataContractSerializerOperationBehavior
    {
        public ConArreglos(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    /// <summary>
    /// Mono's fault replies carry no RelatesTo header, so a .NET client would wait out its timeout:
    /// this makes the fault itself, with the exception's message as reason, and relates it.
    /// </summary>
    class Fallas : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault falla = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, falla, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    /// <summary>
    /// The one in-memory database, shared by all sessions under a lock.
    /// </summary>
    static class Datos
    {
        static SqliteConnection conexion;

        public static void Abrir(string script)
        {
            conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            int cambiadas;
            Ejecutar(File.ReadAllText(script), null, -1, out cambiadas);
        }

        /// <summary>
        /// Runs sql with valores bound to @p0, @p1, ...; returns at most max rows (all when max is
        /// negative), each an object[] of its column values with NULL as null.
        /// </summary>
        public static object[] Ejecutar(string sql, object[] valores, int max, out int cambiadas)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = conexion.CreateCommand())
                {
                    comando.CommandText = sql;
                    for (int i = 0; valores != null && i < valores.Length; i++)
                        comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while ((max < 0 || filas.Count < max) && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            filas.Add(fila);
                        }
                        lector.Close();
                        cambiadas = lector.RecordsAffected;
                    }
                    return filas.ToArray();
                }
            }
        }

        public static object[] Ejecutar(string sql, params object[] valores)
        {
            int cambiadas;
            return Ejecutar(sql, valores, -1, out cambiadas);
        }

        /// <summary>
        /// The provider's table name, which must be one of the tables, since it goes into the SQL.
        /// </summary>
        public static string Tabla(string proveedor)
        {
            if (Array.IndexOf(Tablas(), proveedor) < 0)
                throw new FaultException("Proveedor no existe: " + proveedor);
            return proveedor;
        }

        public static object[] Tablas()
        {
            object[] filas = Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
            return Array.ConvertAll(filas, fila => ((object[])fila)[0]);
        }

        public static object[] Columnas(string proveedor)
        {
            object[] filas = Ejecutar("PRAGMA table_info(" + Tabla(proveedor) + ")");
            return Array.ConvertAll(filas, fila => ((object[])fila)[1]);
        }
    }

    /// <summary>
    /// One instance a session: it keeps the session's user and company.
    /// </summary>
    class Servicio : IKNmParEnWCF
    {
        object usuario;
        object empresa;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] filas = Datos.Ejecutar("SELECT USUARIO, NOMBRE FROM USUARIOS WHERE USUARIO = @p0 AND CLAVE = @p1", pDataIN);
            if (filas.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 0;
            }
            pDataOUT = (object[])filas[0];
            pStError = "";
            usuario = pDataOUT[0];
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            if (Datos.Ejecutar("SELECT CODIGO FROM EMPRESAS WHERE CODIGO = @p0", pDataIN[0]).Length == 0)
                throw new FaultException("Empresa no existe: " + pDataIN[0]);
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            try
            {
                pDataOUT = Datos.Ejecutar((string)pDataIN[0], valores);
                pStError = "";
                return 1;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 0;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[pDataIN.Length + 2];
            pDataOUT[0] = usuario;
            pDataOUT[1] = empresa;
            pDataIN.CopyTo(pDataOUT, 2);
            return 1;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                object[] filas = Datos.Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", pArrPrograma[i]);
                pDataOUT[i] = filas.Length == 0 ? ""
                    : ((object[])filas[0])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Datos.Ejecutar("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = @p0", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object dato in pDataIN)
                Datos.Ejecutar("INSERT INTO RMT (EMPRESA, DATO) VALUES (@p0, @p1)", empresa, dato);
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            return Datos.Tablas();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Datos.Tabla(ProviderName) : CommandText;
            int cambiadas;
            object[] filas = Datos.Ejecutar(sql, Params, Count, out cambiadas);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string tabla = Datos.Tabla(ProviderName);
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                string[] marcas = new string[fila.Length];
                for (int i = 0; i < marcas.Length; i++)
                    marcas[i] = "@p" + i;
                try
                {
                    Datos.Ejecutar("INSERT INTO " + tabla + " VALUES (" + string.Join(", ", marcas) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Datos.Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] filas = Datos.Ejecutar("SELECT * FROM " + ProviderName + " WHERE " + Datos.Columnas(ProviderName)[0] + " = @p0", Row);
            return filas.Length == 0 ? null : filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            object[] respuesta = new object[Data.Length + 1];
            respuesta[0] = ((object[])Datos.Ejecutar("SELECT COUNT(*) FROM " + Datos.Tabla(ProviderName))[0])[0];
            Data.CopyTo(respuesta, 1);
            return respuesta;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int cambiadas;
            Datos.Ejecutar(CommandText, Params as object[] ?? new object[] { Params }, -1, out cambiadas);
            Params = cambiadas;
        }
    }
}

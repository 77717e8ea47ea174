// Stand-in for the app server, which is outside this project: it hosts the WCF contract that
// KNmDmere calls and answers each operation from its input over one in-memory SQLite database.
// Start: mono KNmDmereServer.exe <port> <password>
namespace KNmDmereServer
{
    using KNmDmereBD.ServiceReference;
    using Mono.Data.Sqlite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmDmereWCF
    {
        static readonly SqliteConnection db = Abrir();
        static string clave;
        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            Hospedar(int.Parse(args[0]), args[1]);
            Console.WriteLine("KNmDmereServer en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/IKNmDmereWCF; logins need the password.
        /// </summary>
        public static ServiceHost Hospedar(int port, string password)
        {
            clave = password;
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmDmereWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmDmereWCF");
            host.Open();
            return host;
        }

        static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("create table salidas (codigo, fecha); create table rmt (empresa, datos)", conexion).ExecuteNonQuery();
            return conexion;
        }

        /// <summary>
        /// A command on the shared database with the values bound as @p1, @p2, ...; callers hold the lock on db.
        /// </summary>
        static SqliteCommand Comando(string sql, object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, db);
            for (int i = 0; i < valores.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
            }
            return comando;
        }

        /// <summary>
        /// Runs sql and gives the rows read, values joined by tabs.
        /// </summary>
        static List<string> Ejecutar(string sql, params object[] valores)
        {
            List<string> filas = new List<string>();
            lock (db)
            using (SqliteDataReader lector = Comando(sql, valores).ExecuteReader())
            {
                while (lector.Read())
                {
                    filas.Add(string.Join("\t", Enumerable.Range(0, lector.FieldCount).Select(c => Convert.ToString(lector.GetValue(c)))));
                }
            }
            return filas;
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
        }

        static List<string> Columnas(string provider)
        {
            return Ejecutar("pragma table_info(" + provider + ")").Select(f => f.Split('\t')[1]).ToList();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            if (user == "" || Convert.ToString(pDataIN[1]) != clave)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pStError = "";
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Ejecutar("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            List<string> filas = Ejecutar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToList();
            }
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Ejecutar("select * from " + ProviderName + " where \"" + Columnas(ProviderName)[0] + "\" = @p1", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            lock (db)
            {
                Params = Comando(CommandText, Params == null ? new object[0] : new object[] { Params }).ExecuteNonQuery();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<string> errores = new List<string>();
            foreach (string sentencia in ((string)Delta).Split('\n').Where(s => s.Trim() != ""))
            {
                if (MaxErrors != -1 && errores.Count > MaxErrors)
                {
                    break;
                }
                try
                {
                    Ejecutar(sentencia);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join("\t", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecutar("insert into salidas values (@p1, @p2)", pStCodProg, DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Ejecutar("insert into rmt values (@p1, @p2)", empresa, string.Join("\t", pDataIN));
            return Convert.ToInt32(Ejecutar("select count(*) from rmt")[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(c => (object)(c + ".exe " + pStParams)).ToArray();
        }
    }
}

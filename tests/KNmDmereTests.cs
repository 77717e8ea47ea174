/*
 * Hosts Servicio in this process on a fixed port and checks each KNmDmere operation end to end. A
 * test builds a client with Conectar, logs in with Ingresar, then compares what KNmDmere hands
 * back with what Servicio computes from its input. The host is static and Servicio keeps one
 * static in-memory database, so tables and rows outlive each test and each Reabrir; every test
 * therefore creates tables under its own names. Reabrir drops the server, after which some calls
 * are expected to reconnect and log in again while others fail with an inactivity message.
 * CortarDurante instead aborts the client's channel in the middle of a slow statement.
 */
namespace KNmDmereBD.Tests
{
    using KNmDmereBD;
    using KNmDmereServer;
    using Midas;
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Drives KNmDmere as a COM client does, against the stand-in app server hosted in this process.
    /// </summary>
    public class KNmDmereTests
    {
        const int Puerto = 18093;
        /// <summary>
        /// Hospedar makes this the only password ProgramLogin accepts; any other second value is
        /// rejected, as the test at 381 checks.
        /// </summary>
        const string Clave = "secreto";
        /// <summary>
        /// A statement that keeps the server busy well past the 300 ms after which CortarDurante drops
        /// the connection.
        /// </summary>
        const string Lenta = "insert into {0} select count(*) from (with recursive q(x) as (select 1 union all select x + 1 from q where x < 5000000) select x from q)";
        /// <summary>
        /// Runs once, when the class is first used, so every test talks to this one host until
        /// Reabrir replaces it.
        /// </summary>
        static ServiceHost host = Servicio.Hospedar(Puerto, Clave);
        object owner;
        /// <summary>
        /// Shared out targets for the helpers: Ingresar and Sql overwrite salida and error, so a
        /// test that reads salida right after Ingresar sees the login output.
        /// </summary>
        object salida;
        string error;

        /// <summary>
        /// Abort drops every open session at once. The new host on the same port gives each
        /// connection a fresh Servicio whose usuario is null, so an earlier login no longer counts
        /// there.
        /// </summary>
        static void Reabrir()
        {
            host.Abort();
            host = Servicio.Hospedar(Puerto, Clave);
        }

        /// <summary>
        /// No login here: any call other than ProgramLogin reaches Servicio without a user and gets
        /// its "La sesión no ha iniciado" fault, which the test at 513 expects as a COMException.
        /// </summary>
        static KNmDmere Conectar()
        {
            KNmDmere objeto = new KNmDmere();
            objeto.Set_Appserver("localhost", Puerto.ToString());
            return objeto;
        }

        /// <summary>
        /// Asserts the return value 0; salida is left as { "ana" }, which is what
        /// Servicio.ProgramLogin returns.
        /// </summary>
        KNmDmere Ingresar()
        {
            KNmDmere objeto = Conectar();
            Assert.Equal(0, objeto.ProgramLogin(new object[] { "ana", Clave }, out salida, out error));
            return objeto;
        }

        /// <summary>
        /// Drops the connection while the server runs Lenta on tabla, then counts the rows that it
        /// left. Mono's host stalls once it fails to answer on the dropped connection, so it is
        /// opened again.
        /// </summary>
        object[] CortarDurante(Action<KNmDmere, string> llamada, string tabla)
        {
            KNmDmere objeto = Ingresar();
            Sql(objeto, "create table " + tabla + " (n)");
            // Reads the private field com by reflection; if that field is renamed, GetField gives
            // null and GetValue throws NullReferenceException here.
            IClientChannel canal = (IClientChannel)typeof(KNmDmere).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objeto);
            // After 300 ms this thread aborts the channel while the main thread is still blocked
            // in the call running Lenta, so that call is expected to fail.
            new Thread(() => { Thread.Sleep(300); canal.Abort(); }).Start();
            Assert.Throws<COMException>(() => llamada(objeto, string.Format(Lenta, tabla)));
            // Runs on the same object, so KNmDmere is expected to get a working channel back.
            // Servicio takes the lock on db for each statement, so this count runs after Lenta's
            // single-row insert is done; "1" means the statement ran once, and a resent statement
            // would leave "2".
            object[] filas = Sql(objeto, "select count(*) from " + tabla);
            Reabrir();
            return filas;
        }

        object[] Sql(IKNmDmere objeto, params object[] datos)
        {
            Assert.Equal(0, objeto.EjecutarSQL(datos, out salida, out error));
            return (object[])salida;
        }

        [Fact]
        public void ProgramLoginAceptaLaClaveYRechazaOtra()
        {
            Ingresar();
            Assert.Equal(new object[] { "ana" }, salida);
            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "ana", "mala" }, out salida, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void EjecutarSQLConValoresYConError()
        {
            KNmDmere objeto = Ingresar();
            Sql(objeto, "create table sql1 (id integer, nombre text)");
            Sql(objeto, "insert into sql1 values (@p1, @p2)", 7, "siete");
            // The row (7, "siete") is read back as the single string "7\tsiete".
            Assert.Equal(new object[] { "7\tsiete" }, Sql(objeto, "select * from sql1"));
            // A missing table gives return value 1, and the SQLite message names the table.
            Assert.Equal(1, objeto.EjecutarSQL(new object[] { "select * from nada" }, out salida, out error));
            Assert.Contains("nada", error);
            Assert.Equal(new object[] { "1" }, CortarDurante((o, lenta) => Sql(o, lenta), "sql2"));
        }

        [Fact]
        public void AS_GetRecordsNormalizaParams()
        {
            IAppServer objeto = Ingresar();
            Sql((IKNmDmere)objeto, "create table rec1 (id integer); insert into rec1 values (1), (2), (3)");
            object parametros = DBNull.Value;
            int registros;
            // With Count -1 every row is returned. The command text was null, yet the result is
            // the whole table, which Servicio builds only from an empty command text. Params is
            // sent as DBNull.Value and is expected back as "".
            Assert.Equal("1\n2\n3", objeto.AS_GetRecords("rec1", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal("", parametros);
            parametros = 1;
            // The value 1 is bound as @p1, so rows 2 and 3 match; Count 1 keeps only "2", and
            // RecsOut is 1.
            Assert.Equal("2", objeto.AS_GetRecords("rec1", 1, out registros, 0, "select * from rec1 where id > @p1", ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdatesDevuelveDBNullOLosErrores()
        {
            KNmDmere objeto = Ingresar();
            int errores;
            // Each line of Delta runs as its own statement. With no errors Servicio returns null,
            // and the test expects KNmDmere to hand back DBNull.Value.
            Assert.Equal(DBNull.Value, objeto.AS_ApplyUpdates("upd1", "create table upd1 (id integer)\ninsert into upd1 values (5)", -1, out errores, ref owner));
            Assert.Equal(new object[] { "5" }, Sql(objeto, "select * from upd1"));
            // The first line fails and the second still runs, since MaxErrors -1 sets no limit;
            // the result is the error text and ErrorCount is 1.
            Assert.Contains("nada", (string)objeto.AS_ApplyUpdates("upd1", "insert into nada values (1)\ninsert into upd1 values (6)", -1, out errores, ref owner));
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { "1" }, CortarDurante((o, lenta) => o.AS_ApplyUpdates("upd2", lenta, -1, out errores, ref owner), "upd2"));
        }

        [Fact]
        public void AS_DataRequestEnviaDBNullComoUnValorVacio()
        {
            KNmDmere objeto = Ingresar();
            // Read together with the Generic test, DBNull.Value is expected to travel as a
            // one-item array holding "", and joining that item gives "".
            Assert.Equal("", objeto.AS_DataRequest("p", DBNull.Value));
            Assert.Equal("a\tb", objeto.AS_DataRequest("p", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParamsYAS_RowRequest()
        {
            KNmDmere objeto = Ingresar();
            Sql(objeto, "create table prov1 (id integer, nombre text); insert into prov1 values (1, 'uno'), (2, 'dos')");
            Assert.Contains("prov1", ((string)objeto.AS_GetProviderNames()).Split(','));
            Assert.Equal("id,nombre", objeto.AS_GetParams("prov1", ref owner));
            // The row is matched on the first column, id, so the value 2 selects (2, "dos").
            Assert.Equal("2\tdos", objeto.AS_RowRequest("prov1", 2, 0, ref owner));
        }

        [Fact]
        public void AS_ExecuteDevuelveLasFilasCambiadas()
        {
            KNmDmere objeto = Ingresar();
            Sql(objeto, "create table exe1 (id integer); insert into exe1 values (1), (2)");
            object parametros = 9;
            // 9 is bound as @p1, and Params comes back holding the count of rows changed, which is
            // both rows here.
            objeto.AS_Execute("exe1", "update exe1 set id = @p1", ref parametros, ref owner);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void GenericEnviaDBNullComoUnValorVacio()
        {
            Assert.Equal(1, Ingresar().Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The server runs in this process, so its clock matches the local one within this
            // one-minute window.
            Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasGuardaElPrograma()
        {
            KNmDmere objeto = Ingresar();
            objeto.ActualizarSalidas("PRG9");
            Assert.Equal(new object[] { "PRG9" }, Sql(objeto, "select codigo from salidas where codigo = @p1", "PRG9"));
        }

        [Fact]
        public void GenerarRMTUsaLaEmpresaAsignada()
        {
            KNmDmere objeto = Ingresar();
            objeto.AsignaEmpresa(new object[] { "EMP1" });
            // The rmt table is shared and the count covers all of its rows, so only a lower bound
            // can be checked.
            Assert.True(objeto.GenerarRMT(new object[] { "r", "1" }) >= 1);
            // The stored datos are the input values joined by tabs, here "r\t1".
            Assert.Equal(new object[] { "EMP1" }, Sql(objeto, "select empresa from rmt where datos = @p1", "r\t1"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Ingresar().BuscarPathProgramaArreglo(new object[] { "A1", "B2" }, "-x", "U", "ana", out salida);
            Assert.Equal(new object[] { "A1.exe -x", "B2.exe -x" }, salida);
        }

        [Fact]
        public void ReconectaEIngresaDeNuevoTrasUnaCaida()
        {
            KNmDmere objeto = Ingresar();
            Reabrir();
            // Right after a drop, EjecutarSQL is expected to fail once; the next call succeeds on
            // a host that answers only after ProgramLogin, so KNmDmere is expected to have logged
            // in again.
            Assert.Throws<COMException>(() => Sql(objeto, "select 1"));
            Assert.Equal(new object[] { "1" }, Sql(objeto, "select 1"));
            Reabrir();
            object parametros = DBNull.Value;
            int registros;
            // Unlike EjecutarSQL, AS_GetRecords is expected to succeed on its first call after a
            // drop.
            Assert.Equal("2", objeto.AS_GetRecords("x", -1, out registros, 0, "select 2", ref parametros, ref owner));
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmDmere objeto = Ingresar();
            objeto.Dispose();
            Assert.Throws<COMException>(() => objeto.BuscarFechaServidor());
        }

        [Fact]
        public void LosErroresLleganComoCOMException()
        {
            Assert.Equal("La sesión no ha iniciado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => Conectar().BuscarFechaServidor()).Message);
            // Without Set_Appserver the call is still expected to end in a COMException.
            Assert.Throws<COMException>(() => new KNmDmere().Generic(DBNull.Value, out salida));
        }

        [Fact]
        public void LasLlamadasSinReintentoFallanTrasUnaCaida()
        {
            object parametros = null;
            // The four calls that are expected not to recover: each one gets a freshly logged-in
            // object before the drop, and its message must end with the inactivity text.
            Action<KNmDmere>[] llamadas = { o => o.AS_Execute("p", "select 1", ref parametros, ref owner), o => o.Generic(DBNull.Value, out salida), o => o.BuscarFechaServidor(), o => o.AS_DataRequest("p", DBNull.Value) };
            foreach (Action<KNmDmere> llamada in llamadas)
            {
                KNmDmere objeto = Ingresar();
                Reabrir();
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => llamada(objeto)).Message);
            }
        }
    }
}

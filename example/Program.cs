// The COM client's part: creates KNmDmere and calls it through IKNmDmere and IAppServer.
// Usage: mono example.exe <host> <port> <user> <password>
namespace KNmDmereEjemplo
{
    using KNmDmereBD;
    using Midas;
    using System;

    class Program
    {
        static void Main(string[] args)
        {
            // One object used through two interfaces: IKNmDmere for the named operations and
            // IAppServer for the AS_ calls.
            KNmDmere objeto = new KNmDmere();
            IKNmDmere cliente = objeto;
            IAppServer servidor = objeto;
            // Host and port come from the command line; this call comes before every other one.
            cliente.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // A return value of 1 means the login was rejected, and the other calls need a
            // session, so the program stops.
            if (cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine("Ingreso rechazado: " + error);
                return;
            }
            cliente.EjecutarSQL(new object[] { "create table if not exists ejemplo (id integer, nombre text)" }, out datos, out error);
            // The statement comes first, and the values after it are bound in order as @p1 and
            // @p2.
            cliente.EjecutarSQL(new object[] { "insert into ejemplo values (@p1, @p2)", 1, "uno" }, out datos, out error);
            cliente.EjecutarSQL(new object[] { "insert into ejemplo values (@p1, @p2)", 2, "dos" }, out datos, out error);
            int registros;
            object parametros = DBNull.Value;
            object owner = null;
            // Count -1 returns every row. DBNull.Value stands for no parameters, and null command
            // text reads the whole table.
            Console.WriteLine(servidor.AS_GetRecords("ejemplo", -1, out registros, 0, null, ref parametros, ref owner));
            Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());
            objeto.Dispose();
        }
    }
}

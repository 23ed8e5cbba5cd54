// Does the desktop client's part: creates KNmPefna and calls every member once through the
// interfaces that a COM client sees. Arguments: host:port service user password.
using System;
using KNmPefnaBD;
using Midas;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Formats a value for the console, recursing into nested object arrays, so { 1, { 2, "x" }
        /// } prints as "[1, [2, x]]".
        /// </summary>
        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "[" + string.Join(", ", Array.ConvertAll(array, Show)) + "]";
        }

        public static int Main(string[] args)
        {
            // Arguments are positional and each missing one takes a default, so with two arguments
            // the user and password are both "demo".
            string hostPort = args.Length > 0 ? args[0] : "localhost:8523";
            string service = args.Length > 1 ? args[1] : "KNmPefnaWCF";
            string user = args.Length > 2 ? args[2] : "demo";
            string password = args.Length > 3 ? args[3] : "demo";
            var component = new KNmPefna();
            // The same object is seen through two interfaces: IKNmPefna for the program members
            // and IAppServer for the provider members.
            IKNmPefna client = component;
            IAppServer appServer = component;
            try
            {
                client.Set_Appserver(hostPort, service);
                object dataOut;
                string error;
                int login = client.ProgramLogin(new object[] { user, password }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: {0} {1} {2}", login, Show(dataOut), error);
                // 1 is the refusal code. The finally block still disposes the component on this
                // early return.
                if (login == 1)
                {
                    return 1;
                }

                // Shared as the ref OwnerData of every provider call; after AS_Execute it is
                // printed as the number of records removed.
                object owner = null;
                int errors, count;
                // Each inner array is one record whose first element is its key, matched by
                // AS_RowRequest (key 2) and AS_Execute (key 1).
                object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                object applied = appServer.AS_ApplyUpdates("empleados", delta, 0, out errors, ref owner);
                // Convert.ToString gives an empty string for DBNull, so that case is printed by
                // name.
                Console.WriteLine("AS_ApplyUpdates: {0} errors={1}", applied is DBNull ? "DBNull" : Show(applied), errors);
                object parameters = "activos";
                // A Count of -1 asks for every record. parameters is passed by ref and may come
                // back changed.
                object records = appServer.AS_GetRecords("empleados", -1, out count, 0, null, ref parameters, ref owner);
                Console.WriteLine("AS_GetRecords: {0} records {1}", count, Show(records));
                Console.WriteLine("AS_GetParams: {0}", Show(appServer.AS_GetParams("empleados", ref owner)));
                Console.WriteLine("AS_GetProviderNames: {0}", Show(appServer.AS_GetProviderNames()));
                Console.WriteLine("AS_RowRequest: {0}", Show(appServer.AS_RowRequest("empleados", 2, 0, ref owner)));
                Console.WriteLine("AS_DataRequest: {0}", Show(appServer.AS_DataRequest("empleados", DBNull.Value)));
                object key = 1;
                appServer.AS_Execute("empleados", "borrar", ref key, ref owner);
                Console.WriteLine("AS_Execute: removed {0}", Show(owner));
                Console.WriteLine("Generic: {0} {1}", client.Generic(new object[] { "a", "b" }, out dataOut), Show(dataOut));
                Console.WriteLine("BuscarFechaServidor: {0}", client.BuscarFechaServidor());
                client.ActualizarSalidas("NOM001");
                Console.WriteLine("ActualizarSalidas: done");
                client.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "/p", "A", user, out dataOut);
                Console.WriteLine("BuscarPathProgramaArreglo: {0}", Show(dataOut));
                Console.WriteLine("GenerarRMT: {0}", client.GenerarRMT(new object[] { "2026", "12" }));
                client.AsignaEmpresa(new object[] { "EMP01" });
                Console.WriteLine("AsignaEmpresa: done");
                int sql = client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: {0} {1} {2}", sql, Show(dataOut), error);
                // finally disposes the component on every path, including an exception, which
                // still propagates to the caller.
                return 0;
            }
            finally
            {
                component.Dispose();
                Console.WriteLine("Dispose: done");
            }
        }
    }
}

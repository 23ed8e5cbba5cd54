using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPefnaBD.Tests
{
    /// <summary>Goes through KNmPefna as the COM client does, against the stand-in server on loopback.</summary>
    public class KNmPefnaTests : IDisposable
    {
        private const string Service = "KNmPefnaWCF";
        private readonly string address;
        private readonly KNmPefna client = new KNmPefna();
        private ServiceHost server;
        /// <summary>
        /// Passed by ref as OwnerData to every provider call; after AS_Execute the test reads it as
        /// the number of records removed.
        /// </summary>
        private object owner;

        public KNmPefnaTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so that the
            // service host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = AppServer.Program.Open(address, Service);
            client.Set_Appserver(address, Service);
        }

        public void Dispose()
        {
            // Abort, unlike Close, drops open sessions without waiting for them.
            client.Dispose();
            server.Abort();
        }

        private int Login(string password, out object dataOut, out string error)
        {
            return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
        }

        /// <summary>Makes the stand-in answer the next AS_ApplyUpdates or EjecutarSQL after the client has given up.</summary>
        private void DelayNextReplyPastTheTimeout()
        {
            // Reads KNmPefna's private field "com" by reflection and casts it to a channel, so
            // this helper depends on that field's name and type. The one-second OperationTimeout
            // is shorter than the 2000 ms the server sleeps, so the client gives up while the
            // server still finishes the work.
            var channel = (IContextChannel)typeof(KNmPefna).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            // Static and swapped back to 0 by the first AS_ApplyUpdates or EjecutarSQL that reads
            // it, so only that one call is slowed.
            AppServer.KNmPefnaService.NextReplyDelay = 2000;
        }

        private void RestartServer()
        {
            // The new host keeps the static records, but it has no session for this client, so the
            // client is no longer logged in there.
            server.Abort();
            server = AppServer.Program.Open(address, Service);
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndRejectsNonArrayInput()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            // A pDataIN that is not an array is expected to fail as a COMException.
            Assert.Throws<COMException>(() => client.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroWithTheErrorTextWhenTheServerHasGone()
        {
            Login();
            server.Abort();
            object dataOut;
            string error;
            // With the server gone, login is expected to answer 0, not the refusal code 1, with
            // dataOut set to 0 and the failure text in error.
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ApplyUpdatesAndGetRecords_NormalizeTheirArguments()
        {
            Login();
            int errors, count;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("apply", delta, 0, out errors, ref owner));
            Assert.Equal(0, errors);

            object parameters = "activos";
            object records = client.AS_GetRecords("apply", -1, out count, 0, null, ref parameters, ref owner);
            Assert.Equal(2, count);
            Assert.Equal(delta, records);
            // The single string is expected to reach the server as a one-element array, which
            // AS_GetParams shows as { "activos" }, while the ref argument comes back as an empty
            // string.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "activos" }, client.AS_GetParams("apply", ref owner));

            parameters = DBNull.Value;
            // DBNull as Params is expected to go out as { "" }. A Count of 1 takes only the first
            // of the two records.
            client.AS_GetRecords("apply", 1, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { "" }, client.AS_GetParams("apply", ref owner));

            DelayNextReplyPastTheTimeout();
            Assert.Throws<COMException>(() => client.AS_ApplyUpdates("apply", new object[] { new object[] { 3, "tres" } }, 0, out errors, ref owner));
            client.AS_GetRecords("apply", -1, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(3, count);
        }

        [Fact]
        public void ProviderNamesRowRequestAndExecute_ReachTheProvider()
        {
            Login();
            int errors;
            client.AS_ApplyUpdates("rows", new object[] { new object[] { 7, "siete" } }, 0, out errors, ref owner);
            Assert.Contains("rows", ((string)client.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { 7, "siete" }, client.AS_RowRequest("rows", 7, 0, ref owner));

            object key = 7;
            client.AS_Execute("rows", "borrar", ref key, ref owner);
            // One record had key 7, so OwnerData comes back as 1.
            Assert.Equal(1, owner);
            Assert.Null(client.AS_RowRequest("rows", 7, 0, ref owner));
        }

        [Fact]
        public void DataRequestAndGeneric_SendDBNullAsOneEmptyString()
        {
            Login();
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("data", DBNull.Value));
            object dataOut;
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void SessionMembers_ReachTheServer()
        {
            Login();
            // Client and server share one clock here, so a minute either way is enough slack.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("NOM001");
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "-x", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "NOM001.exe -x" }, dataOut);
            Assert.Equal(2, client.GenerarRMT(new object[] { "2026", "12" }));
            client.AsignaEmpresa(new object[] { "EMP01" });
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServerResultAndError()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);

            DelayNextReplyPastTheTimeout();
            // After its timeout, the same client is expected to run the next EjecutarSQL normally.
            Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "update t set n = n + 1" }, out dataOut, out error));
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        }

        [Fact]
        public void LostSession_ReconnectsAndLogsInAgainExceptInExecute()
        {
            Login();
            RestartServer();
            object parameters = DBNull.Value;
            int count;
            Assert.Equal(new object[0], client.AS_GetRecords("reconnect", -1, out count, 0, null, ref parameters, ref owner));

            RestartServer();
            object key = 1;
            // AS_Execute is expected to throw after a restart rather than reconnect and retry.
            Assert.Throws<COMException>(() => client.AS_Execute("reconnect", "", ref key, ref owner));
        }

        [Fact]
        public void LostSession_RefusedReloginRaisesItsText()
        {
            object dataOut;
            string error;
            // The first login is refused, so the re-login after the restart is refused as well,
            // and its error text is expected as the exception's message.
            Login("", out dataOut, out error);
            RestartServer();
            object parameters = DBNull.Value;
            int count;
            var ex = Assert.Throws<COMException>(() => client.AS_GetRecords("reconnect", -1, out count, 0, null, ref parameters, ref owner));
            Assert.Equal("Usuario o clave no válidos", ex.Message);
        }

        [Fact]
        public void ServerFault_ReachesEveryMemberAsCOMException()
        {
            object dataOut, none = DBNull.Value;
            string error;
            int count;
            Action[] calls =
            {
                () => client.AS_ApplyUpdates("p", new object[0], 0, out count, ref owner),
                () => client.AS_GetRecords("p", -1, out count, 0, "", ref none, ref owner),
                () => client.AS_DataRequest("p", DBNull.Value),
                () => client.AS_GetProviderNames(),
                () => client.AS_GetParams("p", ref owner),
                () => client.AS_RowRequest("p", 1, 0, ref owner),
                () => client.AS_Execute("p", "", ref none, ref owner),
                () => client.Generic(DBNull.Value, out dataOut),
                () => client.BuscarFechaServidor(),
                () => client.ActualizarSalidas("NOM001"),
                () => client.BuscarPathProgramaArreglo(new object[0], "", "", "", out dataOut),
                () => client.GenerarRMT(new object[0]),
                () => client.AsignaEmpresa(new object[] { "EMP01" }),
                () => client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error),
            };
            foreach (Action call in calls)
            {
                Assert.Equal("Debe iniciar sesión", Assert.Throws<COMException>(call).Message);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            client.Dispose();
            // After Dispose, any call is expected to fail with a message that names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }
    }
}

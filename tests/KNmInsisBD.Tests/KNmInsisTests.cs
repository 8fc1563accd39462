/*
 * Runs xUnit tests against KNmInsis, which Set_Appserver points at a net.tcp server that
 * AppServer.Program.Start opens on a loopback port. ServerFixture starts one host that every test
 * in KNmInsisTests shares, and aborts it when they finish. Most tests sign in through Connect,
 * call one group of KNmInsis methods and check the return values and out parameters. SinRespuesta
 * is put into the private field com of KNmInsis by reflection, so a service call still runs on the
 * server but the caller gets a TimeoutException. One test starts and aborts its own host to see
 * how open instances behave after a server restart.
 */
namespace KNmInsisBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.ServiceModel;
    using Xunit;

    /// <summary>
    /// Servidor de prueba en un puerto libre de loopback, compartido por las pruebas.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the port is chosen before the host
        /// is opened on it.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly ServiceHost Host;

        public ServerFixture()
        {
            Host = AppServer.Program.Start(Port);
        }

        /// <summary>
        /// Binding to port 0 makes the system assign a free loopback port, which is read and then
        /// released so the host can open on it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Abort closes the host at once instead of waiting for sessions, so instances a failed
            // test left open don't delay teardown.
            Host.Abort();
        }
    } //// End of Class ServerFixture

    /// <summary>
    /// Canal que entrega cada llamada al servidor y luego lanza TimeoutException en las del
    /// servicio, como una respuesta que no llega.
    /// </summary>
    class SinRespuesta : RealProxy, IRemotingTypeInfo
    {
        /// <summary>
        /// Every call is first forwarded to this original channel, so the server does the work even
        /// when the caller is then told it timed out.
        /// </summary>
        readonly object canal;

        public SinRespuesta(object canal) : base(typeof(ServiceReference.IKNmInsisWCF))
        {
            this.canal = canal;
        }

        public string TypeName { get; set; }

        /// <summary>
        /// Together with TypeName this lets the transparent proxy be cast to any type the wrapped
        /// channel implements, such as IClientChannel, not only IKNmInsisWCF.
        /// </summary>
        public bool CanCastTo(Type type, object o)
        {
            return type.IsInstanceOfType(canal);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            // The same args array is passed in, so ref and out values the channel writes are the
            // ones returned in the ReturnMessage.
            object result = call.MethodBase.Invoke(canal, args);
            if (call.MethodBase.DeclaringType == typeof(ServiceReference.IKNmInsisWCF))
                return new ReturnMessage(new TimeoutException(), call);
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
    } //// End of Class SinRespuesta

    public class KNmInsisTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public KNmInsisTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Signs in as "ana" and returns the instance even when login fails, so a test can check
        /// login and error and still use or dispose it. The server in AppServer accepts any
        /// non-empty user and password, so "secreta" signs in and "" is refused.
        /// </summary>
        static KNmInsis Connect(int port, string clave, out int login, out object datos, out string error)
        {
            KNmInsis knm = new KNmInsis();
            knm.Set_Appserver("localhost:" + port, "KNmInsisWCF");
            login = knm.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
            return knm;
        }

        KNmInsis Connect()
        {
            int login;
            object datos;
            string error;
            return Connect(server.Port, "secreta", out login, out datos, out error);
        }

        /// <summary>
        /// Asserting 1 before the cast makes a failed statement fail the test here rather than as a
        /// cast error later.
        /// </summary>
        static object[] Sql(KNmInsis knm, string sentencia)
        {
            object datos;
            string error;
            Assert.Equal(1, knm.EjecutarSQL(new object[] { sentencia }, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_SignsInRefusesAndReleases()
        {
            int login;
            object datos;
            string error;
            KNmInsis knm = Connect(server.Port, "secreta", out login, out datos, out error);
            Assert.Equal(1, login);
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            knm.Dispose();
            // After Dispose, a call on the same instance is expected to throw COMException.
            Assert.Throws<COMException>(() => knm.BuscarFechaServidor());

            Connect(server.Port, "", out login, out datos, out error).Dispose();
            Assert.Equal(0, login);
            Assert.Equal("Usuario o clave invalida", error);
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            KNmInsis knm = new KNmInsis();
            knm.Set_Appserver("localhost:" + server.Port, "KNmInsisWCF");
            // Without ProgramLogin the server's Check throws FaultException "Sesion no iniciada",
            // and that text is expected as the COMException message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => knm.GenerarRMT(new object[] { "t", "c", 0 })).Message);
            knm.Dispose();
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsAndDatabaseErrors()
        {
            KNmInsis knm = Connect();
            Sql(knm, "create table Sql1 (a text, b integer)");
            // A statement with no result columns gives its affected-row count as the only value:
            // two rows inserted, so { 2 }.
            Assert.Equal(new object[] { 2 }, Sql(knm, "insert into Sql1 values ('x', 1), ('y', 2)"));
            // Values come flattened row after row, and SQLite integers arrive as long, so two rows
            // of two columns give four items.
            Assert.Equal(new object[] { "x", 1L, "y", 2L }, Sql(knm, "select a, b from Sql1 order by b"));

            object datos;
            string error;
            Assert.Equal(0, knm.EjecutarSQL(new object[] { "select * from NoExiste" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Contains("NoExiste", error);
            knm.Dispose();
        }

        [Fact]
        public void DataSnapReads_SeeTheTable()
        {
            KNmInsis knm = Connect();
            Sql(knm, "create table Lect (id integer, nombre text); insert into Lect values (1, 'uno'), (2, 'dos')");
            int recs;
            object parametros = DBNull.Value, owner = null;
            // With CommandText null the server reads the whole table, and Count -1 sets no row
            // limit; each row is one tab-separated line ending in \n.
            Assert.Equal("1\tuno\n2\tdos\n", knm.AS_GetRecords("Lect", -1, out recs, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recs);
            // The test expects KNmInsis to hand back "" in place of the DBNull.Value passed in.
            Assert.Equal("", parametros);
            Assert.Contains("Lect", ((string)knm.AS_GetProviderNames()).Split(';'));
            Assert.Equal("id;nombre", knm.AS_GetParams("Lect", ref owner));
            // Row 2 is compared as text with the first column of each row, so only the row whose
            // id is 2 is returned.
            Assert.Equal("2\tdos\n", knm.AS_RowRequest("Lect", 2, 0, ref owner));
            Assert.Equal("a;b", knm.AS_DataRequest("Lect", new object[] { "a", "b" }));
            // An object[] is joined with ';', DBNull.Value is expected to give "", and a plain
            // string to throw InvalidCastException.
            Assert.Equal("", knm.AS_DataRequest("Lect", DBNull.Value));
            Assert.Throws<InvalidCastException>(() => knm.AS_DataRequest("Lect", "a"));
            knm.Dispose();
        }

        [Fact]
        public void DataSnapWrites_ApplyUpdatesAndExecute()
        {
            KNmInsis knm = Connect();
            Sql(knm, "create table Escr (id integer, nombre text)");
            int errores;
            object parametros = null, owner = null;
            // Each Delta line is split on tab and inserted as one row; the server returns null,
            // and the test expects the caller to see DBNull.Value.
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("Escr", "1\tuno\n2\tdos\n", 0, out errores, ref owner));
            Assert.Equal(0, errores);
            knm.AS_Execute("Escr", "update Escr set nombre = 'n'", ref parametros, ref owner);
            // The server writes the affected-row count into OwnerData: both rows were updated.
            Assert.Equal(2, owner);
            Assert.Equal(new object[] { 1L, "n", 2L, "n" }, Sql(knm, "select * from Escr order by id"));
            FieldInfo com = typeof(KNmInsis).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            com.SetValue(knm, new SinRespuesta(com.GetValue(knm)).GetTransparentProxy());
            // The insert reaches the server, but the answer comes back as a TimeoutException,
            // which is expected to surface as COMException.
            Assert.Throws<COMException>(() => knm.AS_ApplyUpdates("Escr", "3\ttres\n", 0, out errores, ref owner));
            // The count of 3 shows the row was inserted despite the error, so a failed call does
            // not mean nothing changed.
            Assert.Equal(new object[] { 3L }, Sql(knm, "select count(*) from Escr"));
            knm.Dispose();
        }

        [Fact]
        public void BuscarFechaServidor_IsNow()
        {
            KNmInsis knm = Connect();
            // The server reads local time from SQLite; the one-minute margin on each side covers
            // the round trip and the whole-second precision.
            Assert.InRange(knm.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            knm.Dispose();
        }

        [Fact]
        public void Programas_CountSalidasAndFindPaths()
        {
            KNmInsis knm = Connect();
            // ADI_KNmInsis is created when the server opens its in-memory database, so no create
            // statement is needed.
            Sql(knm, "insert into ADI_KNmInsis (CodProg, Path) values ('P1', '/bin/p1')");
            knm.ActualizarSalidas("P1");
            knm.ActualizarSalidas("P1");
            // Each ActualizarSalidas adds 1 to Salidas, which starts at 0, so two calls give 2.
            Assert.Equal(new object[] { 2L }, Sql(knm, "select Salidas from ADI_KNmInsis where CodProg = 'P1'"));
            object paths;
            knm.BuscarPathProgramaArreglo(new object[] { "P1", "P9" }, "", "", "", out paths);
            // P9 has no row: ExecuteScalar gives null, which Convert.ToString turns into "".
            Assert.Equal(new object[] { "/bin/p1", "" }, (object[])paths);
            knm.Dispose();
        }

        [Fact]
        public void GenerarRMT_TakesTheCurrentNumberOnce()
        {
            KNmInsis knm = Connect();
            // Each table.column key starts at 0; passing 0 matches and moves the counter to 1, so
            // the same 0 then gets 0.
            Assert.Equal(1, knm.GenerarRMT(new object[] { "Tiquetes", "Numero", 0 }));
            Assert.Equal(0, knm.GenerarRMT(new object[] { "Tiquetes", "Numero", 0 }));
            knm.Dispose();
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            KNmInsis knm = Connect();
            knm.AsignaEmpresa(new object[] { "01", "Empresa Uno" });
            // Empresa is static and the host runs in this process, so the test can read it
            // directly.
            Assert.Equal(new object[] { "01", "Empresa Uno" }, AppServer.KNmInsisWCF.Empresa);
            knm.Dispose();
        }

        [Fact]
        public void GenericProcesarProgreso_RoundTrip()
        {
            KNmInsis knm = Connect();
            object datos;
            string error;
            Assert.Equal(1, knm.Generic(DBNull.Value, out datos));
            // The server echoes its input; the test expects DBNull.Value to come back as a single
            // "" element.
            Assert.Equal(new object[] { "" }, (object[])datos);
            Assert.Equal(1, knm.procesar(new object[] { "a", "b", "c" }, out datos, out error));
            Assert.Equal(1, knm.progreso(new object[0], out datos, out error));
            // procesados lives in the per-session service instance, so progreso on the same
            // KNmInsis reports the 3 items sent to procesar.
            Assert.Equal(new object[] { 3 }, (object[])datos);
            knm.Dispose();
        }

        [Fact]
        public void DroppedConnection_LogsInAgainAndResends()
        {
            // A separate port and host keep the abort below from cutting off the shared fixture
            // server.
            int port = ServerFixture.FreePort(), login;
            object datos;
            string error;
            ServiceHost host = AppServer.Program.Start(port);
            KNmInsis valido = Connect(port, "secreta", out login, out datos, out error);
            KNmInsis rechazado = Connect(port, "", out login, out datos, out error);
            host.Abort();
            // The new host on the same port has no sessions, so both clients have lost theirs.
            host = AppServer.Program.Start(port);
            try
            {
                // valido is expected to sign in again and resend, returning 7; rechazado's
                // repeated login fails, and its refusal text is expected as COMException.
                Assert.Equal(new object[] { 7L }, Sql(valido, "select 7"));
                Assert.Equal("Usuario o clave invalida", Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "select 7" }, out datos, out error)).Message);
            }
            finally
            {
                // finally aborts the second host even when an assertion fails.
                host.Abort();
            }
        }
    } //// End of Class KNmInsisTests
} //// End of namespace KNmInsisBD.Tests

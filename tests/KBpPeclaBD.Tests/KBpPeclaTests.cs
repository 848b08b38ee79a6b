using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpPeclaBD.Tests
{
    public class KBpPeclaTests : IDisposable
    {
        const string Service = "KBpPeclaWCF";
        readonly int port;
        ServiceHost host;
        readonly KBpPecla pecla = new KBpPecla();

        public KBpPeclaTests()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped so the
            // host can take that port.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KactusServer.Program.Open(port, Service);
            pecla.Set_Appserver("localhost:" + port, Service);
        }

        public void Dispose()
        {
            pecla.Dispose();
            host.Abort();
        }

        int Login(string user)
        {
            object dataOut;
            string error;
            return pecla.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        void RestartHost()
        {
            // The new host starts with no session, so the server's user is null again, while the
            // static providers dictionary keeps what earlier calls stored.
            host.Close();
            host = KactusServer.Program.Open(port, Service);
        }

        [Fact]
        public void ProgramLogin_ReturnsUser_OrOneWithErrorForEmptyUser()
        {
            object dataOut;
            string error;
            Assert.Equal(1, pecla.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.NotEmpty(error);
            Assert.Equal(0, pecla.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReturnsPacket()
        {
            Login("ana");
            int errorCount, recsOut;
            object ownerData = null, parameters = DBNull.Value;
            // The server returns null here; the test expects the client to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, pecla.AS_ApplyUpdates("Registros", new byte[] { 1, 2, 3 }, -1, out errorCount, ref ownerData));
            Assert.Equal(new byte[] { 1, 2, 3 }, pecla.AS_GetRecords("Registros", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            // The server never touches Params, so this empty string is what the client itself puts
            // back.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderCalls_CarryTheirArgumentsAndReplies()
        {
            Login("ana");
            int errorCount;
            object ownerData = "dueño", parameters = null;
            pecla.AS_ApplyUpdates("Proveedor", new byte[] { 9 }, -1, out errorCount, ref ownerData);
            // The providers dictionary is static and shared by every test in the run, so only
            // membership can be checked.
            Assert.Contains("Proveedor", ((string)pecla.AS_GetProviderNames()).Split(','));
            Assert.Equal("fila", pecla.AS_RowRequest("Proveedor", "fila", 0, ref ownerData));
            Assert.Equal("dueño", pecla.AS_GetParams("Proveedor", ref ownerData));
            Assert.Equal("", pecla.AS_DataRequest("Proveedor", DBNull.Value));
            Assert.Equal("a,b", pecla.AS_DataRequest("Proveedor", new object[] { "a", "b" }));
            pecla.AS_Execute("Proveedor", "select 1", ref parameters, ref ownerData);
            Assert.Equal("select 1", ownerData);
        }

        [Fact]
        public void KactusCalls_CarryTheirArgumentsAndReplies()
        {
            Login("ana");
            object dataOut;
            string error;
            // The server echoes its input and returns its length, so 1 and { "" } show that
            // DBNull.Value went out as a one-element array holding an empty string.
            Assert.Equal(1, pecla.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.InRange(pecla.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(0, pecla.EjecutarSQL(new object[] { "x", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { "x", 1 }, (object[])dataOut);
            Assert.Equal(2, pecla.GenerarRMT(new object[] { "a", "b" }));
            // This call must come before BuscarPathProgramaArreglo, which builds
            // company/program.exe from this session's company; here that gives EMP1/nomina.exe.
            pecla.AsignaEmpresa(new object[] { "EMP1" });
            pecla.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "EMP1/nomina.exe" }, (object[])dataOut);
            pecla.ActualizarSalidas("nomina");
        }

        [Fact]
        public void LostSession_GetRecordsLogsInAgain()
        {
            Login("ana");
            int errorCount, recsOut;
            object ownerData = null, parameters = new object[] { "p" };
            pecla.AS_ApplyUpdates("Perdida", new byte[] { 4, 5 }, -1, out errorCount, ref ownerData);
            // After the restart the server faults calls until a new login, and the stored packet
            // survives in the static dictionary. Getting it back therefore shows that the client
            // logged in again and retried.
            RestartHost();
            Assert.Equal(new byte[] { 4, 5 }, pecla.AS_GetRecords("Perdida", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void LostSession_GenericSaysInactivity()
        {
            Login("ana");
            RestartHost();
            object dataOut;
            // The same lost session must instead surface from Generic as a COMException about
            // inactivity.
            COMException ex = Assert.Throws<COMException>(() => pecla.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("tiempo de inactividad", ex.Message);
        }

        [Fact]
        public void CallBeforeLogin_CarriesServerFault()
        {
            COMException ex = Assert.Throws<COMException>(() => pecla.GenerarRMT(new object[] { "a" }));
            Assert.Contains("ProgramLogin", ex.Message);
        }

        [Fact]
        public void CallAfterDispose_Fails()
        {
            Login("ana");
            // The fixture's Dispose calls pecla.Dispose again, so this test also needs a second
            // Dispose to pass without throwing.
            pecla.Dispose();
            Assert.Throws<COMException>(() => pecla.BuscarFechaServidor());
        }
    }
}

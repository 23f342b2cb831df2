using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmViaNiBD;
using Xunit;

namespace KNmViaNiBD.Tests
{
    /// <summary>
    /// Drives KNmViaNi as the desktop client does, against the stand-in application server,
    /// which each test starts in-process on a free loopback port.
    /// </summary>
    public class KNmViaNiTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        /// <summary>
        /// Created before the host exists; it is only pointed at the server once the port is known.
        /// </summary>
        private readonly KNmViaNi client = new KNmViaNi();
        private object dataOut;
        private string error;
        /// <summary>
        /// Starts as "own" so AS_GetParams can be checked against a known value, giving "P:own".
        /// </summary>
        private object ownerData = "own";
        private int count;

        public KNmViaNiTests()
        {
            // Binding to port 0 lets the system choose an unused loopback port, which is read back
            // and released so the server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            host = AppServer.Program.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        private void Login()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        /// <summary>
        /// A new host on the same port means new sessions, so the server forgets who logged in and
        /// everything it kept.
        /// </summary>
        private void RestartServer()
        {
            host.Close();
            host = AppServer.Program.Open(port);
        }

        [Fact]
        public void ProgramLogin_returns_the_servers_result_and_answer()
        {
            Login();
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_refused_gives_1_and_lost_connection_gives_0_with_the_error_text()
        {
            Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Login refused: no user given", error);

            // With the server gone, the expected result is 0 rather than 1, with dataOut set to 0
            // and the error text filled in.
            host.Close();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_clock()
        {
            Login();
            DateTime before = DateTime.Now.AddSeconds(-1);
            // Client and server share one machine and clock, so a one-second margin either side is
            // enough.
            Assert.InRange(client.BuscarFechaServidor(), before, DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            Login();
            client.AsignaEmpresa(new object[] { "ACME" });
            client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            Assert.Equal(new object[] { "ana@ACME: SELECT 1" }, dataOut);
        }

        [Fact]
        public void Generic_returns_the_servers_result_and_answer()
        {
            Login();
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_gives_one_answer_per_program()
        {
            Login();
            client.AsignaEmpresa(new object[] { "ACME" });
            // Each program becomes "/" + company + "/" + program + " " + params, for example
            // "/ACME/NOM001 -x".
            client.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "-x", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/ACME/NOM001 -x", "/ACME/NOM002 -x" }, dataOut);
        }

        [Fact]
        public void ActualizarSalidas_is_recorded_by_the_server()
        {
            Login();
            client.ActualizarSalidas("NOM001");
            object parameters = "";
            Assert.Equal("NOM001", client.AS_GetRecords("Salidas", -1, out count, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void GenerarRMT_returns_the_servers_result()
        {
            Login();
            // "ab" and "c" join to "abc", whose length is 3.
            Assert.Equal(3, client.GenerarRMT(new object[] { "ab", "c" }));
        }

        [Fact]
        public void EjecutarSQL_returns_the_servers_result_answer_and_error()
        {
            Login();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // No company was assigned, so the company part between "@" and ":" is empty.
            Assert.Equal(new object[] { "ana@: SELECT 1" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("No SQL text given", error);
        }

        [Fact]
        public void Providers_read_what_is_written_through_them()
        {
            Login();
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("P", "delta", 0, out count, ref ownerData));
            Assert.Equal(0, count);
            object parameters = "x";
            client.AS_Execute("P", "cmd", ref parameters, ref ownerData);
            Assert.Equal("P:cmd:x", parameters);

            // Only AS_ApplyUpdates stores anything, so "P" is the only provider name.
            Assert.Equal("P", client.AS_GetProviderNames());
            Assert.Equal("P:own", client.AS_GetParams("P", ref ownerData));
            // Returns the delta stored above, and the count of 1 marks that something was kept.
            Assert.Equal("delta", client.AS_GetRecords("P", -1, out count, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(1, count);
        }

        [Fact]
        public void AS_DataRequest_and_AS_RowRequest_return_the_servers_answer()
        {
            Login();
            Assert.Equal("P[2]a,b", client.AS_DataRequest("P", new object[] { "a", "b" }));
            Assert.Equal("P:row:3", client.AS_RowRequest("P", "row", 3, ref ownerData));
        }

        [Fact]
        public void Arguments_are_shaped_for_the_contract()
        {
            Login();
            // DBNull becomes a one-element array holding "", so Generic echoes { "" } and returns
            // 1.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            // The same shaping gives "P[1]", followed by the empty joined text.
            Assert.Equal("P[1]", client.AS_DataRequest("P", DBNull.Value));

            object parameters = "x";
            // A null command text arrives as "" and the single value "x" as a one-element array,
            // so OwnerData becomes "(x)".
            client.AS_GetRecords("P", -1, out count, 0, null, ref parameters, ref ownerData);
            Assert.Equal("(x)", ownerData);
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // DBNull parameters arrive as an empty array, giving "SELECT()".
            client.AS_GetRecords("P", -1, out count, 0, "SELECT", ref parameters, ref ownerData);
            Assert.Equal("SELECT()", ownerData);
        }

        [Fact]
        public void A_lost_connection_is_rebuilt_and_logged_in_again()
        {
            // Under Mono the first call after the server is lost raises a TimeoutException, and
            // later ones an IOException: only the first can be recovered.
            Login();
            client.AS_ApplyUpdates("P", "delta", 0, out count, ref ownerData);
            RestartServer();
            object parameters = "";
            // The session and its kept delta are gone, so after the rebuild and new login the
            // records are null and the count is 0.
            Assert.Null(client.AS_GetRecords("P", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal(0, count);

            // A write that times out is not sent again, but the channel is rebuilt for the next call.
            RestartServer();
            COMException timedOut = Assert.Throws<COMException>(() => client.AS_ApplyUpdates("P", "delta", 0, out count, ref ownerData));
            Assert.StartsWith("System.TimeoutException", timedOut.Message);
            // The timed-out delta was never stored, so the rebuilt session still has no records.
            Assert.Null(client.AS_GetRecords("P", -1, out count, 0, "", ref parameters, ref ownerData));

            client.AsignaEmpresa(new object[] { "ACME" });
            RestartServer();
            // The first call after the restart times out, and the next one logs in again.
            timedOut = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.StartsWith("System.TimeoutException", timedOut.Message);
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The new login restores the user but not the company, so the answer reads "ana@:".
            Assert.Equal(new object[] { "ana@: SELECT 1" }, dataOut);

            RestartServer();
            COMException lost = Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
            // Only the exception type name at the start of the message is checked.
            Assert.Matches(@"^System\.[\w.]*Exception", lost.Message);
        }

        [Fact]
        public void A_refused_login_again_after_a_lost_connection_is_a_COMException_with_the_servers_text()
        {
            // The refused login is still the one replayed when the channel is rebuilt after the
            // restart.
            client.ProgramLogin(new object[] { "" }, out dataOut, out error);
            RestartServer();
            object parameters = "";
            COMException refused = Assert.Throws<COMException>(() => client.AS_GetRecords("P", -1, out count, 0, "", ref parameters, ref ownerData));
            // The server's refusal text becomes the message of the COMException.
            Assert.Equal("Login refused: no user given", refused.Message);
        }

        [Fact]
        public void Errors_become_COMExceptions()
        {
            // Without a login the server's fault text is passed through unchanged as the
            // COMException message.
            COMException fault = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.Equal("No user is logged in in this session", fault.Message);

            Login();
            COMException cast = Assert.Throws<COMException>(() => client.AS_DataRequest("P", "not an array"));
            // A value that is not an object[] fails the cast, and the message begins with the
            // exception's type name.
            Assert.StartsWith("System.InvalidCastException", cast.Message);
            cast = Assert.Throws<COMException>(() => client.Generic("not an array", out dataOut));
            Assert.StartsWith("System.InvalidCastException", cast.Message);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            Login();
            client.Dispose();
            COMException closed = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            // After Dispose, every call fails with a message that starts with
            // ObjectDisposedException.
            Assert.StartsWith("System.ObjectDisposedException", closed.Message);
        }
    }
}

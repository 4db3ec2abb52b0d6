/*
 * Runs KNmPcrea against AppServer hosted inside the test process, which is opened once per test
 * class through the Servidor fixture. xUnit builds a new test-class instance for each test, so
 * each test gets a fresh KNmPcrea and disposes of it afterwards, while every test shares the host
 * and its rows. Conectar points the client at the host and logs in. Consola captures what the
 * server writes, which works only because server and tests share one Console. Reiniciar drops
 * links so that the retry and timeout paths can be checked.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPcreaBD;
using Xunit;

namespace KNmPcreaBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in the test process on a free loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Stays fixed for the fixture's life: Reiniciar reopens on this same port, so clients keep
        /// their address.
        /// </summary>
        public readonly int Puerto;
        private ServiceHost host;

        public Servidor()
        {
            // Binding to port 0 makes the operating system choose a free port. The listener is
            // then stopped so that AppServer can bind to that port itself.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServer.AppServer.Abrir(Puerto);
        }

        /// <summary>
        /// Drops every open link: the host is aborted and opened again on the same port. Mono's
        /// listener starts its next accept on a pool thread after each connection, and aborting it
        /// at that moment ends the process, so that accept is given a moment first.
        /// </summary>
        public void Reiniciar()
        {
            Thread.Sleep(100);
            host.Abort();
            host = AppServer.AppServer.Abrir(Puerto);
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    /// <summary>
    /// Each test drives one KNmPcrea as the desktop program does, and disposes of it at the end, so
    /// that its session does not count against the server's open sessions.
    /// </summary>
    public class KNmPcreaTests : IClassFixture<Servidor>, IDisposable
    {
        private readonly Servidor servidor;
        /// <summary>
        /// xUnit creates this class once per test, so this field is a new KNmPcrea each time.
        /// </summary>
        private readonly KNmPcrea pcrea = new KNmPcrea();

        public KNmPcreaTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        public void Dispose()
        {
            pcrea.Dispose();
            // Mono's listener loses a new connection when it arrives while the server still holds
            // a channel that is closing, so the server is given a moment to close this one.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Returns the same field, so a test can chain a call onto it. The assertion makes a
        /// refused login fail the test right here.
        /// </summary>
        private KNmPcrea Conectar()
        {
            pcrea.Set_Appserver("localhost", servidor.Puerto.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, pcrea.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return pcrea;
        }

        /// <summary>
        /// Console.Out is restored in the finally block, so a throwing call does not leave later
        /// output captured.
        /// </summary>
        private static string Consola(Action llamada)
        {
            TextWriter anterior = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                llamada();
            }
            finally
            {
                Console.SetOut(anterior);
            }
            return salida.ToString();
        }

        [Fact]
        public void ProgramLoginAcceptsUserAndRefusesEmptyUser()
        {
            // The login is done by hand rather than through Conectar, because this test inspects
            // dataOut and error. AppServer echoes the first item back and refuses an empty user
            // with 1.
            pcrea.Set_Appserver("localhost", servidor.Puerto.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, pcrea.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, pcrea.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario vacio", error);
        }

        [Fact]
        public void Generic()
        {
            object dataOut;
            Assert.Equal(2, Conectar().Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // Client and server run on one machine, so a one-minute window allows only for call
            // time.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Conectar();
            Assert.Contains("ActualizarSalidas P01", Consola(() => pcrea.ActualizarSalidas("P01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object dataOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "P01" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            Conectar();
            Assert.Contains("AsignaEmpresa E1", Consola(() => pcrea.AsignaEmpresa(new object[] { "E1" })));
        }

        [Fact]
        public void EjecutarSQL()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Conectar().EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AppliedRowsComeBackFromGetRecordsUnderTheirProvider()
        {
            Conectar();
            // The provider name is made unique because AppServer's rows are static. Every test and
            // every reopened host in the process shares them, so a fixed name would pick up rows
            // from other tests.
            string proveedor = "P" + Guid.NewGuid().ToString("N");
            int cuenta;
            object owner = null;
            object parametros = DBNull.Value;
            // AppServer returns null here, and the test expects KNmPcrea to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, pcrea.AS_ApplyUpdates(proveedor, new object[] { "uno", "dos" }, 0, out cuenta, ref owner));
            // A Count of -1 asks for all rows. cuenta then holds RecsOut, which is 2 for the two
            // rows sent.
            Assert.Equal(new object[] { "uno", "dos" }, pcrea.AS_GetRecords(proveedor, -1, out cuenta, 0, "", ref parametros, ref owner));
            Assert.Equal(2, cuenta);
            // AppServer joins the provider names with commas, so this is a substring check.
            Assert.Contains(proveedor, (string)pcrea.AS_GetProviderNames());
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal(new object[] { "d" }, Conectar().AS_DataRequest("P", new object[] { "d" }));
        }

        [Fact]
        public void AS_GetParams()
        {
            object owner = "o";
            // AppServer returns OwnerData as it was sent.
            Assert.Equal("o", Conectar().AS_GetParams("P", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            object owner = null;
            Assert.Equal("fila", Conectar().AS_RowRequest("P", "fila", 0, ref owner));
        }

        [Fact]
        public void AS_Execute()
        {
            object parametros = null;
            object owner = null;
            Conectar().AS_Execute("P", "orden", ref parametros, ref owner);
            // AppServer writes CommandText into Params, so "orden" comes back through the ref
            // argument.
            Assert.Equal("orden", parametros);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Conectar();
            // The class's Dispose disposes pcrea again after this test, so a repeated Dispose must
            // not throw.
            pcrea.Dispose();
            object dataOut;
            // The test expects the failure to be wrapped in a COMException whose message names the
            // inner exception type.
            COMException e = Assert.Throws<COMException>(() => pcrea.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("ObjectDisposedException", e.Message);
        }

        [Fact]
        public void ServerFaultIsComExceptionWithItsMessageAndNoRetry()
        {
            object parametros = "";
            object owner = null;
            int cuenta;
            // "Vacio" never received rows, so AppServer throws a FaultException. Its text is
            // expected to arrive as the COMException message unchanged.
            COMException e = Assert.Throws<COMException>(() => Conectar().AS_GetRecords("Vacio", 0, out cuenta, 0, "", ref parametros, ref owner));
            Assert.Equal("No rows for provider Vacio", e.Message);
        }

        [Fact]
        public void ArgumentsAreShapedForTheContract()
        {
            Conectar();
            string proveedor = "P" + Guid.NewGuid().ToString("N");
            int cuenta;
            object owner = null;
            // A single string is passed as Delta. It is expected to arrive as a one-item array, so
            // exactly one row is stored.
            pcrea.AS_ApplyUpdates(proveedor, "uno", 0, out cuenta, ref owner);
            // A null CommandText is sent as "", a single value or DBNull as a one-item array.
            object parametros = 5;
            Assert.Equal(new object[] { "uno" }, pcrea.AS_GetRecords(proveedor, 0, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            pcrea.AS_GetRecords(proveedor, 0, out cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            // DBNull is sent as { "" }.
            Assert.Equal(new object[] { "" }, pcrea.AS_DataRequest("P", DBNull.Value));
            object dataOut;
            // Generic returns the length of what arrives, so 1 shows that DBNull was sent as a
            // one-item array.
            Assert.Equal(1, pcrea.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void WrongArgumentType()
        {
            Conectar();
            object dataOut;
            // A string where an array is expected gives a COMException naming InvalidCastException
            // here. AS_DataRequest, by contrast, is expected to throw InvalidCastException
            // unwrapped.
            COMException e = Assert.Throws<COMException>(() => pcrea.BuscarPathProgramaArreglo("P01", "", "", "", out dataOut));
            Assert.Contains("InvalidCastException", e.Message);
            Assert.Throws<InvalidCastException>(() => pcrea.AS_DataRequest("P", "d"));
        }

        [Fact]
        public void DroppedLinkIsRebuiltByRetryingCalls()
        {
            Conectar();
            string proveedor = "P" + Guid.NewGuid().ToString("N");
            int cuenta;
            object owner = null;
            object parametros = "";
            // This row survives the restarts below, because Reiniciar replaces only the host and
            // not the static rows.
            pcrea.AS_ApplyUpdates(proveedor, "uno", 0, out cuenta, ref owner);

            servidor.Reiniciar();
            // A read after the link is dropped is expected to succeed, with the stored row still
            // there.
            Assert.Equal(new object[] { "uno" }, pcrea.AS_GetRecords(proveedor, 0, out cuenta, 0, "", ref parametros, ref owner));

            // Mono reports a dropped link as a timeout. A call that changes data is not sent again
            // after a timeout, because the server may already have run it.
            servidor.Reiniciar();
            COMException e = Assert.Throws<COMException>(() => pcrea.AS_ApplyUpdates(proveedor, "dos", 0, out cuenta, ref owner));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);

            // Logs in again after the failed call, so that the next restart drops a fresh, working
            // link. EjecutarSQL and Generic are each expected to give the same timeout message as
            // AS_ApplyUpdates.
            Conectar();
            servidor.Reiniciar();
            object dataOut;
            string error;
            e = Assert.Throws<COMException>(() => pcrea.EjecutarSQL(new object[] { "q" }, out dataOut, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);

            Conectar();
            servidor.Reiniciar();
            e = Assert.Throws<COMException>(() => pcrea.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void CallBeforeSetAppserverIsComExceptionNamingNullReference()
        {
            object dataOut;
            // Without Set_Appserver no channel exists, so the call is expected to fail with a
            // COMException naming NullReferenceException.
            COMException e = Assert.Throws<COMException>(() => pcrea.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("NullReferenceException", e.Message);
        }
    }
}

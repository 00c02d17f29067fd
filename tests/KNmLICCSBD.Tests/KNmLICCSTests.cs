/*
 * Hosts the server class inside the test process on a free loopback port and drives it through
 * KNmLICCS, so each assertion checks both the server's computed answer and how the client hands it
 * back, such as faults raised as COMException and DBNull arguments acting as an empty filter.
 * Conectar returns a client with or without a completed ProgramLogin. Login state lives in each
 * server session, but provider records sit in a static table, so rows written by one client are
 * seen by every other and survive a host restart within the process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmLICCSBD.Servidor;
using Xunit;

namespace KNmLICCSBD.Tests
{
    /// <summary>
    /// Cada prueba abre el stand-in en su propio puerto y usa KNmLICCS por Set_Appserver, de modo
    /// que cada llamada pasa por ServiceWrapper y net.tcp.
    /// </summary>
    public class KNmLICCSTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;

        public KNmLICCSTests()
        {
            // Binding to port 0 makes the system pick an unused port. The listener is stopped
            // right away so the port is free again before the host binds it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = KNmLICCSWCF.Abrir(puerto);
        }

        public void Dispose()
        {
            // Abort tears the host down at once without waiting for open sessions to close, so a
            // test that leaves clients connected does not hold up the next one.
            host.Abort();
        }

        private KNmLICCS Conectar(bool iniciarSesion = true)
        {
            KNmLICCS cliente = new KNmLICCS();
            cliente.Set_Appserver("127.0.0.1", puerto.ToString());
            object datos;
            string error;
            if (iniciarSesion)
                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "clave" }, out datos, out error));
            return cliente;
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOError()
        {
            KNmLICCS cliente = Conectar(false);
            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario o clave no validos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ADMIN" }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void LlamadaSinSesion_LanzaCOMExceptionConElTextoDelServidor()
        {
            KNmLICCS cliente = Conectar(false);
            // With no login, Atender throws FaultException("Sesion no iniciada"); the client is
            // expected to raise it as a COMException carrying the same text.
            COMException ex = Assert.Throws<COMException>(() => cliente.AS_GetProviderNames());
            Assert.Equal("Sesion no iniciada", ex.Message);
        }

        [Fact]
        public void ApplyUpdatesYGetRecords()
        {
            KNmLICCS cliente = Conectar();
            int errores, cuantos;
            object dueno = null;
            // The string delta becomes three rows: uno, dos, tres. The server returns null, and
            // the client is expected to turn that into DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("registros", "uno\ndos\ntres", 0, out errores, ref dueno));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            Assert.Equal("uno\ndos\ntres", cliente.AS_GetRecords("registros", -1, out cuantos, 0, null, ref parametros, ref dueno));
            Assert.Equal(3, cuantos);
            // DBNull.Value parameters act as an empty filter, which every row contains. On return,
            // the client is expected to hand back "" in the ref argument.
            Assert.Equal("", parametros);

            parametros = "o";
            // With filter "o", only "uno" and "dos" contain an o, so "tres" is dropped.
            Assert.Equal("uno\ndos", cliente.AS_GetRecords("registros", -1, out cuantos, 0, "", ref parametros, ref dueno));
            parametros = DBNull.Value;
            // With Count 1 and an empty filter, Take(1) keeps only the first stored row.
            Assert.Equal("uno", cliente.AS_GetRecords("registros", 1, out cuantos, 0, "", ref parametros, ref dueno));
            Assert.Equal(1, cuantos);

            // A non-string delta is returned unchanged with ErrorCount 1, and nothing is stored.
            Assert.Equal(7, cliente.AS_ApplyUpdates("registros", 7, 0, out errores, ref dueno));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void LlamadasDeProveedor()
        {
            KNmLICCS cliente = Conectar();
            int errores;
            object dueno = null;
            // After these rows, the server's checks give: substring "c" matches ac and bc (2);
            // prefix "ac" matches ac; "a" is removed from ab and ac, leaving one row.
            cliente.AS_ApplyUpdates("proveedor", "ab\nac\nbc", 0, out errores, ref dueno);

            Assert.Contains("proveedor", ((string)cliente.AS_GetProviderNames()).Split('\n'));
            Assert.Equal(3, cliente.AS_GetParams("proveedor", ref dueno));
            Assert.Equal("ac", cliente.AS_RowRequest("proveedor", "ac", 0, ref dueno));
            Assert.Null(cliente.AS_RowRequest("proveedor", "z", 0, ref dueno));
            Assert.Equal(2, cliente.AS_DataRequest("proveedor", new object[] { "c" }));
            // DBNull.Value is expected to reach the server as an empty filter, which matches all
            // three rows. A plain string is expected to fail in the client with
            // InvalidCastException.
            Assert.Equal(3, cliente.AS_DataRequest("proveedor", DBNull.Value));
            Assert.Throws<InvalidCastException>(() => cliente.AS_DataRequest("proveedor", "c"));

            object parametros = null;
            cliente.AS_Execute("proveedor", "a", ref parametros, ref dueno);
            Assert.Equal(2, parametros);
            Assert.Equal(1, cliente.AS_GetParams("proveedor", ref dueno));
        }

        [Fact]
        public void OtrasLlamadas()
        {
            KNmLICCS cliente = Conectar();
            object salida;
            string error;
            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
            // The server echoes pDataIN, so the output shows that the client is expected to send
            // DBNull.Value as a one-element array holding "".
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);

            // Client and server share the machine's clock, so the server's DateTime.Now lies
            // within a minute of the local one.
            Assert.True(Math.Abs((cliente.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);

            cliente.BuscarPathProgramaArreglo(new object[] { "nomina" }, "T", "A", "ADMIN", out salida);
            // The server runs in this process, so its CurrentDirectory is the same one the
            // expected path is built from.
            Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "nomina.exe") }, (object[])salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));

            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia vacia", error);

            // ActualizarSalidas and AsignaEmpresa return nothing, so their only visible effect is
            // the console line from Atender. Console.Out is swapped in this process and restored
            // in finally.
            TextWriter consola = Console.Out;
            StringWriter capturada = new StringWriter();
            Console.SetOut(capturada);
            try
            {
                cliente.ActualizarSalidas("PRG01");
                cliente.AsignaEmpresa(new object[] { "EMP07" });
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("ActualizarSalidas(PRG01)", capturada.ToString());
            Assert.Contains("AsignaEmpresa([EMP07])", capturada.ToString());
        }

        [Fact]
        public void TrasPerderLaConexion_ReconectaEIniciaSesionDeNuevo()
        {
            KNmLICCS registros = Conectar(), sql = Conectar(), fecha = Conectar(), delta = Conectar();
            int errores, cuantos;
            object dueno = null, salida;
            string error;
            registros.AS_ApplyUpdates("reconexion", "fila", 0, out errores, ref dueno);

            // Restarting the host on the same port breaks every client session. The static table
            // keeps "fila", but the new sessions start without a login.
            host.Abort();
            host = KNmLICCSWCF.Abrir(puerto);

            object parametros = DBNull.Value;
            // The first read after the restart is expected to reconnect, log in again and succeed
            // without any error.
            Assert.Equal("fila", registros.AS_GetRecords("reconexion", -1, out cuantos, 0, "", ref parametros, ref dueno));
            // BuscarFechaServidor is expected to fail once with the inactivity message rather than
            // retry.
            COMException ex = Assert.Throws<COMException>(() => fecha.BuscarFechaServidor());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);

            // Tras un timeout la escritura no se repite, pero la sesion nueva queda lista
            ex = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.EndsWith("ingrese nuevamente", ex.Message);
            // The failed call is expected to leave a new logged-in session, so the same call
            // succeeds next time.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            ex = Assert.Throws<COMException>(() => delta.AS_ApplyUpdates("reconexion", "otra", 0, out errores, ref dueno));
            Assert.EndsWith("ingrese nuevamente", ex.Message);
            // Still only "fila": the ApplyUpdates that failed above was not replayed. The next
            // line then stores "otra".
            Assert.Equal("fila", registros.AS_GetRecords("reconexion", -1, out cuantos, 0, "", ref parametros, ref dueno));
            Assert.Equal(DBNull.Value, delta.AS_ApplyUpdates("reconexion", "otra", 0, out errores, ref dueno));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmLICCS cliente = Conectar();
            cliente.Dispose();
            // After Dispose, any call is expected to fail with COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());

            KNmLICCS huerfano = Conectar();
            host.Abort();
            // The channel is already broken when Dispose runs; the test only requires that Dispose
            // does not throw.
            huerfano.Dispose();
        }
    }
}

/*
 * Runs the KNmPreah client against the server process started by ServidorFixture, and xUnit shares
 * that one process across the class. Most tests log in through Ingresar and then check that calls
 * reach the server and return its values, including how null and DBNull.Value are expected to come
 * back. The other tests check how failures show up: server faults, rejected logins and an
 * unreachable server, with server restarts through Reiniciar in between. The server keeps
 * providers in static dictionaries, so rows stored by one test stay visible to later tests until a
 * restart.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPreahBD.Tests
{
    public class KNmPreahTests : IClassFixture<ServidorFixture>
    {
        /// <summary>
        /// Because of IClassFixture, the tests of this class share one server process and its port.
        /// </summary>
        private readonly ServidorFixture servidor;

        public KNmPreahTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        private KNmPreah Conectar(string clave, out object datosSalida, out string error, out int resultado)
        {
            KNmPreah kactus = new KNmPreah();
            kactus.Set_Appserver("localhost:" + servidor.Puerto, "KNmPreahWCF");
            resultado = kactus.ProgramLogin(new object[] { "usuario", clave }, out datosSalida, out error);
            return kactus;
        }

        /// <summary>
        /// A nonempty user and key pass ServidorKactus.ProgramLogin with 0. If the server rejects
        /// them, the assertion stops the test here.
        /// </summary>
        private KNmPreah Ingresar()
        {
            object datosSalida;
            string error;
            int resultado;
            KNmPreah kactus = Conectar("clave", out datosSalida, out error, out resultado);
            Assert.Equal(0, resultado);
            return kactus;
        }

        /// <summary>
        /// The server's AS_ApplyUpdates appends the rows, ignores MaxErrors, always reports
        /// ErrorCount 0 and returns null, which the tests expect back as DBNull.Value.
        /// </summary>
        private static object Guardar(KNmPreah kactus, string proveedor, object[] filas)
        {
            int errores;
            object propietario = null;
            return kactus.AS_ApplyUpdates(proveedor, filas, -1, out errores, ref propietario);
        }

        /// <summary>
        /// A negative cuantos reads every stored row, and a value n of 0 or more reads the first
        /// Math.Min(n, stored) rows. parametros is passed by ref so the tests can check what the
        /// call leaves in it.
        /// </summary>
        private static object[] Leer(KNmPreah kactus, string proveedor, int cuantos, ref object parametros, out int registros)
        {
            object propietario = null;
            return (object[])kactus.AS_GetRecords(proveedor, cuantos, out registros, 0, null, ref parametros, ref propietario);
        }

        [Fact]
        public void ProgramLoginDevuelveLosDatosDelServidorOSuRechazo()
        {
            object datosSalida;
            string error;
            int resultado;
            using (KNmPreah kactus = Conectar("clave", out datosSalida, out error, out resultado))
            {
                // An accepted login gives 0, the user name as the only element of datosSalida and
                // an empty error, as ProgramLogin sets them.
                Assert.Equal(0, resultado);
                Assert.Equal(new object[] { "usuario" }, (object[])datosSalida);
                Assert.Equal("", error);
            }
            // An empty key fails the server's nonempty check and gives 1 and the server's message.
            // The test expects the client to return this result without throwing.
            using (KNmPreah kactus = Conectar("", out datosSalida, out error, out resultado))
            {
                Assert.Equal(1, resultado);
                Assert.Equal("Usuario o clave vacios", error);
            }
        }

        [Fact]
        public void AplicaYLeeRegistrosConvirtiendoNullYParams()
        {
            using (KNmPreah kactus = Ingresar())
            {
                // The server returns null here, and the assertion expects the client to turn it
                // into DBNull.Value.
                Assert.Equal(DBNull.Value, Guardar(kactus, "clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }));
                // DBNull.Value is sent as Params, and the asserts below expect it back as an empty
                // string.
                object parametros = DBNull.Value;
                int registros;
                object[] filas = Leer(kactus, "clientes", -1, ref parametros, out registros);
                Assert.Equal(2, registros);
                Assert.Equal(new object[] { 1, "Ana" }, (object[])filas[0]);
                Assert.Equal(new object[] { 2, "Luis" }, (object[])filas[1]);
                Assert.Equal("", parametros);
                // Count 1 gives GetRange(0, Math.Min(1, 2)), which keeps only {1, "Ana"}. Params
                // set to 7 is still expected back as an empty string.
                parametros = 7;
                filas = Leer(kactus, "clientes", 1, ref parametros, out registros);
                Assert.Equal(1, registros);
                Assert.Single(filas);
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void LlamadasMidasLleganAlServidor()
        {
            using (KNmPreah kactus = Ingresar())
            {
                // Appends two one-column rows, so index 1 in AS_RowRequest is {"B2"}. This step
                // also creates the provider key, and without it the server's Filas would fault on
                // AS_Execute, AS_GetParams and AS_DataRequest.
                Guardar(kactus, "productos", new object[] { new object[] { "A1" }, new object[] { "B2" } });
                Assert.Contains("productos", (object[])kactus.AS_GetProviderNames());
                object propietario = null;
                Assert.Equal(new object[] { "B2" }, (object[])kactus.AS_RowRequest("productos", 1, 0, ref propietario));
                // AS_Execute stores the command text and Params as a pair under the provider, and
                // AS_GetParams returns that pair, so guardados[0] is the text and guardados[1] is
                // the array sent.
                object parametros = new object[] { "x", 5 };
                kactus.AS_Execute("productos", "UPDATE productos", ref parametros, ref propietario);
                object[] guardados = (object[])kactus.AS_GetParams("productos", ref propietario);
                Assert.Equal("UPDATE productos", guardados[0]);
                Assert.Equal(new object[] { "x", 5 }, (object[])guardados[1]);
                // AS_DataRequest echoes Data, and a DBNull.Value argument is expected back as a
                // one-element array holding an empty string.
                Assert.Equal(new object[] { "" }, (object[])kactus.AS_DataRequest("productos", DBNull.Value));
            }
        }

        [Fact]
        public void LlamadasKactusLleganAlServidor()
        {
            using (KNmPreah kactus = Ingresar())
            {
                object salida;
                // Generic echoes pDataIN and returns its length. DBNull.Value is expected to
                // arrive as {""}, which gives 1 and that same array.
                Assert.Equal(1, kactus.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "" }, (object[])salida);
                // The server runs on the same machine and returns its DateTime.Now, so the two
                // clocks should differ by less than a minute.
                Assert.True(Math.Abs((DateTime.Now - kactus.BuscarFechaServidor()).TotalMinutes) < 1);
                // The server appends ".exe" to each program name and ignores the three string
                // arguments.
                kactus.BuscarPathProgramaArreglo(new object[] { "nomina", "kardex" }, "", "A", "usuario", out salida);
                Assert.Equal(new object[] { "nomina.exe", "kardex.exe" }, (object[])salida);
                Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
                string error;
                Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
                kactus.ActualizarSalidas("PRG01");
                kactus.AsignaEmpresa(new object[] { "EMP9" });
                // The server prints one line per call in the form name [user] (non-out arguments),
                // with arrays in braces, and the fixture collects those lines. This is the only
                // way to check that the two void calls arrived with the logged-in user and their
                // arguments.
                Assert.Contains("ActualizarSalidas [usuario] (PRG01)", servidor.Lineas);
                Assert.Contains("AsignaEmpresa [usuario] ({EMP9})", servidor.Lineas);
            }
        }

        [Fact]
        public void FallaDelServidorLlegaComoCOMException()
        {
            // There is no ProgramLogin here, so the session has no user and the server answers
            // with a sender fault carrying its message. The test expects that text as the
            // COMException's Message.
            using (KNmPreah kactus = new KNmPreah())
            {
                kactus.Set_Appserver("localhost:" + servidor.Puerto, "KNmPreahWCF");
                COMException e = Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { 1 }));
                Assert.Equal("Sesion sin ingreso: llame primero a ProgramLogin", e.Message);
            }
        }

        [Fact]
        public void TrasReiniciarElServidorReconectaIngresaYRepite()
        {
            using (KNmPreah kactus = Ingresar())
            {
                // Reiniciar replaces the server process on the same port, which drops the
                // session's user and the static provider data. The new session rejects any call
                // other than ProgramLogin, so for Guardar to succeed the client must log in again
                // and repeat the call.
                servidor.Reiniciar();
                Assert.Equal(DBNull.Value, Guardar(kactus, "pedidos", new object[] { new object[] { 10 } }));
                servidor.Reiniciar();
                object salida;
                string error;
                // A second restart, this time before a call that returns values through out
                // parameters.
                Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
                Assert.Equal(new object[] { "SELECT 2" }, (object[])salida);
                // Row {10} was lost in the second restart, so "pedidos" now holds only {20}, and
                // that is the first row read back.
                Guardar(kactus, "pedidos", new object[] { new object[] { 20 } });
                object parametros = DBNull.Value;
                int registros;
                Assert.Equal(new object[] { 20 }, (object[])Leer(kactus, "pedidos", -1, ref parametros, out registros)[0]);
            }
        }

        [Fact]
        public void ReingresoRechazadoLlegaComoCOMException()
        {
            using (KNmPreah kactus = Ingresar())
            {
                object datosSalida;
                string error;
                // The rejected login returns 1 without throwing. After the restart, the expected
                // failure message is ProgramLogin's, so the re-login is expected to use these
                // last, rejected credentials.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "usuario", "" }, out datosSalida, out error));
                servidor.Reiniciar();
                COMException e = Assert.Throws<COMException>(() => Guardar(kactus, "pedidos", new object[] { new object[] { 30 } }));
                Assert.Equal("Usuario o clave vacios", e.Message);
            }
        }

        [Fact]
        public void SinServidorProgramLoginDevuelveUnoYElReingresoFalla()
        {
            KNmPreah kactus = new KNmPreah();
            // No server listens on localhost port 1, so the connection is expected to fail.
            kactus.Set_Appserver("localhost:1", "KNmPreahWCF");
            object datosSalida;
            string error;
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "usuario", "clave" }, out datosSalida, out error));
            // On a failed connection, ProgramLogin is expected to return 1 instead of throwing,
            // with datosSalida set to the integer 0. The error text should name the full address
            // built from the two Set_Appserver arguments.
            Assert.Equal(0, datosSalida);
            Assert.Contains("net.tcp://localhost:1/KNmPreahWCF", error);
            // Later calls are expected to throw a COMException whose message also names that
            // address.
            COMException e = Assert.Throws<COMException>(() => Guardar(kactus, "pedidos", new object[] { new object[] { 40 } }));
            Assert.Contains("net.tcp://localhost:1/KNmPreahWCF", e.Message);
        }

        [Fact]
        public void TrasDisposeLasLlamadasFallan()
        {
            KNmPreah kactus = Ingresar();
            kactus.Dispose();
            // After Dispose, a call is expected to fail as a COMException instead of reconnecting.
            Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { 1 }));
        }
    }
}

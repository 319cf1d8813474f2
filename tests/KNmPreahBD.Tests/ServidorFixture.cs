/*
 * Starts the server from stubs/KactusServer under mono on a free loopback port and blocks until
 * the server prints its listening line. Every line the server writes to stdout or stderr is kept
 * so tests can search it through Lineas. Reiniciar kills the process and starts another one on the
 * same port, while Dispose only kills it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPreahBD.Tests
{
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        /// <summary>
        /// Lines accumulate across restarts, because each call to Iniciar adds to this same list.
        /// </summary>
        private readonly List<string> lineas = new List<string>();
        private Process proceso;

        public ServidorFixture()
        {
            // Binding to port 0 lets the operating system choose a free port, which is read and
            // then released so the server can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public string Lineas
        {
            // The lock is needed because the output handlers add lines on other threads while
            // tests read them.
            get { lock (lineas) { return string.Join("\n", lineas); } }
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        private void Iniciar()
        {
            // The name of the output folder's parent is taken as the build configuration, so the
            // server build of that configuration is run. The five ".." steps climb from
            // tests/KNmPreahBD.Tests/bin/configuration/net48 to the repository root.
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KactusServer/bin", configuracion, "net48/KactusServer.exe"));
            // The net48 server executable runs under mono with the port as its only argument,
            // which the server's Main reads as args[0].
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto);
            // Both streams are redirected so the handler can spot the listening line and record
            // the per-call log.
            inicio.RedirectStandardOutput = true;
            inicio.RedirectStandardError = true;
            proceso = Process.Start(inicio);
            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            DataReceivedEventHandler leer = (sender, e) =>
            {
                // Data is null when the stream ends, for example when the process exits.
                if (e.Data == null)
                {
                    return;
                }
                lock (lineas)
                {
                    lineas.Add(e.Data);
                }
                // The server prints its "escuchando" line only after host.Open, so seeing it means
                // the server accepts connections.
                if (e.Data.Contains("escuchando"))
                {
                    escuchando.Set();
                }
            };
            proceso.OutputDataReceived += leer;
            proceso.ErrorDataReceived += leer;
            proceso.BeginOutputReadLine();
            proceso.BeginErrorReadLine();
            // The server gets up to 60 seconds to start, and on timeout the exception includes
            // everything it printed so far.
            if (!escuchando.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new InvalidOperationException("El servidor Kactus no empezo a escuchar:\n" + Lineas);
            }
        }

        public void Dispose()
        {
            proceso.Kill();
            // Waiting for exit makes sure the old process is gone before Reiniciar starts a new
            // one on the same port.
            proceso.WaitForExit();
        }
    }
}

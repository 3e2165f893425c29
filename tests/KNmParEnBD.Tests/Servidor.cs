using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmParEnBD.Tests
{
    /// <summary>
    /// The stand-in application server under mono, on a free loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        private Process proceso;

        public int Puerto { get; }

        public Servidor()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            DirectoryInfo salida = new DirectoryInfo(AppContext.BaseDirectory);
            DirectoryInfo raiz = salida;
            while (!File.Exists(Path.Combine(raiz.FullName, "KNmParEnBD.slnx")))
                raiz = raiz.Parent;
            // Walks up to the folder holding KNmParEnBD.slnx. It takes the server build from the
            // folder named like the one above the test output.
            string exe = Path.Combine(raiz.FullName, "stubs", "AppServer", "bin", salida.Parent.Name, "net48", "AppServer.exe");
            ProcessStartInfo inicio = new ProcessStartInfo("mono", exe + " " + Puerto)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            proceso = Process.Start(inicio);
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.StartsWith("listening on"))
                throw new InvalidOperationException("the stand-in did not start: " + linea);
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            if (!proceso.HasExited)
                Detener();
        }
    }
}

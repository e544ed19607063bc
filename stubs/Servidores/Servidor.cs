// Sustituto (stand-in): arranca en un solo HttpListener de 127.0.0.1 los sustitutos de la pasarela de pagos
// (Pasarela.cs) y del servicio web PSServicioMP (ServicioMP.cs), que aquí no se pueden tener.
// Uso: Servidores.exe <puerto> <terminal>=<clave> [<terminal>=<clave> ...] [limite=<importe>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace Servidores
{
    public class Servidor
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Pasarela Pasarela;
        public readonly ServicioMP Servicio = new ServicioMP();

        public Servidor(int puerto, IEnumerable<string> argumentos)
        {
            Dictionary<string, string> terminales = new Dictionary<string, string>();
            decimal limite = 10000;
            foreach (string argumento in argumentos)
            {
                string[] par = argumento.Split(new[] { '=' }, 2);
                if (par.Length != 2)
                    throw new ArgumentException("Se esperaba <terminal>=<clave> o limite=<importe>: " + argumento);
                if (par[0] == "limite")
                    limite = decimal.Parse(par[1], CultureInfo.InvariantCulture);
                else
                    terminales[par[0]] = par[1];
            }
            Pasarela = new Pasarela(terminales, limite);
            listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
        }

        public void Iniciar()
        {
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }

                string respuesta;
                try
                {
                    string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    if (contexto.Request.Headers["SOAPAction"] != null)
                    {
                        respuesta = Servicio.Atender(cuerpo);
                        contexto.Response.ContentType = "text/xml; charset=utf-8";
                    }
                    else
                    {
                        respuesta = Pasarela.Atender(HttpUtility.ParseQueryString(cuerpo));
                        contexto.Response.ContentType = "text/plain; charset=utf-8";
                    }
                }
                catch (Exception ex)
                {
                    respuesta = ex.Message;
                    contexto.Response.StatusCode = 500;
                }
                byte[] datos = Encoding.UTF8.GetBytes(respuesta);
                contexto.Response.ContentLength64 = datos.Length;
                contexto.Response.OutputStream.Write(datos, 0, datos.Length);
                contexto.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int puerto;
            if (args.Length < 2 || !int.TryParse(args[0], out puerto))
            {
                Console.Error.WriteLine("Uso: Servidores.exe <puerto> <terminal>=<clave> [<terminal>=<clave> ...] [limite=<importe>]");
                Environment.Exit(1);
                return;
            }
            new Servidor(puerto, args.Skip(1)).Iniciar();
            Console.WriteLine("Pasarela y PSServicioMP en http://127.0.0.1:" + puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

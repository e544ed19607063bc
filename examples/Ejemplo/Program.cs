// Ejemplo: hace la parte de un punto de venta. Apunta la biblioteca a <dirección base> (la de los sustitutos),
// llama la operación y muestra los campos que lee quien llama.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PS_VelraRen;

namespace Ejemplo
{
    internal class Program
    {
        /// <summary>
        /// Maps each operation name accepted as the second argument to its usage text. The number
        /// of space-separated placeholders in that text is the exact number of arguments the
        /// operation needs. For example, "Corte" lists two placeholders, so it needs exactly two
        /// arguments after the base address and the operation name.
        /// </summary>
        private static readonly Dictionary<string, string> operaciones = new Dictionary<string, string>
        {
            { "VentaNormal", "<terminal> <importe> <referencia> <nombre> <concepto> <correo> <clave>" },
            { "VentaPromocion", "<terminal> <importe> <referencia> <nombre> <concepto> <correo> <parcializacion> <diferimiento> <clave>" },
            { "Cancelacion", "<terminal> <importe> <referencia> <folio> <clave>" },
            { "Devolucion", "<terminal> <importe> <referencia> <folio> <clave>" },
            { "Reimpresion", "<terminal> <folio> <clave>" },
            { "Corte", "<terminal> <fecha:yyyy-MM-dd>" },
            { "respuesta", "<idSolicitud> <clave>" },
            { "pideIdDenuevo", "<tipoPlan:0|1|2|5> <referencia> <terminal> <clave>" },
            { "accionCompara", "<idSolicitud> <clave>" },
            { "lectura", "<idSolicitud> <clave>" },
        };

        private static int Main(string[] args)
        {
            // args[0] is the base address and args[1] the operation. An unknown operation, or
            // fewer than two arguments, prints the usage and returns 1.
            if (args.Length < 2 || !operaciones.ContainsKey(args[1]))
                return Uso();
            // Holds only the operation's own arguments, so a[0] lines up with the first
            // placeholder in the operation's usage text.
            string[] a = args.Skip(2).ToArray();
            double importe = 0;
            int tipoPlan = 0, terminal = 0;
            // Only these four operations take an amount, and it is always their second argument
            // (a[1]).
            bool conImporte = args[1] == "VentaNormal" || args[1] == "VentaPromocion" || args[1] == "Cancelacion" || args[1] == "Devolucion";
            // The length check comes first, so a[1] and a[2] are known to exist before the parses
            // run. The amount is parsed with the invariant culture, so "150.5" means 150.5
            // whatever the machine's locale is.
            if (a.Length != operaciones[args[1]].Split(' ').Length
                || conImporte && !double.TryParse(a[1], NumberStyles.Number, CultureInfo.InvariantCulture, out importe)
                || args[1] == "pideIdDenuevo" && !(int.TryParse(a[0], out tipoPlan) && int.TryParse(a[2], out terminal)))
                return Uso();

            VelraRen velraRen = new VelraRen();
            string base_ = args[0].TrimEnd('/');
            velraRen.urlAccion = base_ + "/v2/nuevaventa.ashx";
            velraRen.urlRespuesta = base_ + "/v2/resultado.ashx";
            velraRen.urlVerifica = base_ + "/v2/verificarids.ashx";
            velraRen.urlServicio = base_ + "/PSServiciosMP/PSServicioMP.svc";

            switch (args[1])
            {
                case "VentaNormal": velraRen.VentaNormal(a[0], importe, a[2], a[3], a[4], a[5], a[6]); break;
                case "VentaPromocion": velraRen.VentaPromocion(a[0], importe, a[2], a[3], a[4], a[5], a[6], a[7], a[8]); break;
                case "Cancelacion": velraRen.Cancelacion(a[0], importe, a[2], a[3], a[4]); break;
                case "Devolucion": velraRen.Devolucion(a[0], importe, a[2], a[3], a[4]); break;
                case "Reimpresion": velraRen.Reimpresion(a[0], a[1], a[2]); break;
                case "Corte": velraRen.Corte(a[0], a[1]); break;
                // respuesta and pideIdDenuevo print only their returned string and exit with 0,
                // skipping the field dump below.
                case "respuesta": Console.WriteLine(velraRen.respuesta(a[0], a[1])); return 0;
                case "pideIdDenuevo": Console.WriteLine(velraRen.pideIdDenuevo(tipoPlan, a[1], terminal, a[3])); return 0;
                case "accionCompara": velraRen.accionCompara(a[0], a[1]); break;
                // Unlike respuesta, lectura prints its result and then falls through to the field
                // dump.
                case "lectura": Console.WriteLine("lectura: " + velraRen.lectura(a[0], a[1])); break;
            }
            // GetFields() returns every public field, static and instance, so this prints the
            // library's whole visible state after the call.
            foreach (System.Reflection.FieldInfo campo in typeof(VelraRen).GetFields())
                Console.WriteLine(campo.Name + ": " + campo.GetValue(velraRen));
            return 0;
        }

        /// <summary>
        /// Writes the usage of every operation to standard error and returns 1, which Main passes
        /// back as the exit code.
        /// </summary>
        private static int Uso()
        {
            Console.Error.WriteLine("Uso: Ejemplo.exe <dirección base> <operación> <argumentos...>");
            foreach (KeyValuePair<string, string> o in operaciones)
                Console.Error.WriteLine("  " + o.Key + " " + o.Value);
            return 1;
        }
    }
}

// Sustituto (stand-in) de la pasarela de pagos y de la terminal de tarjetas (un dispositivo), que aquí no se
// pueden tener: nuevas solicitudes, resultados (901 la primera consulta, luego el resultado calculado de la
// solicitud y del estado), búsqueda de ids, cancelaciones y devoluciones contra las ventas guardadas,
// reimpresiones y cortes del día. Solo lo que la biblioteca llama.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Servidores
{
    public class Pasarela
    {
        private class Solicitud
        {
            public string Id;
            public NameValueCollection Datos;
            public int Consultas;
            public Func<string> Resultado;
        }

        private class Movimiento
        {
            public int Folio, Corte;
            public bool Anulada;
            public string Terminal, Status, Referencia, Importe, Fecha, Tarjeta, Nombre, Correo, Concepto,
                CausaDenegada, Parcializacion, Aprobacion, TipoPlan, Diferimiento, Descripcion;

            public Movimiento Copia() { return (Movimiento)MemberwiseClone(); }
        }

        private static readonly string[,] tarjetasPrueba = { { "411111******1111", "VISA" }, { "555555******4444", "MASTERCARD" } };

        private readonly Dictionary<string, string> terminales;
        private readonly decimal limite;
        private readonly List<Solicitud> solicitudes = new List<Solicitud>();
        private readonly List<Movimiento> movimientos = new List<Movimiento>();
        private int ultimoFolio, ultimoCorte;

        public Pasarela(Dictionary<string, string> terminales, decimal limite)
        {
            this.terminales = terminales;
            this.limite = limite;
        }

        public string Atender(NameValueCollection datos)
        {
            if (datos["Idsolicitud"] != null)
                return Resultado(datos["Idsolicitud"], datos["cadenaEncriptada"]);
            if (datos["Importe"] == null && datos["Folio"] == null && datos["Fecha"] == null)
                return Buscar(datos);
            Solicitud solicitud = new Solicitud { Id = Guid.NewGuid().ToString("N"), Datos = datos };
            solicitudes.Add(solicitud);
            return solicitud.Id;
        }

        private string Resultado(string id, string cadena)
        {
            Solicitud s = solicitudes.Find(x => x.Id == id);
            string clave;
            if (s == null || !terminales.TryGetValue(s.Datos["Terminal"] ?? "", out clave))
                return "900";
            if (s.Datos["TipoPlan"] == "21")
                clave = "";
            else if (s.Datos["Cadenaencriptada"] != Sha1(CadenaSolicitud(s.Datos) + clave))
                return "900";
            if (cadena != Sha1(id + clave))
                return "900";
            if (s.Consultas++ == 0)
                return "901";
            if (s.Resultado == null)
                s.Resultado = Procesar(s.Datos);
            return s.Resultado();
        }

        private static string CadenaSolicitud(NameValueCollection d)
        {
            switch (d["TipoPlan"])
            {
                case "00": return "00" + d["Terminal"] + d["Importe"] + d["Nombre"] + d["Concepto"] + d["Referencia"] + d["Correo"];
                case "03": return "03" + d["Terminal"] + d["Importe"] + d["Nombre"] + d["Concepto"] + d["Referencia"] + d["Correo"] + d["Parcializacion"] + d["Diferimiento"];
                case "16":
                case "17": return d["TipoPlan"] + d["Terminal"] + d["Importe"] + d["Referencia"] + d["Folio"];
                case "20": return "20" + d["Terminal"] + d["Folio"];
            }
            return null;
        }

        private string Buscar(NameValueCollection d)
        {
            string clave;
            if (!terminales.TryGetValue(d["Terminal"] ?? "", out clave)
                || d["Cadenaencriptada"] != Sha1(d["Terminal"] + d["Referencia"] + d["TipoPlan"] + clave))
                return "";
            Solicitud s = solicitudes.LastOrDefault(x => x.Datos["Terminal"] == d["Terminal"]
                && (x.Datos["Referencia"] ?? "") == (d["Referencia"] ?? "") && x.Datos["TipoPlan"] == d["TipoPlan"]);
            return s == null ? "" : s.Id;
        }

        // Se procesa una sola vez, en la primera consulta después del 901; cada consulta después lee el estado actual.
        private Func<string> Procesar(NameValueCollection d)
        {
            string tipoPlan = d["TipoPlan"], terminal = d["Terminal"];
            if (tipoPlan == "21")
            {
                string corte = Corte(terminal, d["Fecha"]);
                return () => corte;
            }
            if (tipoPlan == "00" || tipoPlan == "03")
            {
                Movimiento venta = Venta(d);
                return () => Xml(venta, venta.Status);
            }
            Movimiento original = movimientos.Find(m => m.Folio.ToString() == d["Folio"] && m.Terminal == terminal);
            if (tipoPlan == "20")
            {
                if (original == null)
                    return Rechazo(d, "El folio no existe.");
                return () => Xml(original, "6");
            }
            string motivo =
                original == null || original.Status != "2" ? "El folio no es una venta aprobada de la terminal."
                : original.Anulada ? "La venta ya fue cancelada o devuelta."
                : tipoPlan == "16" && Importe(d["Importe"]) != Importe(original.Importe) ? "El importe no es el de la venta."
                : tipoPlan == "17" && Importe(d["Importe"]) > Importe(original.Importe) ? "El importe excede el de la venta."
                : null;
            if (motivo != null)
                return Rechazo(d, motivo);

            original.Anulada = true;
            Movimiento m2 = original.Copia();
            m2.Folio = ++ultimoFolio;
            m2.Corte = 0;
            m2.Anulada = false;
            m2.Status = tipoPlan == "16" ? "3" : "4";
            m2.TipoPlan = tipoPlan == "16" ? "02" : "05";
            m2.Referencia = d["Referencia"] ?? "";
            m2.Importe = d["Importe"];
            m2.Fecha = Ahora();
            movimientos.Add(m2);
            return () => Xml(m2, m2.Status);
        }

        private Movimiento Venta(NameValueCollection d)
        {
            bool aprobada = Importe(d["Importe"]) <= limite;
            int folio = ++ultimoFolio;
            Movimiento venta = new Movimiento
            {
                Folio = folio,
                Terminal = d["Terminal"],
                Status = aprobada ? "2" : "5",
                Referencia = d["Referencia"] ?? "",
                Importe = d["Importe"],
                Fecha = Ahora(),
                Tarjeta = tarjetasPrueba[folio % 2, 0],
                Descripcion = tarjetasPrueba[folio % 2, 1],
                Nombre = d["Nombre"],
                Correo = d["Correo"],
                Concepto = d["Concepto"],
                CausaDenegada = aprobada ? "" : "Fondos insuficientes",
                Parcializacion = d["Parcializacion"] ?? "",
                Diferimiento = d["Diferimiento"] ?? "",
                Aprobacion = aprobada ? (Convert.ToInt64(Sha1(d["Cadenaencriptada"] + folio).Substring(0, 8), 16) % 1000000).ToString("D6") : "",
                TipoPlan = d["TipoPlan"] == "03" ? "01" : "00"
            };
            movimientos.Add(venta);
            return venta;
        }

        private string Corte(string terminal, string fecha)
        {
            int numero = ++ultimoCorte;
            List<Movimiento> incluidos = movimientos.FindAll(m => m.Terminal == terminal && m.Corte == 0
                && m.Fecha.Substring(0, 10) == fecha && (m.Status == "2" || m.Status == "3" || m.Status == "4"));
            incluidos.ForEach(m => m.Corte = numero);
            Func<string, string> total = status =>
                incluidos.Where(m => m.Status == status).Sum(m => Importe(m.Importe)).ToString("0.00", CultureInfo.InvariantCulture);
            return new XElement("PVcorte",
                new XElement("corte", numero), new XElement("terminal", terminal), new XElement("fecha", fecha),
                new XElement("movimientos", incluidos.Count), new XElement("ventas", total("2")),
                new XElement("cancelaciones", total("3")), new XElement("devoluciones", total("4"))).ToString(SaveOptions.DisableFormatting);
        }

        private static string Xml(Movimiento m, string status)
        {
            return new XElement("PVresultado",
                new XElement("folio", m.Folio), new XElement("terminal", m.Terminal), new XElement("status", status),
                new XElement("referencia", m.Referencia), new XElement("importe", m.Importe), new XElement("fecha", m.Fecha),
                new XElement("tarjeta", m.Tarjeta), new XElement("nombre", m.Nombre ?? ""), new XElement("correo", m.Correo ?? ""),
                new XElement("concepto", m.Concepto ?? ""), new XElement("causaDenegada", m.CausaDenegada),
                new XElement("parcializacion", m.Parcializacion), new XElement("corte", m.Corte == 0 ? "" : m.Corte.ToString()),
                new XElement("Aprobacion", m.Aprobacion), new XElement("tipoPlan", m.TipoPlan),
                new XElement("diferimiento", m.Diferimiento), new XElement("descripcion", m.Descripcion)).ToString(SaveOptions.DisableFormatting);
        }

        private static Func<string> Rechazo(NameValueCollection d, string motivo)
        {
            int folio;
            int.TryParse(d["Folio"], out folio);
            string tipoPlan = d["TipoPlan"] == "16" ? "02" : d["TipoPlan"] == "17" ? "05" : d["TipoPlan"];
            string xml = new XElement("PVresultado",
                new XElement("folio", folio), new XElement("terminal", d["Terminal"]), new XElement("status", "5"),
                new XElement("referencia", d["Referencia"] ?? ""), new XElement("importe", d["Importe"] ?? "0"),
                new XElement("fecha", Ahora()), new XElement("tipoPlan", tipoPlan),
                new XElement("statusComentario", motivo)).ToString(SaveOptions.DisableFormatting);
            return () => xml;
        }

        private static decimal Importe(string importe)
        {
            return decimal.Parse(importe, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static string Ahora()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string Sha1(string texto)
        {
            using (SHA1 sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.ASCII.GetBytes(texto)).Select(b => b.ToString("x2")));
        }
    }
}

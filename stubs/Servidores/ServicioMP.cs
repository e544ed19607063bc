// Sustituto (stand-in) del servicio web PSServicioMP de la empresa (SOAP 1.1), que aquí no se puede tener:
// solo las cuatro operaciones que la biblioteca llama; guarda los movimientos en memoria e imprime cada cambio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Servidores
{
    public class ServicioMP
    {
        private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace tempuri = "http://tempuri.org/";

        public readonly List<Dictionary<string, string>> Movimientos = new List<Dictionary<string, string>>();

        public string Atender(string sobre)
        {
            XElement operacion = XDocument.Parse(sobre).Root.Element(soap + "Body").Elements().First();
            string nombre = operacion.Name.LocalName;
            Dictionary<string, string> p = operacion.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            string resultado = Operar(nombre, p);
            Console.WriteLine("PSServicioMP " + nombre + " = " + resultado + ": " + string.Join(" ", p.Select(x => x.Key + "=" + x.Value)));
            return new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap.NamespaceName),
                new XElement(soap + "Body", new XElement(tempuri + (nombre + "Response"),
                    new XElement(tempuri + (nombre + "Result"), resultado)))).ToString(SaveOptions.DisableFormatting);
        }

        private string Operar(string nombre, Dictionary<string, string> p)
        {
            string referPS;
            p.TryGetValue("REFER_PS", out referPS);
            switch (nombre)
            {
                case "GuardaMovimiento":
                    if (referPS != "" && Movimientos.Exists(m => m["REFER_PS"] == referPS))
                        return "false";
                    Movimientos.Add(p);
                    return "true";
                case "GuardaFolio":
                    Dictionary<string, string> pendiente = Movimientos.Find(m => m["REFER_PS"] == referPS);
                    if (pendiente == null)
                        return "false";
                    foreach (KeyValuePair<string, string> valor in p)
                        pendiente[valor.Key] = valor.Value;
                    return "true";
                case "GuardaMov":
                    Movimientos.RemoveAll(m => m["REFER_PS"] == referPS);
                    Movimientos.Add(p);
                    return "true";
                case "GuardaInvalida":
                    List<Dictionary<string, string>> invalidas = Movimientos.FindAll(m => m["NUM_TRANSAC"] == p["NUM_TRANSAC"]);
                    invalidas.ForEach(m => m["INVALIDA"] = "true");
                    return invalidas.Count > 0 ? "true" : "false";
            }
            throw new NotSupportedException("Operación no soportada: " + nombre);
        }
    }
}

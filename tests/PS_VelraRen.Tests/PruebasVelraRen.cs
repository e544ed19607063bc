/*
 * Drives VelraRen end to end against the stub gateway and PSServicioMP. xUnit builds a new
 * instance for each test, so each test gets its own Servidor on a free loopback port from the
 * constructor, and Dispose stops it again. Tests create VelraRen objects whose four URLs point at
 * that server, call an operation, then check the object's public fields and the movements the stub
 * service recorded, looked up by REFER_PS. Some steps point one URL at a port with nothing
 * listening, to check that the operation still ends with estatus 9999 while the other calls still
 * reach the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Servidores;
using Xunit;

// La biblioteca guarda su estado en estáticos y escribe LogTC.txt: una prueba a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PS_VelraRen.Tests
{
    // Cada prueba arranca los sustitutos en un puerto libre y llama VelraRen como lo hace un punto de venta.
    public class PruebasVelraRen : IDisposable
    {
        private readonly Servidor servidor;
        private readonly string direccion;
        /// <summary>
        /// Formatted like the first ten characters of the gateway's dates, so it works both as the
        /// Corte date argument and as a prefix check on Fecha.
        /// </summary>
        private readonly string hoy = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Port 1 on loopback is used only to make one URL unreachable while the others stay on the
        /// live server.
        /// </summary>
        private const string sinServidor = "http://127.0.0.1:1/";

        public PruebasVelraRen()
        {
            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // released for Servidor to listen on.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // Terminal 1001 with key CLAVE1 is the only terminal the stub knows. The stub approves
            // amounts up to 5000, so 9000 is denied in the tests.
            servidor = new Servidor(puerto, new[] { "1001=CLAVE1", "limite=5000" });
            servidor.Iniciar();
            direccion = "http://127.0.0.1:" + puerto;
        }

        public void Dispose()
        {
            // Closing the listener ends the stub's accept loop, so the next test's server starts
            // from empty state.
            servidor.Detener();
        }

        private VelraRen Nueva()
        {
            // The stub ignores the path and routes by the SOAPAction header, so all four URLs only
            // need to share the host and port.
            return new VelraRen
            {
                urlAccion = direccion + "/v2/nuevaventa.ashx",
                urlRespuesta = direccion + "/v2/resultado.ashx",
                urlVerifica = direccion + "/v2/verificarids.ashx",
                urlServicio = direccion + "/PSServiciosMP/PSServicioMP.svc"
            };
        }

        /// <summary>
        /// The default key matches terminal 1001, so passing any other key exercises the
        /// invalid-key path.
        /// </summary>
        private VelraRen Venta(double importe, string referencia, string clave = "CLAVE1")
        {
            VelraRen v = Nueva();
            v.VentaNormal("1001", importe, referencia, "Ana Pérez", "Mesa 4", "ana@correo.mx", clave);
            return v;
        }

        // Sin servidor la operación debe terminar, no preguntar para siempre: si a los 60 s sigue
        // preguntando, Nueva() le devuelve el servidor para que termine y la prueba falle.
        private void Termina(Action operacion)
        {
            // The timer fires once, after 60000 ms, because its period is Infinite. It is disposed
            // as soon as the operation returns, so a call that ends in time never triggers it.
            using (new Timer(_ => Nueva(), null, 60000, Timeout.Infinite))
                operacion();
        }

        private List<Dictionary<string, string>> Guardados(string referPS)
        {
            // Callers pass idSolicitud, so these checks rely on the stored REFER_PS holding the
            // request id.
            return servidor.Servicio.Movimientos.FindAll(m => m["REFER_PS"] == referPS);
        }

        [Fact]
        public void VentaNormal_aprueba_y_guarda_el_movimiento()
        {
            // 150.5 is within the 5000 limit, so the stub approves it with status "2" and a
            // six-digit approval code.
            VelraRen v = Venta(150.5, "R-1");

            Assert.Equal("2", v.estatus);
            Assert.True(v.transaccionExitosa);
            Assert.True(v.estatusGuarda);
            Assert.Matches("^[0-9]{6}$", v.codigoAutorizacion);
            Assert.NotEqual("", v.numeroTarjeta);
            Assert.StartsWith(hoy, v.Fecha);
            Dictionary<string, string> m = Guardados(v.idSolicitud).Single();
            Assert.Equal(v.idReferencia.ToString(), m["REFER_MOVT"]);
            Assert.Equal(v.codigoAutorizacion, m["APROBACION_MOV"]);
            Assert.Equal("R-1", m["NUM_TRANSAC"]);
            Assert.Equal("150.5", m["IMPORTE_MOVTC"]);
            // "1" is the movement type stored for a sale. Cancellation stores "2" and refund
            // stores "3".
            Assert.Equal("1", m["TIPO_MOVTC"]);

            // Only the result URL is unreachable, so the movement is still saved through
            // urlServicio, but the result can never be read.
            VelraRen sinRespuesta = Nueva();
            sinRespuesta.urlRespuesta = sinServidor;
            Termina(() => sinRespuesta.VentaNormal("1001", 20, "R-21", "Ana Pérez", "Mesa 4", "ana@correo.mx", "CLAVE1"));
            Assert.Equal("9999", sinRespuesta.estatus);
            Assert.Equal(VelraRen.mensa, sinRespuesta.mensajeDelEstatus);
            Assert.Equal("R-21", Guardados(sinRespuesta.idSolicitud).Single()["NUM_TRANSAC"]);
        }

        [Fact]
        public void VentaPromocion_devuelve_meses_y_diferimiento()
        {
            VelraRen v = Nueva();
            // The stub copies the request's installment count ("6") and deferral ("3") into its
            // result, so they come back unchanged.
            v.VentaPromocion("1001", 1200, "R-2", "Luis", "Pantalla", "luis@correo.mx", "6", "3", "CLAVE1");

            Assert.Equal("2", v.estatus);
            Assert.Equal("6", v.parcializacion);
            Assert.Equal("3", v.diferimiento);
            Assert.True(v.estatusGuarda);
            Assert.Equal(v.codigoAutorizacion, Guardados(v.idSolicitud).Single()["APROBACION_MOV"]);
        }

        [Fact]
        public void Cancelacion_de_una_venta_aprobada()
        {
            VelraRen venta = Venta(300, "R-3");
            VelraRen v = Nueva();
            // The folio of the approved sale is what the stub looks up to find the original
            // movement.
            v.Cancelacion("1001", 300, "R-4", venta.idReferencia.ToString(), "CLAVE1");

            Assert.Equal("3", v.estatus);
            Assert.True(v.transaccionExitosa);
            // The stub gives a cancellation a new folio of its own, so it must differ from the
            // sale's folio.
            Assert.NotEqual(venta.idReferencia, v.idReferencia);
            Dictionary<string, string> m = Guardados(v.idSolicitud).Single();
            Assert.Equal("2", m["TIPO_MOVTC"]);
            Assert.Equal(v.idReferencia.ToString(), m["REFER_MOVT"]);
        }

        [Fact]
        public void Devolucion_parcial_de_una_venta()
        {
            VelraRen venta = Venta(300, "R-5");
            VelraRen v = Nueva();
            // A refund (plan 17) is rejected only when it exceeds the sale's amount, so 100 out of
            // 300 passes with status "4".
            v.Devolucion("1001", 100, "R-6", venta.idReferencia.ToString(), "CLAVE1");

            Assert.Equal("4", v.estatus);
            Assert.True(v.transaccionExitosa);
            Dictionary<string, string> m = Guardados(v.idSolicitud).Single();
            Assert.Equal("3", m["TIPO_MOVTC"]);
            Assert.Equal("100", m["IMPORTE_MOVTC"]);
        }

        [Fact]
        public void Reimpresion_repite_el_folio_sin_guardar()
        {
            VelraRen venta = Venta(80, "R-7");
            VelraRen v = Nueva();
            // A reprint returns the original movement with status "6" and creates no new folio.
            v.Reimpresion("1001", venta.idReferencia.ToString(), "CLAVE1");

            Assert.Equal("6", v.estatus);
            Assert.True(v.transaccionExitosa);
            Assert.Equal(venta.idReferencia, v.idReferencia);
            Assert.Equal(venta.codigoAutorizacion, v.codigoAutorizacion);
            // No movement is stored under the reprint's own request id.
            Assert.Empty(Guardados(v.idSolicitud));
        }

        [Fact]
        public void Corte_suma_los_movimientos_del_dia_una_sola_vez()
        {
            // This sets up R-8 for 100, R-9 for 50 and then cancels R-9, while R-11 is denied. The
            // cut counts three movements: the two sales and the cancellation. Sales total 100 + 50
            // = 150.00 because R-9 keeps status "2", and cancellations total 50.00.
            Venta(100, "R-8");
            VelraRen venta = Venta(50, "R-9");
            Nueva().Cancelacion("1001", 50, "R-10", venta.idReferencia.ToString(), "CLAVE1");
            Venta(9000, "R-11");   // denegada: no entra al corte

            VelraRen v = Nueva();
            v.Corte("1001", hoy);
            // For a cut the stub checks the hash against an empty key, which is why an empty
            // string works here.
            string corte = v.respuesta(v.idSolicitud, "");

            // The cut itself is stored with amount "0".
            Assert.Equal("0", Guardados(v.idSolicitud).Single()["IMPORTE_MOVTC"]);
            Assert.Contains("<movimientos>3</movimientos><ventas>150.00</ventas><cancelaciones>50.00</cancelaciones><devoluciones>0.00</devoluciones>", corte);
            // The first cut stamped every movement it included with its number, so a second cut on
            // the same day finds none.
            v.Corte("1001", hoy);
            Assert.Contains("<movimientos>0</movimientos>", v.respuesta(v.idSolicitud, ""));
            v.Corte("1009", hoy);   // terminal desconocida: 900, sin importe que convertir
            Assert.Equal("900", v.estatus);
        }

        [Fact]
        public void Respuesta_devuelve_el_resultado_o_900_con_otra_clave()
        {
            VelraRen venta = Venta(42, "R-12");
            VelraRen v = Nueva();

            // The sale was already read once, so this query skips the stub's initial 901 and
            // returns the stored result XML.
            string resultado = v.respuesta(venta.idSolicitud, "CLAVE1");
            Assert.Contains("<folio>" + venta.idReferencia + "</folio>", resultado);
            Assert.Contains("<status>2</status>", resultado);
            // With another key the hash of id plus key no longer matches, and the stub answers
            // "900".
            Assert.Equal("900", v.respuesta(venta.idSolicitud, "OTRA"));
        }

        [Fact]
        public void PideIdDenuevo_encuentra_la_solicitud_por_su_referencia()
        {
            VelraRen venta = Venta(42, "R-13");

            VelraRen v = Nueva();
            v.urlAccion = sinServidor;   // la búsqueda va a urlVerifica, no a la dirección de las ventas

            // The stub returns the last request with the same terminal, reference and plan, here
            // the R-13 sale.
            Assert.Equal(venta.idSolicitud, v.pideIdDenuevo(0, "R-13", 1001, "CLAVE1"));
        }

        [Fact]
        public void AccionCompara_lee_el_resultado_sin_guardar()
        {
            VelraRen venta = Venta(150.5, "R-14");
            // The count is taken before the call to show that accionCompara stores nothing.
            int guardados = servidor.Servicio.Movimientos.Count;
            VelraRen v = Nueva();
            v.accionCompara(venta.idSolicitud, "CLAVE1");

            Assert.Equal("2", v.estatus);
            Assert.Equal("150.5", v.importe_C);
            Assert.Equal(venta.idReferencia, v.idReferencia);
            Assert.Equal(venta.codigoAutorizacion, v.codigoAutorizacion);
            Assert.Equal(guardados, servidor.Servicio.Movimientos.Count);

            // With the result URL unreachable, the fields are reset to 9999 rather than keeping
            // the values from the previous call.
            v.urlRespuesta = sinServidor;
            Termina(() => v.accionCompara(venta.idSolicitud, "CLAVE1"));
            Assert.Equal("9999", v.estatus);
        }

        [Fact]
        public void Lectura_recupera_y_guarda_el_movimiento_completo()
        {
            VelraRen venta = Venta(150.5, "R-15");
            VelraRen v = Nueva();

            // The stub's GuardaMov first removes movements with the same REFER_PS, so Single()
            // below still holds even though the sale already stored one.
            Assert.Equal("true", v.lectura(venta.idSolicitud, "CLAVE1"));
            Assert.True(v.estatusGuarda);
            Assert.Equal(venta.codigoAutorizacion, v.codigoAutorizacion);
            Dictionary<string, string> m = Guardados(venta.idSolicitud).Single();
            Assert.Equal(hoy, m["FECHA_MOVTC"]);   // GuardaMov, no GuardaFolio
            Assert.Equal("R-15", m["NUM_TRANSAC"]);
            Assert.Equal("1", m["TIPO_MOVTC"]);

            // Without a reachable result URL, lectura returns "9999 --- " followed by
            // VelraRen.mensa.
            v.urlRespuesta = sinServidor;
            string sinRespuesta = null;
            Termina(() => sinRespuesta = v.lectura(venta.idSolicitud, "CLAVE1"));
            Assert.Equal("9999 --- " + VelraRen.mensa, sinRespuesta);
        }

        [Fact]
        public void Clave_invalida_marca_la_referencia_y_guarda_un_movimiento_sin_id()
        {
            // The key MALA fails the stub's hash check on the request, so the result is "900".
            VelraRen v = Venta(10, "R-16", "MALA");

            Assert.Equal("900", v.estatus);
            Assert.Equal("Clave de operación inválida.", v.mensajeDelEstatus);
            Assert.False(v.transaccionExitosa);
            // GuardaInvalida flags every stored movement whose NUM_TRANSAC matches, here R-16.
            Assert.Equal("true", Guardados(v.idSolicitud).Single()["INVALIDA"]);
            // The stub skips the duplicate check when REFER_PS is empty, so id-less movements can
            // pile up. Single() holds only because this test makes one.
            Assert.Equal("R-16", Guardados("").Single()["NUM_TRANSAC"]);
        }

        [Fact]
        public void Venta_sobre_el_limite_es_denegada()
        {
            // 9000 exceeds the limit of 5000, so the stub answers status "5" with cause "Fondos
            // insuficientes".
            VelraRen v = Venta(9000, "R-17");

            Assert.Equal("5", v.estatus);
            Assert.False(v.transaccionExitosa);
            Assert.Equal("DENEGADO", v.codigoAutorizacion);
            Assert.Equal("Fondos insuficientes", v.mensajeDelEstatus);
            Assert.Equal("DENEGADO", Guardados(v.idSolicitud).Single()["APROBACION_MOV"]);
        }

        [Fact]
        public void Cancelacion_repetida_devuelve_el_comentario_de_la_pasarela()
        {
            VelraRen venta = Venta(300, "R-18");
            // The first cancellation marks the original sale as annulled in the stub.
            Nueva().Cancelacion("1001", 300, "R-19", venta.idReferencia.ToString(), "CLAVE1");
            VelraRen v = Nueva();
            // The sale is already annulled, so the stub answers status "5" with a
            // statusComentario, which the library passes into mensajeDelEstatus.
            v.Cancelacion("1001", 300, "R-20", venta.idReferencia.ToString(), "CLAVE1");

            Assert.Equal("5", v.estatus);
            Assert.False(v.transaccionExitosa);
            Assert.Equal("La venta ya fue cancelada o devuelta.", v.mensajeDelEstatus);
            Assert.Equal("DENEGADO", v.codigoAutorizacion);
        }
    }
}

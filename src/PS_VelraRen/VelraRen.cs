/*
 * Runs payment operations against a remote HTTP service and records them through a WCF client.
 * Each public operation method resets and fills the static request fields, shows frmProceso, then
 * passes the static xml to lectura; accion is the member that posts the request and stores the
 * reply there as the request id. accionFinal and the public lectura poll respuesta until the reply
 * is not "901", parse its PVresultado elements into the public result fields and, except for
 * reprints, save the movement and log it to LogTC.txt. Request data, URLs and xml are static, so
 * all instances share them.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.Xml;
using PS_VelraRen.WServicio;
using System.ServiceModel;
using System.IO;


namespace PS_VelraRen
{
    public class VelraRen
    {
        //agregados para todos los movimientos
        internal static string cadena = "";
        /// <summary>
        /// Last error text, set by the catch blocks of accion, respuesta and pideIdDenuevo; when a
        /// poll ends with an empty reply it is copied into mensajeDelEstatus together with estatus
        /// "9999".
        /// </summary>
        public static string mensa = "";

        /// <summary>
        /// Endpoints for the new-request, result and id-verification posts. An empty value is
        /// replaced by a built-in default the first time accion, respuesta or pideIdDenuevo runs,
        /// and that default then stays in the field; URLS is the WCF endpoint every save uses.
        /// </summary>
        internal static string URL = "";
        internal static string URLR = "";
        internal static string URLV = "";
        internal static string URLS = "http://webservices.example/PSServiciosMP/PSServicioMP.svc";

        /// <summary>
        /// Outcome of the last poll: the server's status text, or the local codes "900" (the reply
        /// was "900") and "9999" (no reply); mensajeDelEstatus carries the matching text.
        /// </summary>
        public string estatus = "";
        public string mensajeDelEstatus = "";
        /// <summary>
        /// Request data for the operation in progress, static and therefore shared, so another
        /// instance or a call to lectura(id, clave), which overwrites importe_, terminal_ and
        /// referencia_ from a reply, changes what the next hash and save use. tipoPlan_ holds "0"
        /// to "5" as set by the operation methods, and accion maps it to the wire code.
        /// </summary>
        internal static string tipoPlan_;
        internal static string terminal_;
        internal static string importe_;
        internal static string referencia_;
        internal static string nombre_;
        internal static string concepto_;
        internal static string fecha_;
        internal static string correo_;
        internal static string parcializacion_;
        internal static string diferimiento_;
        internal static string folio_;
        internal static string claveOperacion_;

        public string Fecha = "";
        public string numeroTarjeta = "";

        /// <summary>
        /// Reply body of the most recent post; after accion it holds the request id that
        /// lectura(string) passes on, and respuesta and pideIdDenuevo overwrite it with their own
        /// replies.
        /// </summary>
        private static string xml;
        /// <summary>
        /// Becomes true only after guarda or guardaInvalida has both saved the movement and written
        /// a LogTC.txt line; accionFinal reads it to undo that line when the later GuardaFolio call
        /// fails.
        /// </summary>
        private static bool estatusGuardaMovimiento;

        

        /// <summary>
        /// Instance properties backed by static fields, so setting a URL through any instance
        /// changes it for every instance and for the static accion.
        /// </summary>
        public string urlAccion { get { return URL; } set { URL = value; } }
        public string urlRespuesta { get { return URLR; } set { URLR = value; } }
        public string urlVerifica { get { return URLV; } set { URLV = value; } }
        public string urlServicio { get { return URLS; } set { URLS = value; } }
        

        public string tipoTarjeta = "";
        public string tipoTransaccionM = "";
        /// <summary>
        /// Folio from the reply, parsed with Convert.ToInt32, so a non-numeric folio throws during
        /// parsing.
        /// </summary>
        public int idReferencia = 0;
        
        public string codigoAutorizacion = "";
        public string diferimiento = "";
        public string parcializacion = "";
        public string idSolicitud = "";
        /// <summary>
        /// Amount text read from the reply; only accionCompara fills it.
        /// </summary>
        public string importe_C = "";
       
        /// <summary>
        /// Reimpresion and Corte leave it unchanged, and lectura(id, clave) derives it from the
        /// reply's tipoPlan.
        /// </summary>
        public int tipoTransaccion = 0;//1-venta,2-cancelacion,3-devolucion.
        /// <summary>
        /// Set true only for server status 2, 3, 4, 6 or 7.
        /// </summary>
        public bool transaccionExitosa = false;
        public bool estatusGuarda = false;
        /// <summary>
        /// Passed unchanged as the third argument of GuardaFolio and GuardaMov; within this class
        /// only iniciaVar writes it, resetting it to 0.
        /// </summary>
        public byte tipoEntrada = 0;



        /// <summary>
        /// Starts a plain sale. It clears the request fields so values from an earlier operation
        /// cannot reach the form or hash, fills them, shows frmProceso, then lets lectura resolve
        /// the id left in xml. The double amount becomes text in the current culture, e.g. 150.5
        /// gives "150.5" or "150,5", and that same text is both posted and hashed.
        /// </summary>
        public void VentaNormal(string terminal, double importe, string referencia, string nombreCliente, string concepto, string correoCliente, string claveOperacion)
        {
            iniciaVariables();
            tipoPlan_ = "0";
            terminal_ = terminal;
            importe_ = importe.ToString();
            referencia_ = referencia;
            nombre_ = nombreCliente;
            concepto_ = concepto;
            correo_ = correoCliente;
            claveOperacion_ = claveOperacion;
            tipoTransaccionM = "Venta normal.";

            tipoTransaccion = 1;//indica que es una venta,la cual si afecta al cargo y el abono en el corte
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }

        /// <summary>
        /// Same flow as VentaNormal with tipoPlan_ "1", which accion sends as TipoPlan "03";
        /// parcializacion and diferimiento are also posted and appended to the hashed text.
        /// </summary>
        public void VentaPromocion(string terminal, double importe, string referencia, string nombreCliente, string concepto, string correoCliente, string parcializacion, string diferimiento, string claveOperacion)
        {
            iniciaVariables();
            tipoPlan_ = "1";
            terminal_ = terminal;
            importe_ = importe.ToString();
            referencia_ = referencia;
            nombre_ = nombreCliente;
            concepto_ = concepto;
            correo_ = correoCliente;
            claveOperacion_ = claveOperacion;
            parcializacion_ = parcializacion;
            diferimiento_ = diferimiento;
            tipoTransaccionM = "Venta promoción.";

            tipoTransaccion = 1;//indica que es una venta,la cual si afecta al cargo y el abono en el corte
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }

        /// <summary>
        /// Cancels the movement given by folio: tipoPlan_ "2" is posted as TipoPlan "16" with
        /// Folio, and the hash covers plan code, terminal, amount, reference, folio and key.
        /// </summary>
        public void Cancelacion(string terminal, double importe, string referencia, string folio, string claveOperacion)
        {
            iniciaVariables();
            tipoPlan_ = "2";
            terminal_ = terminal;
            importe_ = importe.ToString();
            referencia_ = referencia;
            claveOperacion_ = claveOperacion;
            folio_ = folio;
            tipoTransaccionM = "Cancelación.";

            tipoTransaccion = 2;//indica que es una cancelación,la cual si afecta al corte
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }

        /// <summary>
        /// Refund: tipoPlan_ "5" goes out as TipoPlan "17"; apart from that code it builds the same
        /// form and hash as Cancelacion.
        /// </summary>
        public void Devolucion(string terminal, double importe, string referencia, string folio, string claveOperacion)
        {
            iniciaVariables();
            tipoPlan_ = "5";
            terminal_ = terminal;
            importe_ = importe.ToString();
            referencia_ = referencia;
            claveOperacion_ = claveOperacion;
            folio_ = folio;
            tipoTransaccionM = "Devolución.";

            tipoTransaccion = 3;//indica que es una devolu,la cual si afecta al corte
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }

        /// <summary>
        /// Reprint: no amount or reference is set, so accion omits Importe and Referencia, and
        /// tipoPlan_ "3" makes accionFinal and guarda skip every WCF save and log line.
        /// tipoTransaccion keeps the previous operation's value.
        /// </summary>
        public void Reimpresion(string terminal, string folio, string claveOperacion)
        {
            iniciaVariables();
            tipoPlan_ = "3";
            terminal_ = terminal;
            claveOperacion_ = claveOperacion;
            folio_ = folio;
            tipoTransaccionM = "Reimpresión.";
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }

        /// <summary>
        /// The parameter Fecha hides the public field of the same name, so only fecha_ is set here.
        /// Plan "21" has no hash case in accion, so no Cadenaencriptada is sent.
        /// </summary>
        public void Corte(string terminal, string Fecha)
        {
            iniciaVariables();
            tipoPlan_ = "4";
            terminal_ = terminal;
            
            fecha_ = Fecha;
            tipoTransaccionM = "Corte.";
            frmProceso fp = new frmProceso();
            fp.ShowDialog();
            lectura(xml);
        }



        /// <summary>
        /// Empties every static request field except fecha_, which only Corte writes; the public
        /// result fields are left alone until iniciaVar resets them when a reply is parsed.
        /// </summary>
        private void iniciaVariables(){

            VelraRen.tipoPlan_ = "";
            VelraRen.terminal_ = "";
            VelraRen.importe_ = "";
            VelraRen.referencia_ = "";
            VelraRen.nombre_ = "";
            VelraRen.concepto_ = "";
            VelraRen.correo_ = "";
            VelraRen.claveOperacion_ = "";
            VelraRen.parcializacion_ = "";
            VelraRen.diferimiento_ = "";
            VelraRen.folio_ = "";

        }


        /// <summary>
        /// Posts the prepared request and stores the reply for lectura. When the post succeeds with
        /// a non-empty body, guarda records that body as the operation id; after any exception xml
        /// is empty and mensa holds the reason, which sends lectura to pideIdDenuevo.
        /// </summary>
        internal static void accion()
        {
            cadena = "";
            // Cleared so that a flag left by an earlier save does not make accionFinal remove a
            // log line this request did not write.
            estatusGuardaMovimiento = false;
            if (URL.Length == 0)
            {
                URL = "http://203.0.113.10/v2/nuevaventa.ashx";
            }

            WebClient webClient = new WebClient();
            NameValueCollection formData = new NameValueCollection();
            try
            {
                formData["Terminal"] = VelraRen.terminal_.ToString();

                // Importe and Referencia are posted only when non-empty, which is how reprint and
                // cut requests leave them out.
                if (VelraRen.importe_.Length > 0)
                { formData["Importe"] = VelraRen.importe_; }

                if (VelraRen.referencia_.Length > 0)
                { formData["Referencia"] = VelraRen.referencia_; }

                // An empty tipoPlan_ makes Convert.ToInt32 throw, which lands in the generic catch
                // below, so nothing is sent. Each case sets the wire TipoPlan code and hashes its
                // fields in a fixed order; reordering them changes the hash.
                switch (Convert.ToInt32(VelraRen.tipoPlan_))
                {
                    case 0:
                        formData["TipoPlan"] = "00";
                        formData["Nombre"] = VelraRen.nombre_;
                        formData["Concepto"] = VelraRen.concepto_;
                        formData["Correo"] = VelraRen.correo_;

                        // Empty fields are still appended as "" even when not posted. With
                        // terminal "7", importe "10", nombre "N", concepto "C", referencia "R1",
                        // correo "m" and key "K" the hashed text is "00710NCR1mK".
                        cadena = VelraRen.GetSHA1("00" + VelraRen.terminal_ + VelraRen.importe_ + VelraRen.nombre_ + VelraRen.concepto_ + VelraRen.referencia_ + VelraRen.correo_ + VelraRen.claveOperacion_).ToLower();

                        break;
                    case 1:
                        formData["TipoPlan"] = "03";
                        formData["Nombre"] = VelraRen.nombre_;
                        formData["Concepto"] = VelraRen.concepto_;
                        formData["Correo"] = VelraRen.correo_;
                        formData["Parcializacion"] = VelraRen.parcializacion_;
                        formData["Diferimiento"] = VelraRen.diferimiento_;

                        // Adds parcializacion and diferimiento after the mail and before the key.
                        cadena = VelraRen.GetSHA1("03" + VelraRen.terminal_ + VelraRen.importe_ + VelraRen.nombre_ + VelraRen.concepto_ + VelraRen.referencia_
                            + VelraRen.correo_ + VelraRen.parcializacion_ + VelraRen.diferimiento_ + VelraRen.claveOperacion_).ToLower();


                        break;
                    case 2:
                        formData["TipoPlan"] = "16";
                        formData["Folio"] = folio_;
                        // The cancellation hash leaves out name, concept and mail and puts the
                        // folio just before the key.
                        cadena = VelraRen.GetSHA1("16" + VelraRen.terminal_ + VelraRen.importe_ + VelraRen.referencia_ + VelraRen.folio_ + VelraRen.claveOperacion_).ToLower();

                        break;
                    case 3:
                        formData["TipoPlan"] = "20";
                        formData["Folio"] = folio_;
                        // The reprint hash has no amount or reference, since Reimpresion never
                        // sets them.
                        cadena = VelraRen.GetSHA1("20" + VelraRen.terminal_ + folio_ + VelraRen.claveOperacion_).ToLower();

                        break;
                    case 4:
                        // The cut sends only its date; with no hash cadena stays empty.
                        formData["TipoPlan"] = "21";
                        formData["Fecha"] = VelraRen.fecha_;
                        break;
                    case 5:
                        // Same field order as the cancellation hash; only the leading code
                        // differs.
                        formData["TipoPlan"] = "17";
                        formData["Folio"] = VelraRen.folio_;
                        cadena = VelraRen.GetSHA1("17" + VelraRen.terminal_ + VelraRen.importe_ + VelraRen.referencia_ + VelraRen.folio_ + VelraRen.claveOperacion_).ToLower();
                        break;


                }
                if (cadena.Length > 0)
                {
                    formData["Cadenaencriptada"] = cadena;
                }

                
                // Posts the fields form-encoded with the default request timeout, not the
                // 10-minute one respuesta uses; the body is decoded as UTF-8 whatever charset the
                // server declares.
                byte[] responseBytes = webClient.UploadValues(VelraRen.URL, "POST", formData);
                VelraRen.xml = Encoding.UTF8.GetString(responseBytes);



                // An empty body is not registered; lectura then asks for the id again through
                // pideIdDenuevo.
                if (VelraRen.xml.Length > 0)
                {
                    guarda(xml);
                }
                webClient.Dispose();
            }
            catch (TimeoutException)
            {
                // Both handlers clear xml so lectura takes the retry path; they differ only in the
                // message left in mensa.
                VelraRen.xml = "";
                VelraRen.mensa = "Se excedió tiempo de espera, intentelo más tarde.";
                webClient.Dispose();
            }
            catch (Exception ex)
            {
                VelraRen.xml = "";
                VelraRen.mensa = ex.Message + Environment.NewLine + ex.InnerException;
                webClient.Dispose();
            }
        }

        /// <summary>
        /// Posts a request id with the SHA-1 of the id followed by the key and returns the reply
        /// body, or "" after any exception. The 600000 ms (10-minute) timeout covers each of the
        /// repeated polls its callers make while the reply is "901"; it also overwrites the static
        /// xml.
        /// </summary>
        public string respuesta(string idSolicitud, string claveOperacion)
        {

            ExtendedWebClient webClient = new ExtendedWebClient(600000); 

            try
            {
                if (URLR.Length == 0)
                {
                    URLR = "http://203.0.113.10/v2/resultado.ashx";
                }

                NameValueCollection formData = new NameValueCollection();
                formData["Idsolicitud"] = idSolicitud.ToString();
                // Id "55" with key "K" hashes the text "55K".
                formData["cadenaEncriptada"] = VelraRen.GetSHA1(idSolicitud + claveOperacion).ToLower();
                byte[] responseBytes = webClient.UploadValues(URLR, "POST", formData);
                xml = Encoding.UTF8.GetString(responseBytes);
                webClient.Dispose();
            }
            catch (TimeoutException)
            {
                xml = "";
                mensa = "Se excedió tiempo de espera, intentelo más tarde.";
                webClient.Dispose();
            }
            catch (Exception ex)
            {
                mensa = ex.Message + Environment.NewLine + ex.InnerException;
                xml = "";
                webClient.Dispose();
            }

            return xml;
        }




        /// <summary>
        /// Hashes the ASCII bytes of str and writes the 20-byte digest as 40 lowercase hex digits.
        /// ASCIIEncoding turns each non-ASCII character, such as an accented letter in a name or
        /// concept, into '?', so such characters all hash alike.
        /// </summary>
        private static string GetSHA1(string str)
        {
            System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
            ASCIIEncoding encoding = new ASCIIEncoding();
            StringBuilder sb = new StringBuilder();
            byte[] hash = sha1.ComputeHash(encoding.GetBytes(str));
            for (int i = 0; i < hash.Length; i++) sb.AppendFormat("{0:x2}", hash[i]);
            return sb.ToString();
        }


        /// <summary>
        /// Resets the public result fields before a reply is parsed, so any value the reply lacks
        /// reads empty or zero; tipoTransaccion, idSolicitud and importe_C are not reset.
        /// </summary>
        private void iniciaVar()
        {
            estatus = "";
            mensajeDelEstatus = "";
            Fecha = "";
            numeroTarjeta = "";
            tipoTarjeta = "";
            codigoAutorizacion = "";
            diferimiento = "";
            parcializacion = "";
            idReferencia = 0;
            transaccionExitosa = false;
            estatusGuarda = false;
            tipoEntrada =0;
        }

        /// <summary>
        /// Asks the verification endpoint for the request id of a reference. Its hash order differs
        /// from accion: terminal, reference, plan code, key, so terminal 7, reference "R1", plan 1
        /// and key "K" hash "7R103K". Plans 3 and 4 have no case, so they send neither TipoPlan nor
        /// Cadenaencriptada. Returns the reply body, or "" after any exception.
        /// </summary>
        public string pideIdDenuevo(int tipoPlan, string psReferencia, int psterminal, string claveOpe)
        {

            cadena = "";
            string dato = "";
            if (URLV.Length == 0)
            {
                URLV = "http://203.0.113.10/v2/verificarids.ashx";
            }

            WebClient webClient = new WebClient();
            NameValueCollection formData = new NameValueCollection();
            try
            {
                formData["Terminal"] = psterminal.ToString();
                formData["Referencia"] = psReferencia;

                switch (tipoPlan)
                {
                    case 0:
                        formData["TipoPlan"] = "00";
                        dato = psterminal.ToString() + psReferencia + "00" + claveOpe;
                        cadena = VelraRen.GetSHA1(dato).ToLower();
                        break;
                    case 1:
                        formData["TipoPlan"] = "03";
                        dato = psterminal.ToString() + psReferencia + "03" + claveOpe;
                        cadena = VelraRen.GetSHA1(dato).ToLower();
                        break;
                    case 2:
                        formData["TipoPlan"] = "16";
                        dato = psterminal.ToString() + psReferencia + "16" + claveOpe;
                        cadena = VelraRen.GetSHA1(dato).ToLower();
                        break;
                    case 5:
                        formData["TipoPlan"] = "17";
                        dato = psterminal.ToString() + psReferencia + "17" +  claveOpe;
                        cadena = VelraRen.GetSHA1(dato).ToLower();
                        break;
                }
                if (cadena.Length > 0)
                {
                    formData["Cadenaencriptada"] = cadena;
                }
                
                byte[] responseBytes = webClient.UploadValues(URLV, "POST", formData);
                xml = Encoding.UTF8.GetString(responseBytes);

                webClient.Dispose();
            }
            catch (TimeoutException)
            {
                xml = "";
                mensa = "Se excedió tiempo de espera, intentelo más tarde.";
                webClient.Dispose();
            }
            catch (Exception ex)
            {
                xml = "";
                mensa = ex.Message + Environment.NewLine + ex.InnerException;
                webClient.Dispose();
            }

            return xml;
        }


        /// <summary>
        /// Turns a request id into a final result. It polls respuesta while the reply is exactly
        /// "901"; "900" records the reference through guardaInvalida and "" reports mensa, each
        /// with a local estatus. Any other reply must be XML with PVresultado elements, each parsed
        /// into the result fields and, except for reprints, saved through GuardaFolio.
        /// </summary>
        private void accionFinal(string id_Solicitado)
        {
            XmlDocument oXML = new XmlDocument();
           
            string resultado = "901";
            

            // No pause and no attempt limit: the loop repeats for as long as the service keeps
            // answering "901".
            while (resultado == "901")
            {
                resultado = respuesta(id_Solicitado, claveOperacion_);
            }
            if (resultado == "900" || resultado == "")
            {
                // guardaInvalida catches nothing, so if it throws, the message and estatus below
                // are not set.
                if (resultado != "")
                {
                    transaccionExitosa = false;
                    guardaInvalida();
                    mensajeDelEstatus = "Clave de operación inválida.";
                    estatus = "900";
                  
                }
                else
                {
                    transaccionExitosa = false;
                    mensajeDelEstatus = mensa;
                    estatus = "9999";
                    
                }
                return;
            }

            string folio="";//referencia

            // LoadXml throws XmlException when the reply is not XML, and nothing here catches it.
            oXML.LoadXml(resultado);
            XmlNodeList elementList = oXML.GetElementsByTagName("PVresultado");
            if (elementList.Count >= 1)
            {

                // Called once before the loop, so with several PVresultado elements the last one's
                // values win, and a field filled by an earlier element stays when a later one
                // lacks it.
                iniciaVar();//Inicializa las variables por si el servicio falla

                foreach (XmlElement element in elementList)
                {
                    //----------------------------------------------------------
                    XmlNodeList nFolio = element.GetElementsByTagName("folio");
                    XmlNodeList nStatus = element.GetElementsByTagName("status");
                    XmlNodeList nFecha = element.GetElementsByTagName("fecha");

                    // A missing status, folio or fecha element makes these reads throw.
                    estatus = nStatus[0].InnerText;
                    folio = nFolio[0].InnerText;

                    if (estatus == "2" || estatus == "3" || estatus == "4" || estatus == "6" || estatus == "7")//transacciones exitosas
                    { transaccionExitosa = true; }
                    else
                    { transaccionExitosa = false; }

                    idReferencia = Convert.ToInt32(nFolio[0].InnerText);
                    // Swapping the T for a space and keeping 19 characters turns
                    // "yyyy-MM-ddTHH:mm:ss.fff" into "yyyy-MM-dd HH:mm:ss"; text shorter than 19
                    // characters makes Substring throw.
                    Fecha = nFecha[0].InnerText.Replace("T"," ").Substring(0,19);

                    //si tiene 8 elementos hijos el PVresultado
                    //es que no hay informacion para guardar.
                    if (element.ChildNodes.Count == 8)
                    {
                        // ChildNodes counts every child node, not only elements, when choosing
                        // this branch.
                        XmlNodeList nStatusC = element.GetElementsByTagName("statusComentario");
                        mensajeDelEstatus = nStatusC[0].InnerText;
                    }
                    else//lo contrario es que trajo mas informacion para guardar
                    {
                        XmlNodeList nTarjeta = element.GetElementsByTagName("tarjeta");
                        XmlNodeList nCausadenegada = element.GetElementsByTagName("causaDenegada");
                        XmlNodeList nParcializacion = element.GetElementsByTagName("parcializacion");

                        if (nTarjeta.Count == 0)
                        {
                            numeroTarjeta = "";
                        }
                        else
                        { numeroTarjeta = nTarjeta[0].InnerText; }

                        if (nCausadenegada.Count == 0)
                        {
                            mensajeDelEstatus = "";
                        }
                        else
                        { mensajeDelEstatus = nCausadenegada[0].InnerText; }


                        if (nParcializacion.Count == 0)
                        {
                            parcializacion = "";
                        }
                        else
                        { parcializacion = nParcializacion[0].InnerText; }

                        // With 16 or more children the approval, deferral and card description are
                        // read too; with 9 to 15 only card, denial cause and parcializacion are.
                        if (element.ChildNodes.Count >= 16)
                        {
                            XmlNodeList nAprobacion = element.GetElementsByTagName("Aprobacion");
                            XmlNodeList nDiferimiento = element.GetElementsByTagName("diferimiento");
                            // The descripcion element is what fills tipoTarjeta.
                            XmlNodeList nTipoTarjeta = element.GetElementsByTagName("descripcion");




                            if (nTipoTarjeta.Count == 0)
                            {
                                tipoTarjeta = "";
                            }
                            else
                            { tipoTarjeta = nTipoTarjeta[0].InnerText; }

                            if (nAprobacion.Count == 0)
                            {
                                codigoAutorizacion = "";
                            }
                            else
                            { codigoAutorizacion = nAprobacion[0].InnerText; }

                            if (nDiferimiento.Count == 0)
                            {
                                diferimiento = "";
                            }
                            else
                            { diferimiento = nDiferimiento[0].InnerText; }
                        }

                    }

                  // Reprints (tipoPlan_ "3") skip the save. Each save builds a new WCF client over
                  // BasicHttpBinding with three-minute open, close, send and receive timeouts.
                  if (Convert.ToInt32(tipoPlan_) != 3)
                    {
                        BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                        basicHttpBinding.OpenTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.CloseTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.SendTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 3, 0);
                        EndpointAddress endpointAddress = new EndpointAddress(URLS);
                        PSServicioMPClient cliente = new PSServicioMPClient(basicHttpBinding, endpointAddress);

                        if (!transaccionExitosa)
                        {
                            // A failed transaction is saved with "DENEGADO" in place of an
                            // approval code.
                            codigoAutorizacion = "DENEGADO";
                        }
                        
                        // Saves the result with the current local date (yyyyMMdd) and time, the
                        // poll id and the amount, with an empty amount sent as 0;
                        // Convert.ToDecimal parses in the current culture. Only the exact reply
                        // "true" counts as saved.
                        if (cliente.GuardaFolio(tipoTransaccion, tipoTarjeta,tipoEntrada, 0, numeroTarjeta, folio, Fecha, DateTime.Now.ToString("yyyyMMdd"),
                        DateTime.Now.ToString("HH:mm:ss"),"", id_Solicitado, Convert.ToDecimal(importe_ == "" ? "0" : importe_),
                        0, 0, claveOperacion_,0,codigoAutorizacion, 0, terminal_, "9", referencia_) == "true")
                        {
                            // This appends a second line for the same reference and id after the
                            // one guarda wrote.
                            VelraRen.escribteLog(DateTime.Now.ToString("dd-MM-yyyy") + " - " + referencia_ + " - " + id_Solicitado);
                            estatusGuarda = true;
                        }
                        else
                        {
                            // The line guarda wrote is removed only if guarda actually wrote it.
                            if (estatusGuardaMovimiento)
                            { VelraRen.borrarLinea(); }
                            estatusGuarda = false;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Polls and parses like accionFinal but only fills the result fields: it keeps the reply's
        /// amount in importe_C, writes clave_Oper into the shared claveOperacion_, and neither
        /// calls guardaInvalida on "900" nor saves anything.
        /// </summary>
        public void accionCompara(string id_Solicitado, string clave_Oper)
        {
            XmlDocument oXML = new XmlDocument();

            string resultado = "901";

            claveOperacion_ = clave_Oper;

          

            while (resultado == "901")
            {
                resultado = respuesta(id_Solicitado, claveOperacion_);
            }
            if (resultado == "900" || resultado == "")
            {
                if (resultado != "")
                {
                    transaccionExitosa = false;
                    mensajeDelEstatus = "Clave de operación inválida.";
                    estatus = "900";
                }
                else
                {
                    transaccionExitosa = false;
                    mensajeDelEstatus = mensa;
                    estatus = "9999";
                }
                return;
            }

           

            oXML.LoadXml(resultado);
            XmlNodeList elementList = oXML.GetElementsByTagName("PVresultado");
            if (elementList.Count >= 1)
            {
                iniciaVar();//Inicializa las variables por si el servicio falla
                foreach (XmlElement element in elementList)
                {
                    //----------------------------------------------------------
                    XmlNodeList nFolio = element.GetElementsByTagName("folio");
                    XmlNodeList nStatus = element.GetElementsByTagName("status");
                    XmlNodeList nImporte = element.GetElementsByTagName("importe");
                    XmlNodeList nFecha = element.GetElementsByTagName("fecha");

                    estatus = nStatus[0].InnerText;
                    // A missing importe element makes this read throw.
                    importe_C = nImporte[0].InnerText;

                    if (estatus == "2" || estatus == "3" || estatus == "4" || estatus == "6" || estatus == "7")//transacciones exitosas
                    { transaccionExitosa = true; }
                    else
                    { transaccionExitosa = false; }

                    idReferencia = Convert.ToInt32(nFolio[0].InnerText);
                    Fecha = nFecha[0].InnerText.Replace("T", " ").Substring(0, 19);

                    //si tiene 8 elementos hijos el PVresultado
                    //es que no hay informacion para guardar.
                    if (element.ChildNodes.Count == 8)
                    {
                        XmlNodeList nStatusC = element.GetElementsByTagName("statusComentario");
                        mensajeDelEstatus = nStatusC[0].InnerText;
                    }
                    else//lo contrario es que trajo mas informacion para guardar
                    {
                        XmlNodeList nTarjeta = element.GetElementsByTagName("tarjeta");
                        XmlNodeList nCausadenegada = element.GetElementsByTagName("causaDenegada");
                        XmlNodeList nParcializacion = element.GetElementsByTagName("parcializacion");

                        if (nTarjeta.Count == 0)
                        {
                            numeroTarjeta = "";
                        }
                        else
                        { numeroTarjeta = nTarjeta[0].InnerText; }

                        if (nCausadenegada.Count == 0)
                        {
                            mensajeDelEstatus = "";
                        }
                        else
                        { mensajeDelEstatus = nCausadenegada[0].InnerText; }


                        if (nParcializacion.Count == 0)
                        {
                            parcializacion = "";
                        }
                        else
                        { parcializacion = nParcializacion[0].InnerText; }

                        if (element.ChildNodes.Count >= 16)
                        {
                            XmlNodeList nAprobacion = element.GetElementsByTagName("Aprobacion");
                            XmlNodeList nDiferimiento = element.GetElementsByTagName("diferimiento");
                            XmlNodeList nTipoTarjeta = element.GetElementsByTagName("descripcion");




                            if (nTipoTarjeta.Count == 0)
                            {
                                tipoTarjeta = "";
                            }
                            else
                            { tipoTarjeta = nTipoTarjeta[0].InnerText; }

                            if (nAprobacion.Count == 0)
                            {
                                codigoAutorizacion = "";
                            }
                            else
                            { codigoAutorizacion = nAprobacion[0].InnerText; }

                            if (nDiferimiento.Count == 0)
                            {
                                diferimiento = "";
                            }
                            else
                            { diferimiento = nDiferimiento[0].InnerText; }
                        }

                    }

                    // tipoPlan_ still holds the last operation's plan; before any operation it is
                    // null, Convert.ToInt32 gives 0, and a failed result still gets "DENEGADO".
                    if (Convert.ToInt32(tipoPlan_) != 3)
                    {
                        if (!transaccionExitosa)
                        {
                            codigoAutorizacion = "DENEGADO";
                        }

                    }
                   
                }
            }
        }

        /// <summary>
        /// Continues an operation after frmProceso: a non-empty xml is taken as the request id.
        /// Otherwise it calls pideIdDenuevo up to three times and finalizes with the first
        /// non-empty id; if all three come back empty nothing is parsed and the result fields keep
        /// their previous values.
        /// </summary>
        private void lectura(string xml)
        {
            if (xml.Length > 0)
            {
                idSolicitud = xml;
                accionFinal(idSolicitud);
            }
            else
            {
                int conteoRe = 3;

                for (int x = 0; x < conteoRe; x++)
                {
                    // A non-numeric terminal_ makes Convert.ToInt32 throw here, before any request
                    // is sent.
                    idSolicitud = pideIdDenuevo(Convert.ToInt32(tipoPlan_), referencia_, Convert.ToInt32(terminal_), claveOperacion_);

                    if (idSolicitud.Length > 0)
                    {
                        accionFinal(idSolicitud);
                        return;
                        
                    }
                }
            }
            
        }

        /// <summary>
        /// Recovers and saves the result of a known request id. It overwrites the static importe_,
        /// terminal_ and referencia_ with the reply's values, derives tipoTransaccion from the
        /// reply's tipoPlan and saves through GuardaMov with the reply's own date and time. Returns
        /// "estatus --- message" for "900" or no reply, GuardaMov's answer otherwise, and "" when
        /// there is no PVresultado or the plan is a reprint.
        /// </summary>
        public string lectura(string id_Solicitud,string claveOperacion)
        {
            idSolicitud = id_Solicitud;
            XmlDocument oXML = new XmlDocument();

            string resultado = "901";
            while (resultado == "901")
            {
                resultado = respuesta(id_Solicitud, claveOperacion);
            }
            if (resultado == "900" || resultado == "")
            {
                if (resultado != "")
                {
                    transaccionExitosa = false;
                    guardaInvalida();
                    mensajeDelEstatus = "Clave de operación inválida.";
                    estatus = "900";
                }
                else
                {
                    transaccionExitosa = false;
                    mensajeDelEstatus = mensa;
                    estatus = "9999";
                }
                return (estatus + " --- " + mensajeDelEstatus);
            }

            string folio = "";
            string respuesta_ = "";

            


            oXML.LoadXml(resultado);
            XmlNodeList elementList = oXML.GetElementsByTagName("PVresultado");
            if (elementList.Count >= 1)
            {

                iniciaVar();//Inicializa las variables por si el servicio falla
                foreach (XmlElement element in elementList)
                {
                    //----------------------------------------------------------
                    XmlNodeList nFolio = element.GetElementsByTagName("folio");
                    XmlNodeList nTerminal = element.GetElementsByTagName("terminal");
                    XmlNodeList nStatus = element.GetElementsByTagName("status");
                    XmlNodeList nReferencia = element.GetElementsByTagName("referencia");
                    XmlNodeList nImporte = element.GetElementsByTagName("importe");
                    XmlNodeList nFecha = element.GetElementsByTagName("fecha");

                    estatus = nStatus[0].InnerText;
                    folio = nFolio[0].InnerText;
                    // From here on importe_, terminal_ and referencia_ hold the reply's values for
                    // every later hash and save, in any instance.
                    importe_ = nImporte[0].InnerText;
                    terminal_ = nTerminal[0].InnerText;
                    referencia_ = nReferencia[0].InnerText;


                    if (estatus == "2" || estatus == "3" || estatus == "4" || estatus == "6" || estatus == "7")//transacciones exitosas
                    { transaccionExitosa = true; }
                    else
                    { transaccionExitosa = false; }

                    idReferencia = Convert.ToInt32(nFolio[0].InnerText);
                    Fecha = nFecha[0].InnerText.Replace("T", " ").Substring(0, 19);

                    //si tiene 8 elementos hijos el PVresultado
                    //es que no hay informacion para guardar.
                    if (element.ChildNodes.Count == 8)
                    {
                        XmlNodeList nStatusC = element.GetElementsByTagName("statusComentario");
                        mensajeDelEstatus = nStatusC[0].InnerText;
                    }
                    else//lo contrario es que trajo mas informacion para guardar
                    {
                        XmlNodeList nTarjeta = element.GetElementsByTagName("tarjeta");
                        XmlNodeList nCausadenegada = element.GetElementsByTagName("causaDenegada");
                        XmlNodeList nParcializacion = element.GetElementsByTagName("parcializacion");

                        if (nTarjeta.Count == 0)
                        {
                            numeroTarjeta = "";
                        }
                        else
                        { numeroTarjeta = nTarjeta[0].InnerText; }

                        if (nCausadenegada.Count == 0)
                        {
                            mensajeDelEstatus = "";
                        }
                        else
                        { mensajeDelEstatus = nCausadenegada[0].InnerText; }


                        if (nParcializacion.Count == 0)
                        {
                            parcializacion = "";
                        }
                        else
                        { parcializacion = nParcializacion[0].InnerText; }

                        if (element.ChildNodes.Count >= 16)
                        {
                            XmlNodeList nAprobacion = element.GetElementsByTagName("Aprobacion");
                            XmlNodeList nTipoPlan = element.GetElementsByTagName("tipoPlan");
                            XmlNodeList nDiferimiento = element.GetElementsByTagName("diferimiento");
                            XmlNodeList nTipoTarjeta = element.GetElementsByTagName("descripcion");




                            if (nTipoTarjeta.Count == 0)
                            {
                                tipoTarjeta = "";
                            }
                            else
                            { tipoTarjeta = nTipoTarjeta[0].InnerText; }

                            if (nAprobacion.Count == 0)
                            {
                                codigoAutorizacion = "";
                            }
                            else
                            { codigoAutorizacion = nAprobacion[0].InnerText; }

                            if (nDiferimiento.Count == 0)
                            {
                                diferimiento = "";
                            }
                            else
                            { diferimiento = nDiferimiento[0].InnerText; }

                            // Codes "00" and "01" count as sales, "02" as a cancellation and "05"
                            // as a refund; any other code leaves tipoTransaccion as it was, and a
                            // missing tipoPlan element throws.
                            switch (nTipoPlan[0].InnerText)
                            {
                                case "00":
                                    tipoTransaccion = 1;
                                    break;
                                case "01":
                                    tipoTransaccion = 1;
                                    break;
                                case "02":
                                    tipoTransaccion = 2;
                                    break;
                                case "05":
                                    tipoTransaccion = 3;
                                    break;
                            }
                        }

                    }

                    // Uses the static tipoPlan_ of the last operation started here, not the plan
                    // in the reply.
                    if (Convert.ToInt32(tipoPlan_) != 3)
                    {
                        BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                        basicHttpBinding.OpenTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.CloseTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.SendTimeout = new TimeSpan(0, 3, 0);
                        basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 3, 0);
                        EndpointAddress endpointAddress = new EndpointAddress(URLS);
                        PSServicioMPClient cliente = new PSServicioMPClient(basicHttpBinding, endpointAddress);
                        
                        if (!transaccionExitosa)
                        {
                            codigoAutorizacion = "DENEGADO";
                        }

                        // Substring(0, 10) of Fecha gives "yyyy-MM-dd" and Substring(11, 8)
                        // "HH:mm:ss"; importe_ is the reply's amount text, parsed in the current
                        // culture.
                        respuesta_ = cliente.GuardaMov(tipoTransaccion, tipoTarjeta, tipoEntrada, 0, numeroTarjeta, folio, Fecha, Fecha.Substring(0, 10),
                            Fecha.Substring(11, 8), "",id_Solicitud, Convert.ToDecimal(importe_),
                            0, 0, claveOperacion, 0, codigoAutorizacion, 0, terminal_, "9", referencia_);

                        if (respuesta_ == "true")
                        {
                            estatusGuarda = true;
                        }
                        else
                        {
                            estatusGuarda = false;
                        }
                    }
                   
                }
            }
            return respuesta_;
        }


        /// <summary>
        /// Registers a new operation id as soon as accion receives it, before any result exists, so
        /// card and result arguments are zero or empty and date and time are now. On the exact
        /// reply "true" it logs date, reference and id and raises estatusGuardaMovimiento; any
        /// exception, including a bad tipoPlan_ or amount, is swallowed and the flag stays false.
        /// </summary>
        private static void guarda(string Id_Operacion)
        {
            try
            {
                if (Convert.ToInt32(tipoPlan_) != 3)
                {//3 indica: imp en proceso
                    BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                    basicHttpBinding.OpenTimeout = new TimeSpan(0, 3, 0);
                    basicHttpBinding.CloseTimeout = new TimeSpan(0, 3, 0);
                    basicHttpBinding.SendTimeout = new TimeSpan(0, 3, 0);
                    basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 3, 0);
                    EndpointAddress endpointAddress = new EndpointAddress(URLS);

                    PSServicioMPClient cliente = new PSServicioMPClient(basicHttpBinding, endpointAddress);
                    if (cliente.GuardaMovimiento(0, "", 0, 0, "", "", "", DateTime.Now.ToString("yyyyMMdd"),
                            DateTime.Now.ToString("HH:mm:ss"), "", Id_Operacion, Convert.ToDecimal(importe_ == "" ? "0" : importe_),
                            0, 0, claveOperacion_,0,"", 0, terminal_, "9", referencia_) == "true")
                    {
                        
                        VelraRen.escribteLog(DateTime.Now.ToString("dd-MM-yyyy") + " - " + referencia_ + " - " + Id_Operacion);
                        estatusGuardaMovimiento = true;
                    }
                    else
                    {
                        //En caso de no guardar el movimiento no se escribe en la bitacora;
                        //accionFinal borra la ultima linea solo si guarda() la escribio.
                        estatusGuardaMovimiento = false;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Runs when the result poll answers "900": reports the reference through GuardaInvalida,
        /// then registers the movement with an empty id. Unlike guarda it catches nothing, so a WCF
        /// failure propagates to accionFinal or lectura.
        /// </summary>
        private static void guardaInvalida()
        {
            
            if (Convert.ToInt32(tipoPlan_) != 3)
            {
                BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
                basicHttpBinding.OpenTimeout = new TimeSpan(0, 3, 0);
                basicHttpBinding.CloseTimeout = new TimeSpan(0, 3, 0);
                basicHttpBinding.SendTimeout = new TimeSpan(0, 3, 0);
                basicHttpBinding.ReceiveTimeout = new TimeSpan(0, 3, 0);
                EndpointAddress endpointAddress = new EndpointAddress(URLS);

                PSServicioMPClient cliente = new PSServicioMPClient(basicHttpBinding, endpointAddress);
                cliente.GuardaInvalida(referencia_);
                if (cliente.GuardaMovimiento(0, "", 0, 0, "", "", "", DateTime.Now.ToString("yyyyMMdd"),
                            DateTime.Now.ToString("HH:mm:ss"), "", "", Convert.ToDecimal(importe_ == "" ? "0" : importe_),
                            0, 0, claveOperacion_, 0, "", 0, terminal_, "9", referencia_) == "true")
                {

                    // The id slot is empty, so the line reads "date -  - reference".
                    VelraRen.escribteLog(DateTime.Now.ToString("dd-MM-yyyy") + " - " + " - " + referencia_);
                    estatusGuardaMovimiento = true;

                }
                else
                {
                    estatusGuardaMovimiento = false;
                }
                



            }
        }



        /// <summary>
        /// Appends one line to LogTC.txt in the process's current directory, creating the file when
        /// it does not exist.
        /// </summary>
        public static void escribteLog(string mensaje)
        {
            StreamWriter Archivo = new StreamWriter("LogTC.txt", true);
            Archivo.WriteLine(mensaje);
            Archivo.Close();
        }

        /// <summary>
        /// Rewrites LogTC.txt without its last line by reading the whole file; an empty file stays
        /// empty because Take of a negative count yields nothing, and a missing file throws.
        /// </summary>
        public static void borrarLinea()
        {
            string[] lines = System.IO.File.ReadAllLines("LogTC.txt");
            System.IO.File.WriteAllLines("LogTC.txt", lines.Take(lines.Length - 1).ToArray());
        }






    }
}

namespace PS_VelraRen.WServicio
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PSServicioMPClient : System.ServiceModel.ClientBase<IPSServicioMP>, IPSServicioMP
    {
        public PSServicioMPClient()
        {

        }

        public PSServicioMPClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {

        }

        public PSServicioMPClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {

        }

        public PSServicioMPClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {

        }

        public PSServicioMPClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {

        }

        public string GuardaMovimiento(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDO, string NUM_TRANSAC)
        {
            return base.Channel.GuardaMovimiento(TIPO_MOVTC, TIPO_TARJETA, TIPO_ENTRADA, CODIGO_CAJA, NUM_TARJETA, REFER_MOVT, FECHAHORA_TC, FECHA_MOVTC, HORA_MOVTC, AUTORIZ_MOVTC, REFER_PS, IMPORTE_MOVTC, CARGO_MOVTC, RENGLON_MOVCAJ, ID_CLIENTE, COD_TCPROMO, APROBACION_MOV, PROPINA_MOVTC, NUM_TERMINAL, ID_PROVEEDO, NUM_TRANSAC);
        }

        public string GuardaIdOperacion(string Id_Operacion, string NUM_TRANSAC)
        {
            return base.Channel.GuardaIdOperacion(Id_Operacion, NUM_TRANSAC);
        }

        public string GuardaInvalida(string NUM_TRANSAC)
        {
            return base.Channel.GuardaInvalida(NUM_TRANSAC);
        }

        public string GuardaFolio(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC)
        {
            return base.Channel.GuardaFolio(TIPO_MOVTC, TIPO_TARJETA, TIPO_ENTRADA, CODIGO_CAJA, NUM_TARJETA, REFER_MOVT, FECHAHORA_TC, FECHA_MOVTC, HORA_MOVTC, AUTORIZ_MOVTC, REFER_PS, IMPORTE_MOVTC, CARGO_MOVTC, RENGLON_MOVCAJ, ID_CLIENTE, COD_TCPROMO, APROBACION_MOV, PROPINA_MOVTC, NUM_TERMINAL, ID_PROVEEDOR, NUM_TRANSAC);
        }

        public string GuardaMov(int TIPO_MOVTC, string TIPO_TARJETA, int TIPO_ENTRADA, int CODIGO_CAJA, string NUM_TARJETA, string REFER_MOVT, string FECHAHORA_TC, string FECHA_MOVTC, string HORA_MOVTC, string AUTORIZ_MOVTC, string REFER_PS, decimal IMPORTE_MOVTC, decimal CARGO_MOVTC, int RENGLON_MOVCAJ, string ID_CLIENTE, int COD_TCPROMO, string APROBACION_MOV, decimal PROPINA_MOVTC, string NUM_TERMINAL, string ID_PROVEEDOR, string NUM_TRANSAC)
        {
            return base.Channel.GuardaMov(TIPO_MOVTC, TIPO_TARJETA, TIPO_ENTRADA, CODIGO_CAJA, NUM_TARJETA, REFER_MOVT, FECHAHORA_TC, FECHA_MOVTC, HORA_MOVTC, AUTORIZ_MOVTC, REFER_PS, IMPORTE_MOVTC, CARGO_MOVTC, RENGLON_MOVCAJ, ID_CLIENTE, COD_TCPROMO, APROBACION_MOV, PROPINA_MOVTC, NUM_TERMINAL, ID_PROVEEDOR, NUM_TRANSAC);
        }

        public string ActivaMediosPago(string usuario, string clave)
        {
            return base.Channel.ActivaMediosPago(usuario, clave);
        }

        public string Autenticacion(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan)
        {
            return base.Channel.Autenticacion(Usuario, Password, ClientId, SerialPos, PubKeyModule, PubKeyExponent, Stan);
        }

        public string CambioPassword(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string newPassword)
        {
            return base.Channel.CambioPassword(Usuario, Password, ClientId, SerialPos, PubKeyModule, PubKeyExponent, Stan, newPassword);
        }

        public string Venta(string Usuario, string Password, string ClientId, string SerialPos, string PubKeyModule, string PubKeyExponent, string Stan, string NumeroCuenta, string NombreTarjetabiente, string FechaExpiracion, string Track1, string Track2, string CVV, string monto, string tipoEntrada, string KSN, string PacketEncryptedTrack, string PAN, string EMVTLVData, string Dato1, string Dato2)
        {
            return base.Channel.Venta(Usuario, Password, ClientId, SerialPos, PubKeyModule, PubKeyExponent, Stan, NumeroCuenta, NombreTarjetabiente, FechaExpiracion, Track1, Track2, CVV, monto, tipoEntrada, KSN, PacketEncryptedTrack, PAN, EMVTLVData, Dato1, Dato2);
        }
    }
}

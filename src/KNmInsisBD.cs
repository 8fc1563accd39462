namespace KNmInsisBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using Midas;

    /// <summary>
    /// Interface base del componente.
    /// </summary>
    [ComVisible(true)]
    [Guid("B7337C64-B313-47A8-B899-F1D11461E914")]
    public interface IKNmInsis
    {
        /// <summary>
        /// Establece los paramentros del objeto ADO.
        /// </summary>
        /// <param name="valueA">Dato de conexion a Activdirectory.</param>
        /// <param name="valueB">Dato de conexion a Activdirectory.</param>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Realiza el Login en el componente.
        /// </summary>
        /// <param name="p_data_in">Entrada de datos.</param>
        /// <param name="p_data_out">Salida de datos.</param>
        /// <param name="p_txtError">Texto de error.</param>
        /// <returns>True o false segun el resultado.</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Metodo generico.
        /// </summary>
        /// <param name="pDataIN">Datos de entrada.</param>
        /// <param name="pDataOUT">Datos de retorno.</param>
        /// <returns>Resultado del procesamiento.</returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Obtiene la fecha del servidor SQL.
        /// </summary>
        /// <returns>Fecha del servidor.</returns>
        System.DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza las Salidas de ADI_KNmInsis.
        /// </summary>
        /// <param name="pStCodProg">Codigo del programa.</param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Obtiene el path de un programa arreglo.
        /// </summary>
        /// <param name="pArrPrograma">Datos de entrada: arreglo de codigos de programa.</param>
        /// <param name="pStParams">Parametros adicionales.</param>
        /// <param name="pStTipUsua">Tipo de usuario.</param>
        /// <param name="pStCodUsua">Codigo de usuario.</param>
        /// <param name="pDataOUT">Arreglo con los paths.</param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Genera el numero de Tiquete.
        /// </summary>
        /// <param name="pDataIN">Datos de entrada: tabla, columna y numero actual.</param>
        /// <returns>Operacion: 1=ok, 0=error.</returns>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Asigna los datos de empresa al componente.
        /// </summary>
        /// <param name="pDataIN">Datos de empresa.</param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Ejecuta una sentencia SQL.
        /// </summary>
        /// <param name="pDataIN">Sentencia SQL.</param>
        /// <param name="pDataOUT">Datos en caso de select.</param>
        /// <param name="pStError">Texto de error.</param>
        /// <returns>Operacion: 1=ok, 0=error.</returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        /// <summary>
        /// Metodo generico: procesar.
        /// </summary>
        /// <param name="pDataIn">Arreglo de datos.</param>
        /// <param name="pDataOut">Arreglo de salida.</param>
        /// <param name="pStEror">Texto de error.</param>
        int procesar(object pDataIn, out object pDataOut, out string pStEror);

        /// <summary>
        /// Metodo generico: progreso.
        /// </summary>
        /// <param name="pDataIn">Arreglo de datos.</param>
        /// <param name="pDataOut">Arreglo de salida.</param>
        /// <param name="pStError">Texto de Error.</param>
        int progreso(object pDataIn, out object pDataOut, out string pStError);
    } //// End of interface IKNmInsis

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5700ECB5-591B-4EA2-8395-8555309008D9")]
    [ProgId("KNmInsisBD.KNmInsis")]
    public class KNmInsis: IKNmInsis, IAppServer, IDisposable
    {
        private ServiceReference.IKNmInsisWCF com = null;
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
                 
        object g_data_in;
        object g_data_out;
        string g_Txterror , g_valueA, g_valueB;


        public KNmInsis()
        {           
        }

        /// <summary>
        /// Rebuilds the channel from the endpoint values saved by Set_Appserver and replays the
        /// last input passed to ProgramLogin. Both must have been called at least once before any
        /// retry. A login that does not return 1, a connection failure during it included (ProgramLogin
        /// turns that into a 0 result), throws its error text, so the call is not sent again.
        /// </summary>
        private void InicializaServer()
        {            
            Set_Appserver(g_valueA, g_valueB);
            // A login result other than 1 throws the server's error text as a
            // COMException, so the original call is not retried.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 1)
                throw new COMException(g_Txterror);
        }       

        /// <summary>
        /// Sends a dataset delta to the server. On a dropped connection it logs in again and sends
        /// the same call once more. After a timeout it logs in again but reports the inactivity
        /// message instead of sending the call again, because the server may already have applied
        /// the delta. A null result comes back as DBNull so the COM caller always gets a value.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {               
            // FaultException derives from CommunicationException, so its catch must stay first.
            // Otherwise server faults would be retried as if the connection had dropped.
            // TimeoutException is not a CommunicationException, so it needs its own catch.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);                
                return (result != null) ? result : DBNull.Value;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
                // The retry runs inside the catch block. If it fails again, that exception goes to
                // the caller as it is, without the COMException wrapper and without a further
                // retry.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);                
                return (result != null) ? result : DBNull.Value;
            }
            catch (System.TimeoutException TE)
            {
                //Reinicializa los valores del servidor sin enviar de nuevo la consulta.
                InicializaServer();
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Reads records through the server provider. The service contract needs Params as
        /// object[], while COM may pass DBNull, a scalar or an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
         {
            //Inicializa los parametros
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string, which is then wrapped in a one-element array below.
            // For example, DBNull becomes { "" } and 5 becomes { 5 }.
            if (Params is DBNull)
                Params = "";
            object[] asParams;
            if (Params is object[])            
                asParams = (object[])Params;            
            else
            {
                asParams = new object[1];
                asParams[0] = Params;
            }
        
            try
            {
               object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,Options ,CommandText, ref asParams, ref OwnerData);
               // After a successful call the caller's Params is reset to an empty string. Values
               // the service returns in asParams are not copied back.
               Params = "";
               return result;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options ,CommandText, ref asParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options ,CommandText, ref asParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }


        /// <summary>
        /// The cast is outside the try block, so a value that is neither DBNull nor an object[]
        /// reaches the caller as an InvalidCastException, without a COM wrapper. DBNull is sent as
        /// { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] asData;
            if (!(Data is DBNull))
                asData = (object[])Data;
            else
            {
                asData = new object[1];
                asData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, asData);                
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, asData);                
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }


        /// <summary>
        /// Retries once, after logging in again, on a connection failure only. A timeout ends with
        /// the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {            
            try
            {                                
                return com.AS_GetProviderNames();                
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();                
                return com.AS_GetProviderNames();                
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }   

        /// <summary>
        /// Same retry rule as AS_GetProviderNames: one retry after logging in again on a connection
        /// failure, none on a timeout.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        { 
			try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);                
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);                
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
		}

        /// <summary>
        /// Same retry rule as AS_GetProviderNames: one retry after logging in again on a connection
        /// failure, none on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) 
		{ 
			try
            {
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                //Reinicializa los valores del servidor y envia nuevamente la consulta.
                InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
		}

        /// <summary>
        /// Never retried. Connection failures and timeouts both become COM errors, so the command
        /// is not sent a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) 
		{ 
			try
            {
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);                
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.Message);
            }
            catch (System.TimeoutException TE)
            {           
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
		}

     
        /// <summary>
        /// Saves the input before casting it, so that InicializaServer can replay the same login
        /// after a reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT;
                int retorno = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retorno;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {                
                p_data_out = 0;
                p_txtError = CM.Message;
                return 0;
            }
            catch (System.TimeoutException TE)
            {
                p_data_out = 0;
                p_txtError = TE.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other members, this message is the exception text only, without the
                // type name. A non-array p_data_in ends up here.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent to the service as { "" }. Any other value must be an object[]. That cast
        /// is outside the try block, so a wrong type is not wrapped. Connection failures and
        /// timeouts are never retried here.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] asData;
            if (pDataIN is DBNull)
            {
                asData = new object[1];
                asData[0] = "";
            }
            else
                asData = (object[])pDataIN;

            try
            {
                object[] pDataOUTws; 
                int resultado = com.Generic(asData, out pDataOUTws);
                // The out value is assigned to object so that COM receives the array as a variant.
                pDataOUT = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return resultado;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }


        /// <summary>
        /// No retry. Every failure is reported with the exception type name, two spaces and a
        /// message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  "+MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }    


        /// <summary>
        /// No retry. Every failure is reported with the exception type name, two spaces and a
        /// message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }


        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so a wrong type
        /// comes back as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUTws;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTws);
                pDataOUT = pDataOUTws; // WS no puede recibir como parámetro object (COM)
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }


        /// <summary>
        /// No retry. The input must be an object[]. The service result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }


        /// <summary>
        /// No retry. The input must be an object[].
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }


        /// <summary>
        /// Retried once, after logging in again, on a connection failure or a timeout. The
        /// statement can therefore reach the server twice if the first attempt was processed before
        /// the failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTws;
                int procesamiento = com.EjecutarSQL((object[])pDataIN, out pDataOUTws, out pStError);
                pDataOUT = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return procesamiento;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] pDataOUTws;
                int procesamiento = com.EjecutarSQL((object[])pDataIN, out pDataOUTws, out pStError);
                pDataOUT = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return procesamiento;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] pDataOUTws;
                int procesamiento = com.EjecutarSQL((object[])pDataIN, out pDataOUTws, out pStError);
                pDataOUT = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return procesamiento;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }


        /// <summary>
        /// No retry. Connection failures and timeouts report the inactivity message.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStEror)
        {
            try
            {                
                object[] pDataOUTws;
                int procesamiento = com.procesar((object[])pDataIn, out pDataOUTws, out pStEror);
                pDataOut = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return procesamiento;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }        
        }

        /// <summary>
        /// No retry. Connection failures and timeouts report the inactivity message.
        /// </summary>
        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataOUTws;
                int procesamiento = com.progreso((object[])pDataIn, out pDataOUTws, out pStError);
                pDataOut = pDataOUTws; // WS no puede recibir como parámetro object (COM)
                return procesamiento;
            }
            catch (System.ServiceModel.FaultException FE)
            {
                throw new COMException(FE.Message);
            }
            catch (System.ServiceModel.CommunicationException CM)
            {
                throw new COMException(CM.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Must be called before any other member, because com stays null until then. The values
        /// are kept so that InicializaServer can rebuild the channel. Each call aborts the
        /// previous channel and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ValreviaDiscovery.ServiceWrapper<ServiceReference.IKNmInsisWCF>(valueA, valueB).Channel;
        }


        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
  
        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted channel throws. Otherwise the
        /// channel is closed normally. This relies on the channel implementing IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if(com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }


    } //// End of Class KNmInsis
} //// End of namespace KNmInsisBD

/*
 * Exposes a WCF service to COM clients by forwarding each COM call to the operation of the same
 * name on the channel in com. This includes the Midas IAppServer data-provider calls, and COM
 * variants are reshaped into object arrays wherever the service contract needs them. Set_Appserver
 * must run first to build the channel. ProgramLogin records its input so that InicializaServer can
 * rebuild the channel and log in again. When the connection drops, several methods reconnect this
 * way and retry once, and most other failures are rethrown as a COMException whose text the COM
 * caller can show.
 */
using System;

namespace KBpPeclaBD
{
    [System.Runtime.InteropServices.GuidAttribute("96E13E76-1438-402A-A418-494713BB0061")]
    [System.Runtime.InteropServices.ProgId("KBpPeclaBD.KBpPecla")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class KBpPecla : Midas.IAppServer, IDisposable, IKBpPecla
    {
        /// <summary>
        /// Proxy channel to the WCF service, null until Set_Appserver runs; a call made earlier
        /// fails inside its try block and, in most methods, reaches the caller as a COMException.
        /// </summary>
        private KBpPeclaBD.ServiceReference.IKBpPeclaWCF com;
        /// <summary>
        /// Last login input, kept by ProgramLogin so InicializaServer can replay the same login
        /// after reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Filled by the replayed login in InicializaServer; g_Txterror supplies the COMException
        /// text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments kept from Set_Appserver so the channel can be rebuilt with the same
        /// values.
        /// </summary>
        private string g_servidor;
        private string g_servicio;
        /// <summary>
        /// Text appended after the exception type name when a timeout or lost connection is
        /// reported to the COM caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBpPecla()
        {
        }

        /// <summary>
        /// Reconnects by building a new channel from the stored endpoint arguments and then
        /// replaying the last login. Only a result of 1 counts as failure, and ProgramLogin returns
        /// 0 when the login itself hits a connection or timeout error, so such errors do not raise
        /// here.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Stores both arguments for later reconnects, then replaces com with a channel built from
        /// them by the service wrapper; this must run before any other call.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_servicio = valueB;
            com = new KactusDiscovery.ServiceWrapper<KBpPeclaBD.ServiceReference.IKBpPeclaWCF>(valueA, valueB).Channel;
        }
    
        #region IAppServer Members
    
        /// <summary>
        /// Sends client deltas to the service; ErrorCount and OwnerData are filled by the remote
        /// call and flow back to the COM caller.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
       {
           // FaultException derives from CommunicationException, so its catch must stay first;
           // otherwise a fault raised by the service would be treated as a lost connection and
           // retried.
           try
           {
               object data= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               // A null result becomes DBNull.Value, which COM receives as a Null variant rather
               // than an empty one.
               if (data == null) return DBNull.Value;
               return data;
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               // Reconnect and retry once; an exception from the retry is not caught by the
               // sibling handlers and reaches the caller unchanged.
               InicializaServer();
               object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               if (data == null) return DBNull.Value;
               return data;
           }
           catch (TimeoutException timeout)
           {
               // Reconnects so the next call gets a fresh channel, but this call still fails with
               // the inactivity text.
               InicializaServer();
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName  + ex.Message);
           }
       }       

       

       /// <summary>
       /// Normalizes Params into the object array the contract requires: a null CommandText becomes
       /// empty, DBNull becomes an empty string, and any non-array value is wrapped. For example,
       /// Params = 5 is sent as {5}, and DBNull is sent as {""}.
       /// </summary>
       public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
       {
           if (CommandText == null) CommandText = "";
           if (Params is System.DBNull) Params = "";
           object[] ParamNew;
           if(Params is object[] && !( Params is System.DBNull) )
                ParamNew=(object[])Params;
           else
           {
               ParamNew = new object[1];
               ParamNew[0] = Params;
           }
           
           try
           {
               object resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamNew, ref  OwnerData);
               // Params goes back to the COM caller as an empty string, not as the array the
               // service may have changed.
               Params = "";
               return resul;
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               InicializaServer();
               object resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,ref ParamNew , ref OwnerData);
               Params = "";
               return resul;
           }
           catch (TimeoutException timeout)
           {
               // Here a timeout also triggers a reconnect and a single retry, with the same
               // reshaped arguments.
               InicializaServer();
               object resul = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamNew, ref  OwnerData);
               Params = "";
               return resul;
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
           }
       }

       /// <summary>
       /// A non-DBNull Data must already be an object array; because the cast runs before the try,
       /// any other value fails with an InvalidCastException that is not turned into a
       /// COMException. DBNull is sent as {""}.
       /// </summary>
       public object AS_DataRequest(string ProviderName, object Data)
       {
           object[] ParamNew;
           if (!(Data is System.DBNull))
               ParamNew = (object[])Data;
           else
           {
               ParamNew = new object[1];
               ParamNew[0] = "";
           }
           try
           {
               return com.AS_DataRequest(ProviderName, ParamNew);
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               InicializaServer();
               return com.AS_DataRequest(ProviderName, ParamNew);
               
           }
           catch (TimeoutException timeout)
           {
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName  + ex.Message);
           }
       }

       /// <summary>
       /// Pass-through with no arguments: a lost connection is retried once after reconnecting, and
       /// a timeout is reported with the inactivity text.
       /// </summary>
       public object AS_GetProviderNames()
       {
           try
           {
               return com.AS_GetProviderNames();
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               InicializaServer();
               return com.AS_GetProviderNames();
           }
           catch (TimeoutException timeout)
           {
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
           }
       }

       /// <summary>
       /// OwnerData is passed by reference, so values set by the service flow back to the COM
       /// caller, and the same holds for the single retry.
       /// </summary>
       public object AS_GetParams(string ProviderName, ref object OwnerData)
       {
           try
           {
               return com.AS_GetParams(ProviderName, ref OwnerData);
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               InicializaServer();
               return com.AS_GetParams(ProviderName, ref OwnerData);
           }
           catch (TimeoutException timeout)
           {
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
           }
       }

       /// <summary>
       /// Same error mapping as AS_GetParams: one reconnect and retry on a lost connection, and no
       /// retry on a timeout.
       /// </summary>
       public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
       {
           try
           {
               return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               InicializaServer();
               return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
           }
           catch (TimeoutException timeout)
           {
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
           }
       }

       /// <summary>
       /// Here a lost connection is not retried; it is reported with the communication exception's
       /// own message.
       /// </summary>
       public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
       {
           try
           {
               com.AS_Execute(ProviderName, CommandText, ref  Params, ref OwnerData);
           }
           catch (System.ServiceModel.FaultException faultex)
           {
               throw new System.Runtime.InteropServices.COMException(faultex.Message);
           }
           catch (System.ServiceModel.CommunicationException comex)
           {
               throw new System.Runtime.InteropServices.COMException(comex.Message);
           }
           catch (TimeoutException timeout)
           {
               throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
           }
           catch (Exception ex)
           {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
           }
       }
        #endregion

       /// <summary>
       /// Evento de falla del canal WCF
       /// </summary>
       /// <param name="sender"></param>
       /// <param name="e"></param>
        void OnChannelFaulted(object sender, EventArgs e)
        {
           
        }


        #region IDisposable Members
        /// <summary>
        /// Cierre del objeto WCF
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed gracefully, since Close would throw, so
                // it is aborted instead; the casts rely on com being a WCF client channel.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    
        #endregion







        /// <summary>
        /// Logs in with the given object array, storing it first so InicializaServer can repeat the
        /// login later. Connection and timeout errors do not throw: they return 0, with p_data_out
        /// set to the boxed number 0 and the error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // The input must be an object array or null; anything else fails the cast and is
                // reported as a COMException carrying the cast message.
                System.Object[] args = (Object[])p_data_in;
                object[] pData_out ;
                int res=  com.ProgramLogin(args, out pData_out, out p_txtError);
                p_data_out = pData_out;
                return res;
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                p_data_out = 0;
                p_txtError = comex.Message;
                return 0;
            }
            catch (TimeoutException timeout)
            {
                p_data_out = 0;
                p_txtError = timeout.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}; any other value must be an object array, and because this
        /// cast runs before the try, a wrong type surfaces as an InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] args;
            if (pDataIN is System.DBNull)
            {
                args = new object[1];
                args[0] = "";
            }
            else
                args = (Object[])pDataIN;
            try
            {
                object[] pData_out;
                int res = com.Generic(args, out pData_out);
                pDataOUT = pData_out;
                return res;
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // A lost connection is not retried here; like a timeout, it is reported with the
                // inactivity text.
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); 
            }
        }

        /// <summary>
        /// Returns the service's date and time with no reconnect; in each failure text, two spaces
        /// separate the type name from the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Forwards the program code unchanged, using the same error mapping as
        /// BuscarFechaServidor, with no reconnect or retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// pArrPrograma must be an object array; the cast sits inside the try, so a wrong type
        /// becomes a COMException, and the service's result array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] args = (Object[])pArrPrograma;
                object[] res;
                com.BuscarPathProgramaArreglo(args, pStParams, pStTipUsua, pStCodUsua, out res);
                pDataOUT = res;
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Returns the service's integer result directly; the input must be an object array, and a
        /// wrong type is reported as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] args = (Object[])pDataIN;
                return com.GenerarRMT(args);
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// The input must be an object array; no result is returned, and failures map exactly as in
        /// GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] args = (Object[])pDataIN;
                com.AsignaEmpresa(args);
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code, its output array through pDataOUT and its error text
        /// through pStError.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] args = (Object[])pDataIN;
                object[] data;
                int res = com.EjecutarSQL(args, out data, out pStError);
                pDataOUT = data;
                return res;
            }
            catch (System.ServiceModel.FaultException faultex)
            {
                throw new System.Runtime.InteropServices.COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // Reconnects and retries once; the input is cast again because args from the try
                // block is out of scope here.
                InicializaServer();
                object[] data;
                int res = com.EjecutarSQL((object[])pDataIN, out data, out pStError);
                pDataOUT = data;
                return res;
            }
            catch (TimeoutException timeout)
            {
                // Reconnects so the next call has a fresh channel, then still reports the timeout
                // to the caller.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
 
    }
}

/*
 * Exposes a COM class that forwards each call to a WCF service channel and turns service errors
 * into COMException for the COM caller. Set_Appserver has to run first: it stores two connection
 * values and builds the channel every other method uses. ProgramLogin keeps its input so that,
 * when some methods catch a CommunicationException, InicializaServer can rebuild the channel from
 * the stored values, log in again and repeat the call once. Faults from the service keep their own
 * message, while timeouts and lost connections mostly surface as the exception type name plus the
 * fixed Message text. Dispose then closes or aborts the channel.
 */
using System;
using KactusDiscovery;
using KNmPcreaBD.ServiceReference;
using System.Runtime.InteropServices;

using System.ServiceModel;
using Midas;

namespace KNmPcreaBD
{
    /// <summary>
    /// COM clients create this class through this ProgId and GUID, and AutoDual also exposes its
    /// public members through a dual class interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPcreaBD.KNmPcrea")]
    [Guid("FA418109-3AF7-4F86-B63E-CC8161143F3B")]
    public class KNmPcrea : IKNmPcrea, IAppServer, IDisposable
    {		
		/// <summary>
		/// The session channel to the service. It is null until Set_Appserver runs, and is replaced
		/// each time Set_Appserver runs, including the runs made by InicializaServer.
		/// </summary>
		private IKNmPcreaWCF com;

		/// <summary>
		/// Login payload from the latest ProgramLogin call, replayed by InicializaServer when the
		/// channel is rebuilt.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// These receive the output and error text of a replayed login; only g_Txterror is read, to
		/// build the exception when that login returns 1.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;
        /// <summary>
        /// Connection values from the latest Set_Appserver call, which InicializaServer reuses to
        /// rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
		/// <summary>
		/// Appended to the exception type name when a call times out or loses its connection and is
		/// not retried.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Creates no channel. COM activation needs this public parameterless constructor, and
        /// Set_Appserver must follow before any service call.
        /// </summary>
        public KNmPcrea()
        {}
        /// <summary>
        /// Reconnects with the stored values and then logs in again with the stored payload. It
        /// throws only when ProgramLogin returns 1. A return of 0, which ProgramLogin also gives
        /// when the login cannot reach the server, does not throw, so the caller's retry still runs
        /// on the new channel.
        /// </summary>
        private void InicializaServer()
		{
            Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
		}

        /// <summary>
        /// Replaces the channel each time it is called. The previous channel is aborted, since it
        /// may be faulted.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            // Stored before the channel is built, so a later InicializaServer reconnects with the
            // same values.
            g_valueA = valueA;
            g_valueB = valueB;

            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKNmPcreaWCF>(valueA, valueB).Channel;
        }

        #region IAppServer Members

        /* PCrea Methods */
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object pReturn;
            try
            {
                pReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM callers receive as a Null
                // variant rather than an Empty one.
                if (pReturn == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pReturn;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so its handler must stay
                // first. Otherwise an error raised by the service would trigger a reconnection and
                // send the delta a second time.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {

                // This covers lost connections and faulted channels: the delta is sent again once
                // on the rebuilt channel. An exception thrown by this retry is not caught by the
                // neighbouring handlers and reaches the caller unwrapped.
                this.InicializaServer();
                pReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pReturn == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return pReturn;
                }
            }
            catch (TimeoutException e)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception is wrapped with its type name followed directly by its
                // message, with no separator. This includes the NullReferenceException raised when
                // Set_Appserver never ran.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// The COM arguments are normalized before the call. A null CommandText becomes an empty
        /// string, and Params becomes the object[] the contract expects: Params = 5 becomes { 5 },
        /// an object[] passes through unchanged, and DBNull becomes "" and then { "" }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] ParamsAux;
            if (Params is object[] && !(Params is System.DBNull))
            {
                ParamsAux = (object[])Params;
            }
            else
            {
                ParamsAux = new object[] { Params };
            }
            object pReturn;
            try
            {
                pReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                // Params is reset to an empty string after the call, so whatever the service wrote
                // back into ParamsAux is not returned to the COM caller.
                Params = "";
                return pReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                pReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return pReturn;
            }
            catch (TimeoutException)
            {
                // Unlike the other provider calls, a timeout here also reconnects and repeats the
                // request once.
                this.InicializaServer();

                pReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return pReturn;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Only DBNull is replaced, by { "" }. Any other Data must already be an object[], and null
        /// passes through as a null array. The cast runs outside the try, so a value of another
        /// type escapes as InvalidCastException rather than COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataArray;

            if (Data != DBNull.Value)
            {
                DataArray = (object[])Data;
            }
            else
            {
                DataArray = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataArray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Repeated once on the rebuilt channel; an exception from this second call leaves
                // the method unwrapped.
                return com.AS_DataRequest(ProviderName, DataArray);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same pattern as the other provider calls: one reconnect and retry after a lost
                // connection, while a timeout is reported and not retried.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // OwnerData is passed by ref to the retry as well, so the caller sees the value
                // from the attempt that completes.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Retried once after reconnecting, like AS_DataRequest; a timeout is reported
                // without a retry.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the other provider calls, a lost connection is not retried. Only its
                // message is passed on, and the channel stays as it is until Set_Appserver or
                // another method's retry replaces it.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion
		
        /// <summary>
        /// The payload is stored first, even when the call then fails, so later reconnections
        /// replay this login. p_data_in must be an object[]; the cast runs inside the try, so a
        /// value of another type becomes a COMException.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
            try
            {
				g_data_in = p_data_in;
				object [] o_p_data_out;
				int response = com.ProgramLogin((object[])p_data_in, out o_p_data_out, out p_txtError);
				p_data_out = o_p_data_out;
            	return response;
            }                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
				// A lost connection or timeout is not thrown. The method returns 0, with
				// p_data_out set to the boxed integer 0 and the exception message in p_txtError,
				// so callers have to check p_txtError as well as the return value.
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
            }
            catch (TimeoutException e)
            {
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
		}

		public Int32 Generic(object pDataIN, out object pDataOUT)
		{
			object[] pDataIN_;
			
			// DBNull input becomes { "" }. Any other input is cast to object[] before the try, so
			// a value of another type escapes as InvalidCastException.
			if(pDataIN is System.DBNull)
            {
                pDataIN_ = new object[] { "" };
			}
			else
			{
			    pDataIN_ = (object []) pDataIN;
			}
            try
            {
				object[] tmpDataOUT;

				int response = com.Generic(pDataIN_, out tmpDataOUT);

				pDataOUT = tmpDataOUT;

				return response;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // There is no reconnection here: a lost connection is reported as the exception
                // type name plus Message, and the channel is left as it is.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + e.Message);
            }
		}

		/// <summary>
		/// This method and the next four share one pattern. Each forwards the call and never
		/// reconnects, and reports lost connections and timeouts as the exception type name, two
		/// spaces and Message.
		/// </summary>
		public DateTime BuscarFechaServidor()
		{
            try
			{
                return com.BuscarFechaServidor();
			}                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] tmpDataOUT;
				// pArrPrograma must be an object[]; the cast runs inside the try, so a value of
				// another type is reported as a COMException that names InvalidCastException.
				com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out tmpDataOUT);
				pDataOUT = tmpDataOUT;
			}
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		public Int32 GenerarRMT(object pDataIN)
		{
			try
			{
				// A null pDataIN passes the cast as a null array and reaches the service
				// unchanged.
				return com.GenerarRMT((object[])pDataIN);
			}                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				// Nothing is returned, so a failure can only be seen as a COMException.
				com.AsignaEmpresa((object[])pDataIN);
			}                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}

		public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] tmpDataOUT;
				Int32 pReturn = com.EjecutarSQL((object[])pDataIN, out tmpDataOUT, out pStError);
				// The typed array is assigned to the object out parameter so that COM receives it
				// as a variant.
				pDataOUT = tmpDataOUT;
				return pReturn;
			}                        
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException )
            {
                // Like the provider calls, a lost connection leads to a reconnect and one repeat,
                // and pStError then comes from the second attempt.
                this.InicializaServer();
				object[] tmpDataOUT;

				Int32 pReturn = com.EjecutarSQL((object[])pDataIN, out tmpDataOUT, out pStError);
				pDataOUT = tmpDataOUT;

                return pReturn;
            }
            catch (TimeoutException e)
            {
                // The server may already have run the statement, so it is not sent again.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
				throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
		}
        void OnChannelFaulted(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Does nothing when Set_Appserver never ran, because com is still null. The field is not
        /// cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            // A faulted channel cannot be closed; Close would throw. It is aborted instead, as it
            // is when Close fails because the server cannot be reached.
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }
    }
}

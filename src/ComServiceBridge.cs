/*
 * Exposes a sessionful WCF service to COM clients. The COM-visible class reshapes variant
 * arguments into object arrays, forwards each call to a channel built by Set_Appserver, and turns
 * WCF failures into COMException. Callers run Set_Appserver, then ProgramLogin, then the data
 * calls. Before Set_Appserver the channel field is null, so a call made then fails inside its try
 * and the general handler reports it. Host, port and the last login input are kept so
 * InicializaServer can rebuild the channel and log in again after a transport failure; some
 * methods then retry once, others only report.
 */
namespace KactusComClient {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;
    using System.Runtime.InteropServices;
    using Midas;
    using KactusDiscovery;
    using KactusComClient.ServiceReference;
    
    /// <summary>
    /// AutoDual also generates a class interface over all public members, so COM clients can bind
    /// late through the ProgId or early through this class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("649E7916-21BC-4CC4-AA7B-50AAAA8EFD82")]
    [ProgId("KNmDpepmBD.KNmDpepm")]
    public class ComServiceBridge : IComServiceBridge, Midas.IAppServer, IDisposable {
        /// <summary>
        /// Channel to the service, replaced by each Set_Appserver call; it is cast to
        /// IClientChannel to abort it, close it or read its state.
        /// </summary>
        IKactusWcfService com;
        /// <summary>
        /// Fixed text appended to the exception type name when a call times out or, in several
        /// methods, when the transport fails.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Raw input of the last ProgramLogin call, replayed by InicializaServer on a rebuilt
        /// channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Last host and port given to Set_Appserver, reused when InicializaServer rebuilds the
        /// channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Leaves the channel null, so Set_Appserver must run before any service call.
        /// </summary>
        public ComServiceBridge() {
        }
        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the last login
        /// data. A login result of 1, which a login that fails to reach the service also gives, is
        /// raised as a COMException carrying the error text. Any other result lets the caller's
        /// retry go ahead.
        /// </summary>
        private void InicializaServer() {
            // The contract requires sessions, so the new channel starts a fresh session, and the
            // stored login is sent on it before the caller retries.
            this.Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1) {
                throw new COMException(this.g_Txterror);
            }
        }
        /// <summary>
        /// Forwards a delta to the service. A transport failure is retried once on a rebuilt
        /// channel, while a timeout is not resent.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a null variant
                // rather than an empty one.
                if (result == null) {
                    return System.DBNull.Value;
                } else {
                    return result;
                }
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                // The retry runs inside the catch block, as every retry in this class does, so a
                // second failure skips the handlers of this try and reaches the caller
                // unconverted.
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) {
                    return System.DBNull.Value;
                } else {
                    return result;
                }
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera. The server may already have applied the delta, so
                // the channel is rebuilt for the next call but this one is not sent again.
                this.InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                // Any other exception is reported as its type name followed directly by its
                // message, with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the variant arguments before the call: a null command text becomes an empty
        /// string, and Params always reaches the service as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps, so the service receives
            // {""}.
            if (Params is System.DBNull) {
                Params = "";
            }
            object[] v_Params;
            // An object array passes through as is. Any other value, null included, is wrapped in
            // a one-element array, so Params = 5 gives {5} and null gives {null}.
            if (Params is object[] && !(Params is System.DBNull)) {
                v_Params = (object[])Params;
            } else {
                v_Params = new object[1];
                v_Params[0] = Params;
            }
            try {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params,
                ref OwnerData);
                // The caller's Params is set to an empty string, so the array the service hands
                // back through v_Params never reaches COM.
                Params = "";
                return result;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params,
                ref OwnerData);
                Params = "";
                return result;
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                this.InicializaServer();
                // Unlike every other method here, a timeout also rebuilds the session and repeats
                // the read once.
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params,
                ref OwnerData);
                Params = "";
                return result;
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data) {
            object[] v_Data;
            // DBNull is sent as {""}. Any other non-null value must be an object array; the cast
            // runs before the try, so a wrong type throws InvalidCastException that is not
            // converted to a COMException.
            if (!(Data is System.DBNull)) {
                v_Data = (object[])Data;
            } else {
                v_Data = new object[1];
                v_Data[0] = "";
            }
            try {
                return this.com.AS_DataRequest(ProviderName, v_Data);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                // A transport failure gets one retry on a rebuilt session; a timeout is only
                // reported.
                return this.com.AS_DataRequest(ProviderName, v_Data);
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Takes no arguments, so nothing is reshaped; a transport failure is retried once after
        /// InicializaServer.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return this.com.AS_GetProviderNames();
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes OwnerData through by reference; a transport failure is retried once after
        /// InicializaServer.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent unchanged, with no array conversion; a transport failure is retried once
        /// after InicializaServer.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Llama porque el canal está caido
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a transport failure is not retried. It is reported with
        /// its bare message, and the command is not sent again.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
                return;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The two values are kept so that InicializaServer can build an identical channel after a
        /// drop. The channel it replaces is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port) {
            this.g_host = host;
            this.g_port = port;
            // Abort, unlike Close, does not wait on the server and works on a faulted channel, so
            // the old session is dropped at once.
            if (this.com != null) {
                ((IClientChannel)this.com).Abort();
            }
            // The object from ServiceWrapper's Channel property must also implement
            // IClientChannel, since this method and Dispose cast it to that interface.
            this.com = new ServiceWrapper<IKactusWcfService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        /// <summary>
        /// Stores the raw input before anything else, so InicializaServer can replay it even when
        /// this attempt fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                g_data_in = p_data_in;
                // The input must be an object array; any other type throws InvalidCastException,
                // which the last handler turns into a COMException.
                object[] p_data_inp = (object[])p_data_in;
                object[] p_data_outp;
                int retorno = this.com.ProgramLogin(p_data_inp, out p_data_outp, out p_txtError);
                p_data_out = p_data_outp;
                return retorno;
            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Transport failures and timeouts are not thrown. They return 1, with 0 as the
                // data output and the exception message as the error text, which is the value
                // InicializaServer treats as a failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            } catch (TimeoutException e) {
                // Verifica el tiempo de espera
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}; anything else is cast to object[] before the try, so a wrong
        /// type is not converted to a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT) {
            object[] pData;
            if (pDataIN is System.DBNull) {
                pData = new object[1];
                pData[0] = "";
            } else {
                pData = (object[])pDataIN;
            }
            try {
                object[] pDataOUT_;
                int retorno = this.com.Generic(pData, out pDataOUT_);
                pDataOUT = pDataOUT_;
                return retorno;

            } catch (FaultException e) {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            } catch (CommunicationException e) {
                // Transport failures and timeouts both report the type name plus the fixed Message
                // text, and neither is retried.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (TimeoutException e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            } catch (Exception e) {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the DateTime from the service call. From here on, failures put two spaces
        /// between the type name and the text, and none of them is retried.
        /// </summary>
        public DateTime BuscarFechaServidor() {
            {
                try {
                    return this.com.BuscarFechaServidor();
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        /// <summary>
        /// Sends the code string unchanged; a failure only ends in a COMException, and the channel
        /// is not rebuilt.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg) {
            {
                try {
                    this.com.ActualizarSalidas(pStCodProg);
                    return;
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out
                                              object pDataOUT) {
            {
                try {
                    // This cast runs inside the try, so a non-array argument becomes a
                    // COMException; a null argument is passed on as null.
                    object[] pArrPrograma_ = (object[])pArrPrograma;
                    object[] pDataOUT_;
                    this.com.BuscarPathProgramaArreglo(pArrPrograma_, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_);
                    // The out array is assigned only on success; every failure path throws
                    // instead.
                    pDataOUT = pDataOUT_;
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        public int GenerarRMT(object pDataIN) {
            {
                try {
                    // The input must be an object array; the result is the service's integer,
                    // returned unchanged.
                    object[] pData = (object[])pDataIN;
                    return this.com.GenerarRMT(pData);
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        public void AsignaEmpresa(object pDataIN) {
            {
                try {
                    // The input must be an object array; nothing is returned, so success shows
                    // only as the absence of an exception.
                    object[] pData = (object[])pDataIN;
                    this.com.AsignaEmpresa(pData);
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        /// <summary>
        /// Uses the same recovery as AS_ApplyUpdates: a transport failure rebuilds the session and
        /// sends the request once more, while a timeout rebuilds it without resending.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            {
                try {
                    object[] pData = (object[])pDataIN;
			        object[] pDataOUT_;
                    int retorno = this.com.EjecutarSQL(pData, out pDataOUT_, out pStError);
			        pDataOUT = pDataOUT_;
			        return retorno;
                } catch (FaultException e) {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                } catch (CommunicationException e) {
                    // Llama porque el canal está caido
                    this.InicializaServer();
                    // pDataIN is cast again because the first cast's variable is scoped to the try
                    // block.
                    object[] pData = (object[])pDataIN;
			        object[] pDataOUT_;
                    int retorno = this.com.EjecutarSQL(pData, out pDataOUT_, out pStError);
			        pDataOUT = pDataOUT_;
			        return retorno;
                } catch (TimeoutException e) {
                    // Verifica el tiempo de espera. The server may already have run the statement, so
                    // the channel is rebuilt for the next call but this one is not sent again.
                    this.InicializaServer();
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                } catch (Exception e) {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }
        }
        public void Dispose() {
            if (this.com != null) {
                // Close on a faulted channel throws, so a faulted channel is aborted, and any
                // other channel is closed so its session ends in order.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted){
                    ((IClientChannel)this.com).Abort();
                }else{ ((IClientChannel)this.com).Close();}
            }
            return;
        }
    }
    /// <summary>
    /// COM interface with its own Guid declaring the bridge's own operations, from Set_Appserver to
    /// EjecutarSQL. The AS_ methods reach COM through Midas.IAppServer and the class interface
    /// instead.
    /// </summary>
    [ComVisible(true)]
    [Guid("7535F5BF-A74A-4127-9247-C757FB5EA827")]
    public interface IComServiceBridge {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

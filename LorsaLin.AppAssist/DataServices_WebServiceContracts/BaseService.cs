/*
 * Base for the service contracts that applies CORS rules and runs every operation through Execute.
 * The constructor compares the request's Origin header with the configured allowed origins when a
 * web operation context exists, adds the matching response headers and records two private flags.
 * Execute checks those flags before running the operation, so the flags reflect only the request
 * during which the instance was built. Results and errors both leave as a JSON ResponseEntityInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using LorsaLin.AppAssist.Entities;
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssist
{
    public abstract class BaseService
    {
        public BaseService()
        {
            if (WebOperationContext.Current != null)
            {
                string origin = WebOperationContext.Current.IncomingRequest.Headers["Origin"];
                string allowedOrigins = ConfigurationDSL.Instance.GetAllowedOrigins();
                if (allowedOrigins == "*")
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
                else if (allowedOrigins.Split(',').Any(x => string.Equals(x.Trim(), origin, StringComparison.OrdinalIgnoreCase)))
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", origin);
                else
                    this.IsOriginRefused = !string.IsNullOrEmpty(origin);
                // An OPTIONS request that carries an Origin header counts as preflight. It
                // receives the allowed headers and methods and is answered without running the
                // operation.
                if (WebOperationContext.Current.IncomingRequest.Headers != null && WebOperationContext.Current.IncomingRequest.Headers.AllKeys != null &&
                    WebOperationContext.Current.IncomingRequest.Headers.AllKeys.Contains("Origin", StringComparer.CurrentCultureIgnoreCase) &&
                    WebOperationContext.Current.IncomingRequest.Method == "OPTIONS")
                {
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept, Pragma, Cache-Control, Authorization");
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE");
                    this.IsPreflightMethod = true;
                }
            }
        }

        private bool IsPreflightMethod { get; set; }

        private bool IsOriginRefused { get; set; }

        protected delegate T ExecuteDelegate<T>(out Helper_ILogger helper_Logger);

        /// <summary>
        /// A refused origin fails before any work is done, and a preflight request returns true as
        /// its Entity. The delegate writes the logger through its out parameter, so if it throws
        /// before assigning one, helper_Logger stays null and a logger named after methodName is
        /// used instead. A failure returns an empty-string Entity, a false status and the exception
        /// message.
        /// </summary>
        protected string Execute<TOutput>(ExecuteDelegate<TOutput> processDelegate, string methodName)
        {
            Helper_ILogger helper_Logger = null;
            try
            {
                if (this.IsOriginRefused)
                {
                    throw new ApplicationException("Origin is not allowed");
                }
                if (this.IsPreflightMethod)
                {
                    return GetResponse(true, true, null);
                }
                else
                {
                    TOutput result = processDelegate(out helper_Logger);
                    return GetResponse(result, true, null);
                }
            }
            catch (Exception ex)
            {
                (helper_Logger ?? Helper_LoggerFacade.GetLogger(methodName)).Log(ex);
                return GetResponse("", false, ex.Message);
            }
        }

        private string GetResponse<T>(T entity, bool returnStatus, string message)
        {
            // A null or blank message gives a null ReturnMessage rather than a list holding an
            // empty string.
            var responseEntityInfo = new ResponseEntityInfo<T>()
            {
                Entity = entity,
                ReturnMessage = string.IsNullOrWhiteSpace(message) ? null : new List<string>() { message },
                ReturnStatus = returnStatus,
            };

            return Helper_Json.ToJSON(responseEntityInfo);
        }
    }
}

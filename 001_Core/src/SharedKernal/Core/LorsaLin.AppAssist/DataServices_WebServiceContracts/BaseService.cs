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
                WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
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

        protected delegate T ExecuteDelegate<T>(out Helper_ILogger helper_Logger);

        protected string Execute<TOutput>(ExecuteDelegate<TOutput> processDelegate, string methodName)
        {
            Helper_ILogger helper_Logger = null;
            try
            {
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

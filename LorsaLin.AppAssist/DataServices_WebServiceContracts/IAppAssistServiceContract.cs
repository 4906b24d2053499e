/*
 * Declares the operations the App Assist service exposes over HTTP with WCF web bindings. Every
 * operation answers a string serialized as JSON, so a client must parse it twice, first as a JSON
 * string and then its content. The parameterless reads and DownloadFile are GETs whose arguments
 * come from the query string. Print and PrintList take a JSON body under any HTTP verb ("*").
 */
using LorsaLin.AppAssist.Entities;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace LorsaLin.AppAssist
{
    [ServiceContract]
    public interface IAppAssistServiceContract
    {
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetWelcomeMessage();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetMachineInfo();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string GetMachineInfo_V2();

        [OperationContract]
        [WebInvoke(Method = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string Print(PrintItem printItem);

        [OperationContract]
        [WebInvoke(Method = "*", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string PrintList(List<PrintItem> printItemList);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string DownloadFile(string url, string localPaths, int silentPrintType);
    }
}

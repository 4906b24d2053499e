/*
 * Windows service that hosts the App Assist web contract on a fixed local HTTP address for as long
 * as it runs. OnStart builds and opens the host. OnStop closes it and clears the field, so the
 * next start builds a fresh host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceProcess;
using LorsaLin.AppAssist;

namespace LorsaLin.AppAssistService
{
    public class AppAssistService : ServiceBase
    {
        private WebServiceHost serviceHost;

        public AppAssistService()
        {
            ServiceName = "CYTELOR App Assist";
        }

        protected override void OnStart(string[] args)
        {
            serviceHost = new WebServiceHost(typeof(AppAssistServiceContract), new Uri("http://localhost:40600/appassist"));
            // PerCall gives each request its own contract instance, so no state carries over
            // between calls; it is set before Open, while the description can still change.
            serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
            serviceHost.Open();
        }

        protected override void OnStop()
        {
            // The null check covers a stop after a start that never created the host.
            serviceHost?.Close();
            serviceHost = null;
        }
    }
}

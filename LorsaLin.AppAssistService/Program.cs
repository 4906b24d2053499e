/*
 * Runs the process as a Windows service after hooking two handlers that send otherwise unhandled
 * exceptions to the shared logger.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssistService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Hooked before ServiceBase.Run, which blocks until the service stops.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.ServiceProcess.ServiceBase.Run(new AppAssistService());
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Helper_LoggerFacade.GetLogger().Log(e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The `as` cast passes null to Log when the thrown object is not an Exception.
            Helper_LoggerFacade.GetLogger().Log(e.ExceptionObject as Exception);
        }
    }
}

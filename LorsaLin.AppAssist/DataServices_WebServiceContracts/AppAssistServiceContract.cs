/*
 * Exposes the service operations, and all of them except GetWelcomeMessage hand their work to
 * BaseService.Execute. Each passes a lambda that sets a logger through its out parameter and
 * returns a result, along with the method name, which Execute uses for logging when no logger was
 * set. Execute turns the result, or any exception thrown, into a JSON response string. Print
 * chooses a silent-print implementation from the item's numeric type, and PrintList runs Print
 * once per item. Machine information comes from MachineInfoDSL, either as an object or as an
 * encrypted string.
 */
using LorsaLin.AppAssist.Entities;
using LorsaLin.AppAssist.Enums;
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Generic;

namespace LorsaLin.AppAssist
{
    public class AppAssistServiceContract : BaseService, IAppAssistServiceContract
    {
        public AppAssistServiceContract()
        {
        }

        public string GetWelcomeMessage()
        {
            return "Welcome";
        }

        public string GetMachineInfo()
        {
            // The logger is taken from the MachineInfoDSL before Get runs, so a failure inside Get
            // is logged through that logger rather than a fallback logger.
            return Execute((out Helper_ILogger logger) =>
            {
                var machineInfoDSL = new MachineInfoDSL();
                logger = machineInfoDSL.GetLogger();

                return machineInfoDSL.Get();
            }, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public string GetMachineInfo_V2()
        {
            return Execute((out Helper_ILogger logger) =>
            {
                var machineInfoDSL = new MachineInfoDSL();
                logger = machineInfoDSL.GetLogger();
                return machineInfoDSL.GetMachineInfoEncrypted();
            }, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public string Print(PrintItem printItem)
        {
            return Execute((out Helper_ILogger logger) =>
            {
                // A null item throws before the out logger is assigned, so Execute logs the error
                // through a logger named after this method.
                if (printItem == null)
                {
                    throw new ApplicationException("Print item is invalid");
                }

                var silentPrintDSL = GetSilentPrintDSL(printItem.SilentPrintType);
                logger = silentPrintDSL.GetLogger();

                silentPrintDSL.Print(printItem.Url, printItem.PrinterNames, printItem.NumberOfCopies);

                return "Silent Print is done successfully";
            }, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public string PrintList(List<PrintItem> printItemList)
        {
            return Execute((out Helper_ILogger logger) =>
            {
                // The out logger must be assigned on every return path, and this lambda has no DSL
                // of its own. Null makes Execute fall back to a logger named after PrintList.
                logger = null;
                if (printItemList == null || printItemList.Count == 0)
                {
                    throw new ApplicationException("Print item list is invalid");
                }

                List<string> resultList = new List<string>();
                foreach (PrintItem printItem in printItemList)
                {
                    // Print catches its own errors and returns a JSON envelope, so a bad item adds
                    // a failure entry instead of stopping the loop. For two items the joined
                    // string "{...}, {...}" then becomes the Entity of this method's own envelope.
                    resultList.Add(Print(printItem));
                }

                return string.Join(", ", resultList);
            }, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public string DownloadFile(string url, string localPaths, int silentPrintType)
        {
            return Execute((out Helper_ILogger logger) =>
            {
                logger = Helper_LoggerFacade.GetLogger("DownloadFile");
                ReportDSL.DownloadFile(url, localPaths, logger);
                // The Entity is the boolean true. Any exception from ReportDSL.DownloadFile
                // reaches Execute instead and becomes a failure response.
                return true;
            }, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Casts the number to SilentPrintType, and only the two listed members produce an
        /// implementation. Any other value leaves null, including numbers not defined in the enum,
        /// and the method throws, which Execute reports as a failed response.
        /// </summary>
        private BaseSilentPrintDSL GetSilentPrintDSL(int silentPrintType)
        {
            BaseSilentPrintDSL baseSilentPrintDSL = null;
            switch ((SilentPrintType)silentPrintType)
            {
                case SilentPrintType.Adope:
                    {
                        baseSilentPrintDSL = new OldSilentPrintDSL();
                        break;
                    }
                case SilentPrintType.Foxit:
                    {
                        baseSilentPrintDSL = new NewSilentPrintDSL();
                        break;
                    }
            }
            if (baseSilentPrintDSL == null)
            {
                throw new ApplicationException("Slient print is disabled");
            }
            return baseSilentPrintDSL;
        }
    }
}

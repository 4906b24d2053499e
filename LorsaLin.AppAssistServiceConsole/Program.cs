/*
 * Console entry point that performs one service operation described by a text file. The
 * command-line arguments name that file. Its first line selects the operation and its following
 * lines carry the parameters, and StartExecute dispatches to the matching data-service class.
 * Query operations write their result to "<input name>_return", and a failure that throws writes
 * its message to "<input name>_error", both through MethodReturnDSL. Progress and exceptions go to
 * the shared logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LorsaLin.AppAssistServiceConsole
{
    internal class Program
    {
        /// <summary>
        /// Catches whatever StartExecute lets escape, such as a failure while logging inside its
        /// own handler, so the process does not end on an unhandled exception.
        /// </summary>
        private static void Main(string[] args)
        {
            try
            {
                StartExecute(args);
            }
            catch (Exception ex)
            {
                AppAssistShared.Helper_LoggerFacade.GetLogger(nameof(Main)).Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private static void ManualExecute()
        {
            var lines = new string[]
            {
                @"C:\TalmeRa\Temp_NewBarcode.txt"
            };
            StartExecute(lines);
        }

        private static void StartExecute(string[] args)
        {
            var logger = AppAssistShared.Helper_LoggerFacade.GetLogger(nameof(StartExecute));
            string operation = string.Empty;
            string outputFileName = null;
            try
            {
                if (args == null || args.Length == 0)
                {
                    logger.Log("Empty args", EventLogEntryType.Information);
                    return;
                }

                // The arguments are joined as path segments under the executable's directory, so
                // ["jobs", "a.txt"] becomes <base>\jobs\a.txt. A single absolute path replaces the
                // base directory, because Path.Combine keeps the last rooted part.
                var inputPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Join(Path.DirectorySeparatorChar.ToString(), args));
                if (!File.Exists(inputPath))
                {
                    logger.Log($"Input file: '{inputPath}' is not exist", EventLogEntryType.Information);
                    return;
                }

                // Set before the file is read, so failures from here on report to "<input
                // name>_error" in the info directory. Failures before this point leave it null,
                // and the error write in the handler then fails quietly.
                outputFileName = Path.GetFileName(inputPath)?.Trim() + "_error";
                var fileContent = File.ReadAllLines(inputPath);
                if (fileContent.Length == 0)
                {
                    logger.Log($"Input file: '{inputPath}' is empty", EventLogEntryType.Information);
                    return;
                }

                operation = fileContent[0]?.Trim();
                Enum.TryParse(operation, out AppAssist.Enums.ServiceConsoleOperation serviceConsoleOperation);
                // Only the trimmed first line selects the operation; a name that parses to None is
                // logged as invalid and nothing runs.
                if (serviceConsoleOperation == AppAssist.Enums.ServiceConsoleOperation.None)
                {
                    logger.Log($"Invalid service task: {operation}", EventLogEntryType.Information);
                    return;
                }

                // From here the logger is obtained with the operation's name, so this run's later
                // entries, including any exception, go to that logger.
                logger = AppAssistShared.Helper_LoggerFacade.GetLogger(operation);
                logger.Log("Start calling", EventLogEntryType.Information);

                // Only the three query operations below write this file; the print and download
                // operations report success through the log alone.
                var returnFileName = Path.GetFileName(inputPath)?.Trim() + "_return";
                switch (serviceConsoleOperation)
                {
                    case AppAssist.Enums.ServiceConsoleOperation.Print:
                        var printByPackage = new PrintingByPackageDSL(logger);
                        printByPackage.Print(fileContent[1], fileContent[2], fileContent.Length > 3 ? fileContent[3] : null);
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.PrintByRawPrint:
                        var printByRawPrint = new PrintingByRawDSL(logger);
                        printByRawPrint.PrintByRawPrint(
                            fileContent[1],
                            string.Join(Environment.NewLine, fileContent.Where((x, index) => index > 1 && index < fileContent.Length - 1)),
                            fileContent[fileContent.Length - 1]);
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.PrintByPdfApplication:
                        var printByApplication = new PrintingByAppDSL(logger);
                        printByApplication.Print(fileContent[1], fileContent[2]);
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.DownloadFile:
                        var downloadFileService = new DownloadFileDSL(logger);
                        downloadFileService.DownloadFile(fileContent[1], fileContent[2]);
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.GetPrinterList:
                        var printerService = new PrinterDSL(logger);
                        // Writes one printer name per line; the file is still created, empty, when
                        // no printers are installed.
                        MethodReturnDSL.LogServiceOperationReturn(returnFileName, printerService.GetPrinterList());
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.GetIpAddress:
                        var ipAddressService = new IpAddressDSL(logger);
                        // Writes the IPv4 address, or a single empty line when none was found.
                        MethodReturnDSL.LogServiceOperationReturn(returnFileName, ipAddressService.GetMyIpAddress());
                        break;

                    case AppAssist.Enums.ServiceConsoleOperation.GetDeviceId:
                        var deviceIdentificationService = new DeviceIdentificationDSL(logger);
                        // Writes the decrypted or newly created device identifier as a single
                        // line.
                        MethodReturnDSL.LogServiceOperationReturn(returnFileName, deviceIdentificationService.GetDeviceId());
                        break;
                }

                logger.Log($"End calling {Environment.NewLine} ***********************************************************************************************", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                try
                {
                    // The error file is written on a best-effort basis: if writing it fails, for
                    // example because outputFileName is still null, the exception is still logged
                    // below.
                    MethodReturnDSL.LogServiceOperationReturn(outputFileName, ex.Message);
                }
                catch
                {
                }

                logger.Log($"{ex.ToString()} {Environment.NewLine} ***********************************************************************************************", EventLogEntryType.Information);
            }
        }
    }
}

/*
 * Runs operations in a separate console executable and returns its text output, exchanging data
 * through files. A request file is written with the operation name and its arguments, and the
 * executable is started with that file's name. A matching '_return' file is then read, or the text
 * of an '_error' file is thrown. Each operation has one result object kept in a locked dictionary,
 * and that object is also the lock, so calls for the same operation run one at a time while
 * different operations can overlap. The info directory is cleaned after every run.
 */
using LorsaLin.AppAssist.Enums;
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorsaLin.AppAssist
{
    internal class ConsoleServiceDSL
    {
        /// <summary>
        /// Single shared instance with a private constructor, so every caller uses the same
        /// per-operation dictionary and locks.
        /// </summary>
        internal static ConsoleServiceDSL Instance { get; } = new ConsoleServiceDSL();
        private readonly Dictionary<ServiceConsoleOperation, ServiceConsoleOperationResult> ServiceConsoleOperationResultDictionary;
        private ConsoleServiceDSL()
        {
            ServiceConsoleOperationResultDictionary = new Dictionary<ServiceConsoleOperation, ServiceConsoleOperationResult>();
        }
        internal List<string> Get(ServiceConsoleOperation serviceConsoleOperation)
        {
            // Time and list are stored only when the run produced at least one line, so an empty
            // result leaves any earlier stored list in place.
            Action<ServiceConsoleOperationResult, List<string>> afterGettingResultDelegate = (ServiceConsoleOperationResult serviceConsoleOperationResult, List<string> resultList) =>
            {
                if (resultList?.Count > 0 && serviceConsoleOperationResult != null)
                {
                    serviceConsoleOperationResult.LastGetTime = DateTime.Now;
                    serviceConsoleOperationResult.ResultList = resultList;
                }
            };
            // No cache reader is passed, so each call starts the console executable and returns
            // its fresh output.
            return RunConsoleService(serviceConsoleOperation, null, null, afterGettingResultDelegate);
        }
        internal void Run(ServiceConsoleOperation serviceConsoleOperation, string[] args)
        {
            // Run keeps only the time of the call; the executable's output is discarded.
            Action<ServiceConsoleOperationResult, List<string>> afterGettingResultDelegate = (ServiceConsoleOperationResult serviceConsoleOperationResult, List<string> resultList) =>
            {
                if (serviceConsoleOperationResult != null)
                {
                    serviceConsoleOperationResult.LastGetTime = DateTime.Now;
                }
            };
            RunConsoleService(serviceConsoleOperation, args, null, afterGettingResultDelegate);
        }
        private List<string> RunConsoleService(ServiceConsoleOperation serviceConsoleOperation, string[] args, Func<ServiceConsoleOperationResult, List<string>> cachedGettingResultDelegate, Action<ServiceConsoleOperationResult, List<string>> afterGettingResultDelegate)
        {
            // The shared result object is fetched before locking, so two threads asking for the
            // same operation wait on the same object.
            var serviceConsoleOperateionResult = GetServiceConsoleOperateionResultCached(serviceConsoleOperation);
            lock (serviceConsoleOperateionResult)
            {
                // When a reader delegate is given and returns a non-empty list, that list is
                // returned without starting the executable.
                var resultList = cachedGettingResultDelegate != null ? cachedGettingResultDelegate(serviceConsoleOperateionResult) : null;
                if (resultList != null && resultList.Count > 0)
                    return resultList;

                resultList = RunConsoleService(serviceConsoleOperation, args);
                if (afterGettingResultDelegate != null)
                    afterGettingResultDelegate(serviceConsoleOperateionResult, resultList);
                return resultList;
            }
        }

        private ServiceConsoleOperationResult GetServiceConsoleOperateionResultCached(ServiceConsoleOperation serviceConsoleOperation)
        {
            // Locking the dictionary makes check-then-add atomic, so concurrent first calls for
            // one operation receive the same object.
            lock (ServiceConsoleOperationResultDictionary)
            {
                if (!ServiceConsoleOperationResultDictionary.ContainsKey(serviceConsoleOperation))
                    ServiceConsoleOperationResultDictionary.Add(serviceConsoleOperation, new ServiceConsoleOperationResult());
                return ServiceConsoleOperationResultDictionary[serviceConsoleOperation];
            }
        }
        private List<string> RunConsoleService(ServiceConsoleOperation serviceConsoleOperation, string[] args)
        {

            try
            {
                // Directories must exist before the request file is written into the info path.
                ServiceDirectoriesDSL.Instance.GuranteeDirectories();

                string serviceConsolePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorsaLin.AppAssistServiceConsole.exe");
                if (string.IsNullOrWhiteSpace(serviceConsolePath) || !File.Exists(serviceConsolePath))
                    throw new ApplicationException("Error: Executable 'exe' is not installed at " + serviceConsolePath + " " + Environment.NewLine);

                // Name is 32 hex digits of a GUID, an underscore, and the local time down to five
                // fraction digits, so concurrent requests do not share files.
                string argFileName = Guid.NewGuid().ToString("N") + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfffff");

                using (var writer = new StreamWriter(Path.Combine(ServiceDirectoriesDSL.Instance.ServiceConsoleInfoPath, argFileName)))
                {
                    // First line is the operation name; each argument follows on its own line, in
                    // order.
                    writer.WriteLine(serviceConsoleOperation.ToString());
                    if (args != null && args.Length != 0)
                        foreach (var arg in args)
                            writer.WriteLine(arg);
                }
                // The executable receives the keyword 'ServiceConsole' and the bare request file
                // name, not its full path.
                string processArgs = " ServiceConsole " + argFileName;
                // GetDeviceId and DownloadFile go through the admin launcher with a five-minute
                // limit; every other operation goes through
                // CreateProcessAsUserWrapper.LaunchChildProcess.
                if (new ServiceConsoleOperation[] { ServiceConsoleOperation.GetDeviceId, ServiceConsoleOperation.DownloadFile }.Contains(serviceConsoleOperation))
                    CreateProcessAsAdmin.StartProcessAndWaitUntilExist(serviceConsolePath, processArgs, 5.0 * 60.0);
                else
                    CreateProcessAsUserWrapper.LaunchChildProcess(serviceConsolePath, processArgs);

                return GetConsoleServiceResultList(argFileName);
            }
            finally
            {
                // Cleaning sits in finally so it also happens when launching or reading throws;
                // the result lines have already been read by this point.
                Helper_Directory.Clean(ServiceDirectoriesDSL.Instance.ServiceConsoleInfoPath);
            }
        }
        private List<string> GetConsoleServiceResultList(string argFileName)
        {
            var returnList = new List<string>();

            // The output file is the request name with '_return' appended, in the same directory.
            string returnPath = Path.Combine(ServiceDirectoriesDSL.Instance.ServiceConsoleInfoPath, argFileName?.Trim() + "_return");
            if (File.Exists(returnPath))
            {
                returnList.AddRange(File.ReadAllLines(returnPath));
            }
            else
            {
                // With no return file, a non-blank '_error' file becomes an ApplicationException;
                // if neither file exists, or the error text is blank, an empty list is returned.
                string errorPath = Path.Combine(ServiceDirectoriesDSL.Instance.ServiceConsoleInfoPath, argFileName?.Trim() + "_error");
                if (File.Exists(errorPath))
                {
                    string error = File.ReadAllText(errorPath);
                    if (!string.IsNullOrWhiteSpace(error))
                        throw new ApplicationException(error);
                }
            }
            return returnList;
        }
        /// <summary>
        /// Per-operation record that also serves as the lock object in RunConsoleService.
        /// </summary>
        private class ServiceConsoleOperationResult
        {
            public DateTime LastGetTime { get; set; }
            public List<string> ResultList { get; set; }
        }
    }
}

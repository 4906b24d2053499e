/*
 * Runs one update cycle and writes any exception that escapes it to a per-day log file under a
 * Logs folder beside the executable. Logging failures are swallowed, so Main itself never throws.
 */
using System;
using System.IO;


namespace LorsaLin.AppAssistUpdater
{
    internal class Program
    {
        private static readonly AppAssistUpdater AppAssistUpdater =  new AppAssistUpdater();

        static void Main(string[] args)
        {
            try
            {
                AppAssistUpdater.RestartService();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private static void LogError(Exception ex)
        {
            try
            {
                // The folder is named by the current date in yyyy-MM-dd form and holds a log file
                // with the same name plus .log.
                string pathString = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Logs", System.DateTime.Now.ToString("yyyy-MM-dd"));
                if (!System.IO.Directory.Exists(pathString))
                    System.IO.Directory.CreateDirectory(pathString);
                pathString = System.IO.Path.Combine(pathString, System.DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                // Opening in append mode lets several errors on the same day accumulate in one
                // file, each framed by a timestamp line and a dashed separator.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(pathString, true))
                {
                    sw.WriteLine(string.Format("******************************************{0}*******************************************************", System.DateTime.Now));
                    sw.WriteLine(ex.ToString());
                    sw.WriteLine("----------------------------------------------------------------------------------------------------------------");
                }
            }
            catch { }
        }
    }


    
}

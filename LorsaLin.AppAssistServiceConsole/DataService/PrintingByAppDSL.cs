/*
 * Prints by launching an external PDF application with the given arguments; the process is killed
 * if it is still running after about 7.5 seconds.
 */
using LorsaLin.AppAssistShared;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class PrintingByAppDSL : BaseDSL
    {
        internal PrintingByAppDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
        }

        internal void Print(string pdfApplicationPath, string arguments)
        {
            ExecutableProcessDSL.RunExecutable(pdfApplicationPath, arguments, "Print", 7, helper_Logger);
        }
    }
}

/*
 * Sends text unchanged to a Windows printer through the spooler API as one RAW job of one page, so
 * printer command languages reach the device without a driver rendering them. PrintByRawPrint
 * opens the printer, copies the text to unmanaged ANSI memory, and writes it between the start and
 * end document and page calls. Once the printer is open, the finally block frees the memory and
 * closes the handle whether or not the job succeeded. It logs before and after, and throws
 * InvalidOperationException when the printer can't be opened or any spooler step fails.
 */
using LorsaLin.AppAssistShared;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class PrintingByRawDSL : BaseDSL
    {
        #region Interop

        /// <summary>
        /// Mirrors the spooler's document-info structure, so the field order must stay as it is;
        /// CharSet.Auto matches the imports, so the strings marshal in the same width the functions
        /// expect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DOC_INFO_1
        {
            public String pDocName;
            public String pOutputFile;
            public String pDatatype;
        }

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean OpenPrinter(String pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean StartDocPrinter(IntPtr hPrinter, Int32 Level, [In] ref DOC_INFO_1 pDocInfo);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean StartPagePrinter(IntPtr hPrinter);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean EndPagePrinter(IntPtr hPrinter);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean EndDocPrinter(IntPtr hPrinter);

        [DllImport("WINSPOOL.DRV", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean ClosePrinter(IntPtr hPrinter);

        #endregion Interop

        internal PrintingByRawDSL(Helper_ILogger helper_Logger) : base(helper_Logger)
        {
        }

        internal void PrintByRawPrint(string name, string text, string printerName)
        {
            helper_Logger.Log($"Will print raw ==> '{name}', at '{printerName}'", EventLogEntryType.Information);

            if (!OpenPrinter(printerName, out IntPtr printerHandle, IntPtr.Zero))
            {
                throw new InvalidOperationException($"Error: Printer {printerName} couldn't be opened {Environment.NewLine}");
            }

            // byteCount uses Encoding.Default, so it counts the same ANSI bytes that
            // StringToCoTaskMemAnsi writes but leaves out its trailing null, which is therefore
            // never sent.
            IntPtr bytes = Marshal.StringToCoTaskMemAnsi(text);
            int byteCount = Encoding.Default.GetByteCount(text);
            try
            {
                var docInfo = new DOC_INFO_1() { pDocName = name, pDatatype = "RAW" };
                // The && chain stops at the first failing step, and the write counts as done only
                // if the spooler took every byte.
                bool isWritten = StartDocPrinter(printerHandle, 1, ref docInfo) && StartPagePrinter(printerHandle) &&
                    WritePrinter(printerHandle, bytes, byteCount, out int written) && written == byteCount;
                // The non-short-circuit & runs both EndPagePrinter and EndDocPrinter even after a
                // failed step, and a failure in either also marks the job as failed.
                isWritten = EndPagePrinter(printerHandle) & EndDocPrinter(printerHandle) & isWritten;
                if (!isWritten)
                {
                    throw new InvalidOperationException($"Error: Text '{name}' couldn't be written to printer {printerName} {Environment.NewLine}");
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(bytes);
                ClosePrinter(printerHandle);
            }

            helper_Logger.Log($"Done print raw ==> '{name}', at '{printerName}'", EventLogEntryType.Information);
        }
    }
}

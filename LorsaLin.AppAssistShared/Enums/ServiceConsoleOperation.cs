/*
 * Operation codes with explicit values grouped by kind: the 10s for queries, 40 for download and
 * the 50s for printing.
 */
namespace LorsaLin.AppAssist.Enums
{
    public enum ServiceConsoleOperation
    {
        None = 0,
        
        GetPrinterList = 10,
        
        GetIpAddress = 11,
        
        GetDeviceId = 12,

        DownloadFile = 40,

        Print = 50,
        
        PrintByPdfApplication = 51,
        
        PrintByRawPrint = 52
    }
}

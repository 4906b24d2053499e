/*
 * Values that select a silent printing method, with None as 0.
 */
namespace LorsaLin.AppAssist.Enums
{
    public enum SilentPrintType
    {
        None = 0,
        Adope = 1,
        Foxit = 2,
    }
}

using System.Windows;

namespace LorsaLin.AppAssistClient
{
    public partial class App : Application
    {
    }
}

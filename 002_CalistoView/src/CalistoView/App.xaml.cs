using Serilog;
using System.Windows;
using Calisto.Logging;

namespace CalistoView
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

using System.Windows;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Logging;
using Valvirel.Library.Extensions;
using Microsoft.WindowsAPICodePack.Shell;
using Serilog;


namespace valviRel.Host
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}

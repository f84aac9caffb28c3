/*
 * Passes three WPF SystemParameters screen sizes through ISystemParameters, reading the live value
 * on each access.
 */
using System.Windows;

namespace valviRel.UI
{
    public class SystemParametersWrapper : ISystemParameters
    {
        public double VirtualScreenHeight => SystemParameters.VirtualScreenHeight;

        public double VirtualScreenWidth => SystemParameters.VirtualScreenWidth;

        public double PrimaryScreenWidth => SystemParameters.PrimaryScreenWidth;
    }
}

/*
 * Puts screen-size values behind an interface so callers read them without using the static WPF
 * class.
 */
using System.Windows;

namespace valviRel.UI
{
    public interface ISystemParameters
    {
        double VirtualScreenHeight { get; }
        double VirtualScreenWidth { get; }
        double PrimaryScreenWidth { get; }
    }
}

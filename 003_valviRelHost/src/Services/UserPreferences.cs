using System.Windows;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;

namespace valviRel.Host.Services
{
    /// <summary>
    /// Where the toolbar stands, kept in local persistence. With nothing saved (a first start, or
    /// after the ResetScreenPosition start argument) it stands defaultTop down, defaultRightOffset
    /// in from the right edge of the primary screen.
    /// </summary>
    public class UserPreferences : IUserPreferences
    {
        private readonly ILocalPersistence _localPersistence;

        private UserPreferences(ILocalPersistence localPersistence, double windowTop, double windowLeft)
        {
            _localPersistence = localPersistence;
            WindowTop = windowTop;
            WindowLeft = windowLeft;
        }

        public double WindowTop { get; private set; }
        public double WindowLeft { get; private set; }

        public static UserPreferences LoadFromDefaultSettings(double defaultTop, double defaultRightOffset, ILocalPersistence localPersistence, ISystemParameters systemParameters)
        {
            var saved = localPersistence.GetUserPreferences();
            return saved is null
                ? new UserPreferences(localPersistence, defaultTop, systemParameters.PrimaryScreenWidth - defaultRightOffset)
                : new UserPreferences(localPersistence, saved.WindowTop, saved.WindowLeft);
        }

        /// <summary>
        /// A minimised window reports a position far off screen, so that one is not kept.
        /// </summary>
        public void UpdateAndSave(double windowTop, double windowLeft, WindowState windowState)
        {
            if (windowState == WindowState.Minimized)
                return;
            WindowTop = windowTop;
            WindowLeft = windowLeft;
            _localPersistence.SetUserPreferences(new ServiceLayer.Entities.UserPreferences(windowTop, windowLeft));
        }
    }
}

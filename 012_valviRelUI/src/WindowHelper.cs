/*
 * Corrects a saved window position and size so the window lands on visible screen space.
 * LoadFromInputs first clamps the window into the working area of the monitor that holds its
 * top-left point. When no monitor holds that point, it falls back to clamping against the whole
 * virtual screen minus fixed paddings, sizing before moving. Static helpers read screen widths and
 * edges through PerformSafe.
 */
using System.Linq;
using System.Windows.Forms;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public class WindowHelper
    {
        /// <summary>
        /// The paddings shrink the usable virtual screen in _screenHeight and _screenWidth and also
        /// offset positions in _MoveIntoView.
        /// </summary>
        private const double _extraTopPadding = 20;
        private const double _extraLeftPadding = 20;
        private const double _extraRightPadding = 20;
        private const double _extraBottomPadding = 80;

        public static WindowHelper LoadFromInputs(ISystemParameters systemParameters, double top, double left, double height, double width, double minimumHeightAndWidth = 30)
        {
            // Height and width are raised to at least minimumHeightAndWidth (30 by default) for
            // the per-screen attempt only; the fallback below uses the raw values.
            var fixFromAllScreens = PerformSafe.Perform(() => _TryFixFromAllScreenPositions(top, left, height.Max(minimumHeightAndWidth), width.Max(minimumHeightAndWidth), systemParameters), "Try Fix Screen Position from All Screens");
            if (fixFromAllScreens != null)
                return fixFromAllScreens;

            // Sizing runs before moving so that _MoveIntoView works with the already clamped
            // height and width.
            var helper = new WindowHelper(top, left, height, width, systemParameters);
            helper._SizeToFit();
            helper._MoveIntoView();
            return helper;
        }

        private WindowHelper(double top, double left, double height, double width, ISystemParameters systemParameters)
        {
            _systemParameters = systemParameters;

            WindowTop = top;
            WindowLeft = left;
            WindowHeight = height;
            WindowWidth = width;
        }

        public double WindowTop { get; private set; }
        public double WindowLeft { get; private set; }
        public double WindowHeight { get; private set; }
        public double WindowWidth { get; private set; }

        private static WindowHelper _TryFixFromAllScreenPositions(double top, double left, double height, double width, ISystemParameters systemParameters)
        {
            // The point is cast to int, which truncates toward zero, so a left of 99.7 is tested
            // as 99.
            var screen = Screen.AllScreens.FirstOrDefault(x => x.WorkingArea.Contains((int)left, (int)top));
            if (screen == null)
                return null;

            var newTop = top;
            var newLeft = left;
            var newHeight = height;
            var newWidth = width;

            if (newHeight > screen.WorkingArea.Height)
                newHeight = screen.WorkingArea.Height;

            if (newWidth > screen.WorkingArea.Width)
                newWidth = screen.WorkingArea.Width;

            // Example: working area top 0 and height 1040, top 900 and height 400: 1300 exceeds
            // 1040, so newTop becomes 1040 - 400 = 640 and the bottom edge sits on the working
            // area's bottom.
            if (newTop + newHeight > screen.WorkingArea.Height + screen.WorkingArea.Top)
                newTop = screen.WorkingArea.Height + screen.WorkingArea.Top - newHeight;

            if (newLeft + newWidth > screen.WorkingArea.Width + screen.WorkingArea.Left)
                newLeft = screen.WorkingArea.Width + screen.WorkingArea.Left - newWidth;

            // The floor is the screen's own top and left, so a window stays on its monitor even
            // when that monitor is placed at negative coordinates.
            if (newTop < screen.WorkingArea.Top)
                newTop = screen.WorkingArea.Top;

            if (newLeft < screen.WorkingArea.Left)
                newLeft = screen.WorkingArea.Left;

            return new WindowHelper(newTop, newLeft, newHeight, newWidth, systemParameters);
        }

        /// <summary>
        /// Gives the working-area width of the monitor holding the point, or null when no monitor
        /// holds it.
        /// </summary>
        public static int? GetMaxWidthSafe(double top, double left) => PerformSafe.Perform<int>(() =>
        {
            var screen = Screen.AllScreens.FirstOrDefault(x => x.WorkingArea.Contains((int)left, (int)top));
            if (screen == null)
                return null;

            return screen.WorkingArea.Width;
        }, "WindowHelper.GetMaxWidthSafe");

        /// <summary>
        /// Smallest working-area left across all monitors, which is negative when a monitor sits
        /// left of the primary; 0 when the safe call yields null.
        /// </summary>
        public static int GetMinimumLeftAnyScreenSafe() => PerformSafe.Perform(() => Screen.AllScreens
            .Select(x => x.WorkingArea.Left)
            .OrderBy(x => x)
            .FirstOrDefaultStruct(), "WindowHelper.GetMinimumLeftAnyScreenSafe") ?? 0;

        private void _MoveIntoView()
        {
            // Example: virtual height 1080 gives _screenHeight 980; top 800 with height 300
            // reaches 1100, so top becomes 980 - 300 - 80 = 600.
            if (WindowTop + WindowHeight > _screenHeight)
                WindowTop = _screenHeight - WindowHeight - _extraBottomPadding;

            if (WindowLeft + WindowWidth > _screenWidth)
                WindowLeft = _screenWidth - WindowWidth - _extraRightPadding;

            // Runs after the bottom and right corrections, so a full-height window pushed to -80
            // above ends up at 20.
            if (WindowTop < 0)
                WindowTop = _extraTopPadding;

            if (WindowLeft < 0)
                WindowLeft = _extraLeftPadding;
        }

        private void _SizeToFit()
        {
            if (WindowHeight > _screenHeight)
                WindowHeight = _screenHeight;

            if (WindowWidth > _screenWidth)
                WindowWidth = _screenWidth;
        }

        /// <summary>
        /// Virtual screen size minus paddings, e.g. 1080 - 20 - 80 = 980 for the height.
        /// </summary>
        private double _screenHeight => _systemHeight - _extraTopPadding - _extraBottomPadding;
        private double _screenWidth => _systemWidth - _extraLeftPadding - _extraRightPadding;

        private double _systemHeight => _systemParameters.VirtualScreenHeight;
        private double _systemWidth => _systemParameters.VirtualScreenWidth;

        private readonly ISystemParameters _systemParameters;
    }
}

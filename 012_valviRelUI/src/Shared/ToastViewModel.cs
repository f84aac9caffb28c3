/*
 * View model for a single toast that hides itself with a DispatcherTimer: Display sets content and
 * theme, shows the toast and starts the countdown, and the tick hides it again.
 * KeepOpenIndefinitely and CloseAutomaticallyAfterConfiguredTime stop and restart that countdown,
 * and CloseToastCommand hides the toast at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace valviRel.UI.Shared
{
	public class ToastViewModel : ViewModelBase, IDisposable, IToastViewModel
	{
		public ImageSource CloseIcon { get; } = SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night);
		public ImageSource CloseIconHover { get; } = SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Blue.Intensity100);

		public ToastViewModel(int millisecondsToDisplay)
		{
			// Example: 5000 gives a toast that hides five seconds after the last Display or
			// restart.
			_timer = new DispatcherTimer
			{
				Interval = TimeSpan.FromMilliseconds(millisecondsToDisplay)
			};
			_timer.Tick += _OnTimerTick;

			CloseToastCommand = new RelayCommand(() => ShouldDisplay = false);
		}

		public ICommand CloseToastCommand { get; }

		public string Heading
		{
			get => _heading;
			private set => SetProperty(ref _heading, value);
		}

		public string Message
		{
			get => _message;
			private set => SetProperty(ref _message, value);
		}

		public ToastTheme Theme
		{
			get => _theme;
			private set => SetProperty(ref _theme, value);
		}

		public double Width
		{
			get => _width;
			set => SetProperty(ref _width, value);
		}

		public double VerticalOffset
		{
			get => _verticalOffset;
			set => SetProperty(ref _verticalOffset, value);
		}

		public double HorizontalOffset
		{
			get => _horizontalOffset;
			set => SetProperty(ref _horizontalOffset, value);
		}

		public bool ShouldDisplay
		{
			get => _shouldDisplay;
			private set => SetProperty(ref _shouldDisplay, value);
		}

		public void Display(string heading, string message, ToastTheme theme)
		{
			// Stopping first means a second Display while visible restarts the full interval; a
			// null argument throws after earlier properties may already have changed, and the
			// toast is not shown.
			_timer.Stop();
			Heading = heading ?? throw new ArgumentNullException(nameof(heading));
			Message = message ?? throw new ArgumentNullException(nameof(message));
			Theme = theme ?? throw new ArgumentNullException(nameof(theme));
			ShouldDisplay = true;
			_timer.Start();
		}

		public void KeepOpenIndefinitely()
		{ 
			_timer.Stop();
		}

		public void CloseAutomaticallyAfterConfiguredTime()
		{
			_timer.Start();
		}

		/// <summary>
		/// Only the tick handler is detached here, so later ticks no longer hide the toast.
		/// </summary>
		public void Dispose()
		{
			_timer.Tick -= _OnTimerTick;
		}

		private void _OnTimerTick(object sender, EventArgs e)
		{
			(sender as DispatcherTimer)?.Stop();
			// The timer is stopped in the tick, so each start gives at most one hide.
			ShouldDisplay = false;
		}

		private bool _shouldDisplay;
		private string _heading = null!;
		private string _message = null!;
		private ToastTheme _theme = null!;
		private double _width;
		private double _verticalOffset = 10;
		private double _horizontalOffset = 10;
		private readonly DispatcherTimer _timer;
	}
}

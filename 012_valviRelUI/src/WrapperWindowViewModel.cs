/*
 * Holds the state a wrapper window binds to: title, hosted content view model, optional title-bar
 * content, brushes, sizes and undo/redo buttons. Most appearance values are fixed in the
 * constructor, with defaults filled in for missing brushes. Title, content, title-bar content and
 * TopMost stay settable through SetProperty. When undo/redo actions are supplied, two buttons are
 * built and kept in step with the actions' can-undo and can-redo streams until Dispose releases
 * those subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Media;
using valviRel.UI.WebViews;

namespace valviRel.UI
{
    public class WrapperWindowViewModel : ViewModelBase, IWindowViewModel, IDisposable
    {
        public WrapperWindowViewModel(
            string title,
            ViewModelBase currentViewModel,
            bool topMost,
            bool showTitleBar,
            bool showCloseButton,
            UndoRedoActions undoRedoActions = null,
            Brush windowTitleBrush = null,
            Brush titleForegroundBrush = null,
            Brush windowBackgroundBrush = null,
            Brush iconsBrush = null,
            Brush borderShadowBrush = null,
            int titleShadowThickness = 0,
            ViewModelBase titleBarViewModel = null
        )
        {
            _title = title;
            _topMost = topMost;

            ShowTitleBar = showTitleBar;
            RenderContentInTitleBar = titleBarViewModel != null;
            // Title-bar content needs the taller bar: 40 with a titleBarViewModel, 22 without.
            TitleBarHeight = RenderContentInTitleBar ? 40 : 22;
            WindowTitleBrush = windowTitleBrush ?? Brushes.Transparent;
            // With title-bar content the foreground is always white and titleForegroundBrush is
            // ignored; otherwise it defaults to Night.
            TitleForegroundBrush = RenderContentInTitleBar ? BrushesHelper.GreyScale.White : titleForegroundBrush ?? BrushesHelper.GreyScale.Night;
            WindowBackgroundBrush = windowBackgroundBrush ?? Brushes.White;
            BorderShadowBrush = borderShadowBrush ?? Brushes.Transparent;
            IconsBrush = iconsBrush ?? BrushesHelper.GreyScale.Night;
            // Only the top edge gets the shadow thickness, e.g. 3 gives (0, 3, 0, 0).
            TitleShadowThickness = new Thickness(0, titleShadowThickness, 0, 0);
            ShowCloseButton = showCloseButton;
            _currentViewModel = currentViewModel;
            _titlebarViewModel = titleBarViewModel;

            // Without undo/redo actions, UndoButton, RedoButton and _dispose stay null and
            // UndoRedoEnabled is false.
            if (undoRedoActions != null)
            {
                UndoRedoEnabled = true;
                UndoButton = new UndoRedoButtonViewModel(
                    new RelayCommand(() =>
                    {
                        // The command checks IsEnabled, which the ObsCanUndo subscription sets, so
                        // Undo is not called while undoing is unavailable.
                        if (UndoButton.IsEnabled)
                            undoRedoActions.Undo();
                    }),
                    true,
                    "Undo",
                    "../Resources/Undo-arrow-32.png"
                );

                RedoButton = new UndoRedoButtonViewModel(
                    new RelayCommand(() =>
                    {
                        if (RedoButton.IsEnabled)
                            undoRedoActions.Redo();
                    }),
                    true,
                    "Redo",
                    "../Resources/Redo-arrow-32.png"
                );

                // Each emission overwrites IsEnabled, so the buttons track the action streams for
                // as long as these subscriptions live.
                var subUndo = undoRedoActions.ObsCanUndo.Subscribe(canUndo => UndoButton.IsEnabled = canUndo);
                var subRedo = undoRedoActions.ObsCanRedo.Subscribe(canRedo => RedoButton.IsEnabled = canRedo);

                // Both subscriptions are bundled into one disposable so Dispose can end them
                // together.
                _dispose = System.Reactive.Disposables.Disposable.Create(() =>
                {
                    subUndo.Dispose();
                    subRedo.Dispose();
                });
            }
            else
                UndoRedoEnabled = false;
        }

        /// <summary>
        /// Title is seeded by the constructor and can be replaced later through the setter.
        /// </summary>
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool ShowTitleBar { get; }
        public bool RenderContentInTitleBar { get; }
        public Brush WindowTitleBrush { get; }
        public Brush TitleForegroundBrush { get; }
        public Brush WindowBackgroundBrush { get; }
        public Brush BorderShadowBrush { get; }
        public Thickness TitleShadowThickness { get; }
        public Brush IconsBrush { get; }

        private ViewModelBase _currentViewModel;
        public ViewModelBase CurrentViewModel
        {
            get => _currentViewModel;
            set => SetProperty(ref _currentViewModel, value);
        }

        private ViewModelBase _titlebarViewModel;
        public ViewModelBase TitleBarContentViewModel
        {
            get => _titlebarViewModel;
            set => SetProperty(ref _titlebarViewModel, value);
        }

        public int TitleBarHeight { get; }

        private bool _topMost;

        public bool TopMost
        {
            get => _topMost;
            set => SetProperty(ref _topMost, value);
        }

        public bool ShowCloseButton { get; }

        public bool UndoRedoEnabled { get; }
        public UndoRedoButtonViewModel UndoButton { get; }

        public UndoRedoButtonViewModel RedoButton { get; }

        private readonly IDisposable _dispose;

        /// <summary>
        /// Ends the undo/redo stream subscriptions; without undo/redo actions there is nothing to
        /// release and this does nothing.
        /// </summary>
        public void Dispose()
        {
            _dispose?.Dispose();
        }
    }
}

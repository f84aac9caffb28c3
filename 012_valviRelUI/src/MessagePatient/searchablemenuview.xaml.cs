/*
 * Code-behind for a searchable menu. It gives the menu a default border brush and, once loaded,
 * listens for key and mouse presses on the nearest enclosing ContentControl. A Return key press or
 * any mouse press there asks the view model to act on the selected item, but only while TextBlock
 * is visible. The subscriptions are tracked and disposed when the control unloads.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;

namespace valviRel.UI.MessagePatient
{
    public partial class SearchableMenuView
    {
        /// <summary>
        /// Overriding metadata in the static constructor sets this default border once for the
        /// whole type, and a locally set BorderBrush still takes precedence.
        /// </summary>
        static SearchableMenuView()
        {
            BorderBrushProperty.OverrideMetadata(
                typeof(SearchableMenuView),
                new FrameworkPropertyMetadata(
                    BrushesHelper.GreyScale.Metal));
        }

        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public SearchableMenuView()
        {
            InitializeComponent();

            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this);
        }

        private void _Loaded()
        {
            // The parent is found in the Loaded handler because that is when the control sits in
            // the visual tree.
            var parentDialog = UIHelpers.FindParent<ContentControl>(this);

            // Preview events reach the parent before its children, so Return is seen even when a
            // child control has focus.
            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                e => parentDialog.PreviewKeyDown += e,
                e => parentDialog.PreviewKeyDown -= e,
                e => _OnPreviewKeyDown(e.EventArgs));

            // Select when dialog is clicked
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                e => parentDialog.PreviewMouseDown += e,
                e => parentDialog.PreviewMouseDown -= e,
                _ => _OpenMessageTemplateSelector());
        }

        private void _OnPreviewKeyDown(KeyEventArgs args)
        {
            if (args.Key == Key.Return)
            {
                _OpenMessageTemplateSelector();
            }
        }

        private void _OpenMessageTemplateSelector()
        {
            // While TextBlock is hidden, both Return presses and clicks do nothing.
            if (TextBlock.IsVisible)
            {
                UIHelpers.WithDataContextOf<ISearchableMenuViewModel>(this,
                    model => model.OnSelectedItemClicked());
            }
        }
    }
}

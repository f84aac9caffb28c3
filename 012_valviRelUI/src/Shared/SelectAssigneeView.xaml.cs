/*
 * Code-behind for an assignee picker. Once loaded, it hooks preview key and mouse events on its
 * nearest ContentControl and Window. It forwards these to the ISelectAssigneeViewModel in its data
 * context. Return, or a mouse press in the content control, calls OnSelectedItemClicked, but only
 * while CurrentAssignee is visible. Escape, Tab, or a window click outside SearchBox hide the
 * search box. Every handler is registered in _trackedObservables, which is bound to dispose on
 * unload, removing the handlers with it.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using Valvirel.Library.Extensions;

// ReSharper disable once CheckNamespace
namespace valviRel.UI.Shared
{
    public partial class SelectAssigneeView
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public SelectAssigneeView()
        {
            InitializeComponent();

            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this);
        }

        private void _Loaded()
        {
            var contentControl = this.FindParent<System.Windows.Controls.ContentControl>();

            // Each SubscribeAndRegister pairs an add and a remove lambda, so disposing the tracked
            // set can detach the handler from the control.
            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>((e) => contentControl.PreviewKeyDown += e, (e) => contentControl.PreviewKeyDown -= e,
                e => _OnPreviewKeyDown(e.EventArgs));
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>((e) => contentControl.PreviewMouseDown += e, (e) => contentControl.PreviewMouseDown -= e,
                e => _OpenMessageTemplateSelector());

            var window = this.FindParent<System.Windows.Window>();
            if (window != null)
                _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>((e) => window.PreviewMouseDown += e, (e) => window.PreviewMouseDown -= e,
                    _ => {
                        // A click over the search box itself leaves it visible.
                        if(!SearchBox.IsMouseOver)
                            this.WithDataContextOf<ISelectAssigneeViewModel>(model => model.IsSearchBoxVisible = false);
                    });

        }

        private void _OnPreviewKeyDown(KeyEventArgs args)
        {
            // Return goes through _OpenMessageTemplateSelector, so it does nothing while
            // CurrentAssignee is hidden.
            if (args.Key == Key.Return)
                _OpenMessageTemplateSelector();

            if (args.Key == Key.Escape ||  args.Key == Key.Tab)
            {
                this.WithDataContextOf<ISelectAssigneeViewModel>(selectAssigneeViewModel => selectAssigneeViewModel.IsSearchBoxVisible = false);
            }
        }

        private void _OpenMessageTemplateSelector()
        {
            if (CurrentAssignee.IsVisible)
            {
                this.WithDataContextOf<ISelectAssigneeViewModel>(model => model.OnSelectedItemClicked());
            }
        }
    }
}

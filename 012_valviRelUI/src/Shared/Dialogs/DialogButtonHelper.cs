/*
 * Attached property that turns a Button into a dialog closer: setting DialogResult on a Button
 * hooks its Click, and a click writes the result into the DataContext's IBaseDialogViewModel and
 * closes the containing Window. Misuse fails loudly: setting it on anything other than a Button
 * throws at once, and clicking with a DataContext that is not an IBaseDialogViewModel throws at
 * click time.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.Shared.Dialogs
{
    public static class DialogButtonHelper
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult", typeof(MessageDialogResult?), typeof(DialogButtonHelper),
                new UIPropertyMetadata
                {
                    PropertyChangedCallback = (obj, e) =>
                    {
                        var button = obj as Button;
                        if (button is null)
                            throw new System.InvalidOperationException(
                                "Can only use DialogResultProperty on a Button control");

                        void Handler(object sender, RoutedEventArgs e2)
                        {
                            if (sender is Button)
                                if (button.DataContext is IBaseDialogViewModel vmWithResult)
                                {
                                    // Read at click time, so the value current then is used; a
                                    // null value closes the window without touching Result.
                                    var dialogResult = GetDialogResult(button);
                                    if (dialogResult.HasValue) vmWithResult.SetResult(dialogResult.Value);
                                    // Window.GetWindow finds the window hosting the button, so the
                                    // whole dialog closes, not just this view.
                                    var window = Window.GetWindow(button);
                                    window.Close();
                                    return;
                                }

                            throw new System.InvalidOperationException(
                                "DialogResultProperty should only be used for view with a data context that implements IBaseDialogViewModel");
                        }


                        button.Click += Handler;
                    }
                });

        public static MessageDialogResult? GetDialogResult(DependencyObject obj)
        {
            return (MessageDialogResult?) obj.GetValue(DialogResultProperty);
        }

        public static void SetDialogResult(DependencyObject obj, MessageDialogResult? value)
        {
            obj.SetValue(DialogResultProperty, value);
        }
    }
}

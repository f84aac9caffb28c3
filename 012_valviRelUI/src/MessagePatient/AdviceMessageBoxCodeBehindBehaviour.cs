using System;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.UI.MessagePatient {
  public static class AdviceMessageBoxCodeBehindBehaviour {
    /// <summary>
    /// Gives keyboard focus to the message box and puts the caret at the end of the text each time
    /// the data context changes.
    /// </summary>
    public static void OnDataContextChangedMoveSelectionAndCursorToTextMessageBody<T>(FrameworkElement  element,
                                                                                      TextBox messageTextBox, Func<T, string> fnGetText, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) where T: class
    {
      // One tracker per call; calling this twice on the same element registers two independent
      // handlers.
      var observables = new TrackedObservables();
      observables.RegisterOnDataContextChanged(element, () =>
      {
        PerformSafe.ActionNoLog(() =>
        {
          // Deferred via BeginInvoke so focus and caret move after the new data context has been
          // applied; a null Dispatcher skips the whole update silently.
          element.Dispatcher?
                 .BeginInvoke(new Action(() =>
                   {
                     PerformSafe.Action(() =>
                                {
                                  messageTextBox.Focusable = true;
                                  System.Windows.Input.Keyboard.Focus(messageTextBox);
                                  // The caret is placed only when the data context is a T; any
                                  // other data context leaves it untouched.
                                  UIHelpers.WithDataContextOf<T>(element, vm =>
                                  {
                                    var txtLen = fnGetText(vm)?.Length ?? 0;

                                    // An empty or null text gives length 0 and leaves the caret
                                    // where it is; text of length 42 puts the caret at index 42
                                    // with an empty selection.
                                    if(txtLen > 0)
                                      // Set the caret at the end of the text, after the signoff greeting we get from settings
                                      messageTextBox.Select(txtLen, 0);
                                  }, false);
                                  
                                }, $"{caller}: Attempt to set TextBox focus", LogEventLevel.Error);
                   }));

        });
      });

      // Subscriptions are disposed when the element unloads, so the data-context handler stops
      // firing after that.
      observables.BindDisposeOnUnloaded(element, null);
    }

    /// <summary>
    /// Rounds the message box corners on load and keeps the signoff border brushes equal to the
    /// message box ones while the view is loaded.
    /// </summary>
    public static void RegisterAndBindTextBoxBorder(UserControl view, TextBox generatedHeader,
                                                    TextBox            messageTextBox,
                                                    TextBox            generatedLinks,
                                                    TextBox            editableSignOff,
                                                    TextBox            fixedSignoffTextBox)
    {
      // Disposed on Unloaded together with every subscription added inside the Loaded handler.
      var trackedObservables = new TrackedObservables();
      var topCornersRounded = new CornerRadius(4, 4, 0, 0);
      var noCornersRounded  = new CornerRadius(0, 0, 0, 0);

      // TextBox doesn't have a ControlTemplate that produces Borders that run from the top to the bottom of the TextBox (inc. padding).
      // Instead, it has to have a ContentPresenter that's inset by the TextBox padding. As a result, we don't have a single Border
      // that we can control - we need to modify the inner Borders of each of the TextBoxes that make up the message.

      trackedObservables.RegisterOnLoaded(view, () =>
      {
        // Only the top boxes get rounded top corners; the boxes stacked below stay square so the
        // stacked boxes read as one message box.
        UIHelpers.FindChildren<Border>(messageTextBox).ForEach(x => x.CornerRadius = topCornersRounded);
        UIHelpers.FindChildren<Border>(generatedHeader).ForEach(x => x.CornerRadius = topCornersRounded);
        UIHelpers.FindChildren<Border>(generatedLinks).ForEach(x => x.CornerRadius = noCornersRounded);
        UIHelpers.FindChildren<Border>(editableSignOff).ForEach(x => x.CornerRadius = noCornersRounded);
        UIHelpers.FindChildren<Border>(fixedSignoffTextBox).ForEach(x => x.CornerRadius = noCornersRounded);

        void MouseEnter_Update(object sender, System.Windows.Input.MouseEventArgs e) => UpdateBorderColors();
        void MouseLeave_Update(object sender, System.Windows.Input.MouseEventArgs e) => UpdateBorderColors();
        void SelectionChanged_Update(object sender, RoutedEventArgs e)               => UpdateBorderColors();
        void GotKeyboardFocus_Update(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) => UpdateBorderColors();
        void GotKeyboardFocusPreview_Update(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) => UpdateBorderColors();
        void LostKeyboardFocusPreview_Update(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) => UpdateBorderColors();

        // Called from every hooked event so the signoff border always shows the same brush as the
        // message box.
        void UpdateBorderColors()
        {
          // The message TextBox borders are the master; we copy their colors to the fixed signoff borders
          // every time a change might make the user presented color change.

          var master = UIHelpers.FindChildren<Border>(messageTextBox).ToImmutableArray();
          var all    = UIHelpers.FindChildren<Border>(fixedSignoffTextBox).ToImmutableArray();

          // Copies brush by position, so it assumes the signoff box has at least as many inner
          // Borders as the message box, in the same order; fewer would throw IndexOutOfRange.
          for(var i = 0; i < master.Length; i++)
            all[i].BorderBrush = master[i].BorderBrush;
        }

        // Hover changes the message box border brush, so entering and leaving both resync the
        // signoff borders.
        trackedObservables
          .SubscribeAndRegister<System.Windows.Input.MouseEventHandler, System.Windows.Input.MouseEventArgs>(h => messageTextBox.MouseEnter += h,
                                                                                                             h => messageTextBox.MouseEnter -= h,
                                                                                                             a => MouseEnter_Update(a.Sender, a.EventArgs));
        trackedObservables
          .SubscribeAndRegister<System.Windows.Input.MouseEventHandler, System.Windows.Input.MouseEventArgs>(h => messageTextBox.MouseLeave += h,
                                                                                                             h => messageTextBox.MouseLeave -= h,
                                                                                                             a => MouseLeave_Update(a.Sender, a.EventArgs));

        // Also need to kick off when we [un]focus the TextBox, though instead of Focus I prefer SelectionChanged which (I think) implies the user is interacting with our message box.
        // Also we use SelectionChanged instead of TargetUpdated since the latter only works if we're using binding.
        trackedObservables.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(h => messageTextBox.SelectionChanged += h,
                                                                                     h => messageTextBox.SelectionChanged -= h,
                                                                                     a => SelectionChanged_Update(a.Sender, a.EventArgs));

        trackedObservables
         .SubscribeAndRegister<System.Windows.Input.KeyboardFocusChangedEventHandler, System.Windows.Input.KeyboardFocusChangedEventArgs>(h => messageTextBox.GotKeyboardFocus       += h,
                                                                                                                                          h => messageTextBox.GotKeyboardFocus       -= h,
                                                                                                                                          a => GotKeyboardFocus_Update(a.Sender, a.EventArgs));

        // Preview focus events run before the template switches to its focused look, so the colour
        // is copied both before and after the change.
        trackedObservables
         .SubscribeAndRegister<System.Windows.Input.KeyboardFocusChangedEventHandler, System.Windows.Input.KeyboardFocusChangedEventArgs>(h => messageTextBox.PreviewGotKeyboardFocus  += h,
                                                                                                                                          h => messageTextBox.PreviewGotKeyboardFocus  -= h,
                                                                                                                                          a => GotKeyboardFocusPreview_Update(a.Sender, a.EventArgs));

        trackedObservables
         .SubscribeAndRegister<System.Windows.Input.KeyboardFocusChangedEventHandler, System.Windows.Input.KeyboardFocusChangedEventArgs>(h => messageTextBox.PreviewLostKeyboardFocus += h,
                                                                                                                                          h => messageTextBox.PreviewLostKeyboardFocus -= h,
                                                                                                                                          a => LostKeyboardFocusPreview_Update(a.Sender, a.EventArgs));

        // We also need to register with the MouseUp on the parent window since that's where the colors are updated when a user clicks on the body
        var parent = UIHelpers.FindParent<Window>(view);

        // Without a Window ancestor at load time, clicks elsewhere in the body will not refresh
        // the signoff border colours.
        if(parent != null)
          trackedObservables.SubscribeAndRegister<System.Windows.Input.MouseButtonEventHandler, System.Windows.Input.MouseButtonEventArgs>(h => parent.PreviewMouseUp += h,
                                                                                                                                            h => parent.PreviewMouseUp -= h,
                                                                                                                                            a => UpdateBorderColors());
      });

      // Every event hook made inside the Loaded handler lives in the same tracker and is released
      // together on Unloaded.
      trackedObservables.BindDisposeOnUnloaded(view, null);
    }

  }
}

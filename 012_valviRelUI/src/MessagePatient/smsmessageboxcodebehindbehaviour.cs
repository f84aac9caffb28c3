/*
 * Provides shared code-behind helpers for message editors made of stacked text boxes. Once the
 * view has loaded, RegisterAndBindTextBoxBorder rounds the outer corners of the stack. It then
 * keeps the fixed sign-off borders in step with the message box after mouse, selection, focus and
 * window mouse-up events. The two key helpers, called from PreviewKeyDown handlers, move focus and
 * the caret between neighbouring boxes.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using valviRel.Shared.Extensions;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public static class SmsMessageBoxCodeBehindBehaviour
    {
        /// <summary>
        /// The boxes are given top to bottom. The header and the message get rounded top corners,
        /// and the links and the editable sign-off get square ones. The last box gets rounded
        /// bottom corners: the fixed sign-off, or the email footer when one is passed.
        /// </summary>
        public static void RegisterAndBindTextBoxBorder(UserControl view, TextBox generatedHeader, TextBox messageTextBox, TextBox generatedLinks, TextBox editableSignOff, TextBox fixedSignoffTextBox, TextBox generatedEmailFooter = null)
        {
            var trackedObservables = new TrackedObservables();
            // The Border lookups and subscriptions run in the loaded callback, when the text
            // boxes' templates have produced their Border children.
            trackedObservables.RegisterOnLoaded(view, () =>
            {
                messageTextBox.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(4, 4, 0, 0)); ;
                generatedHeader.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(4, 4, 0, 0)); ;
                generatedLinks.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(0)); ;
                editableSignOff.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(0)); ;
                if (generatedEmailFooter == null)
                {
                    fixedSignoffTextBox.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(0, 0, 4, 4)); 
                }
                else if (generatedEmailFooter != null)
                {
                    fixedSignoffTextBox.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(0)); 
                    generatedEmailFooter.FindChildren<Border>().ForEach(x => x.CornerRadius = new CornerRadius(0, 0, 4, 4)); 
                }

                trackedObservables.SubscribeAndRegister<MouseEventHandler, MouseEventArgs>(h => messageTextBox.MouseEnter += h, h => messageTextBox.MouseEnter -= h, _ => AlignBorders());
                trackedObservables.SubscribeAndRegister<MouseEventHandler, MouseEventArgs>(h => messageTextBox.MouseLeave += h, h => messageTextBox.MouseLeave -= h, _ => AlignBorders());
                trackedObservables.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(h => messageTextBox.SelectionChanged += h, h => messageTextBox.SelectionChanged -= h, _ => AlignBorders());
                trackedObservables.SubscribeAndRegister<KeyboardFocusChangedEventHandler, KeyboardFocusChangedEventArgs>(h => messageTextBox.GotKeyboardFocus += h, h => messageTextBox.GotKeyboardFocus -= h, _ => AlignBorders());
                var parent = view.FindParent<Window>();
                // If there is no parent window, only the message box's own events trigger
                // realignment.
                if (parent != null)
                {
                    trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(h => parent.PreviewMouseUp += h, h => parent.PreviewMouseUp -= h, _ => AlignBorders());
                }
            });
            trackedObservables.BindDisposeOnUnloaded(view);

            // Copies each message-box border brush onto the fixed sign-off border at the same
            // index, so the borders are paired by their order.
            void AlignBorders()
            {
                var arrayA = messageTextBox.FindChildren<Border>().ToImmutableArray();
                var arrayB = fixedSignoffTextBox.FindChildren<Border>().ToImmutableArray();
                for (var i = 0; i < arrayA.Length; i++)
                {
                    arrayB[i].BorderBrush = arrayA[i].BorderBrush;
                }
            }
        }

        public static void OnPreviewPressDownShouldMoveDownIfAtBottom(this FrameworkElement fe, KeyEventArgs e, TextBox current, TextBox target)
        {
            // Acts only when Down is pressed with the caret on the last line; otherwise the key
            // behaves normally.
            if (e.Key != Key.Down) return;
            var caretCurrentLineIndex = current.GetLineIndexFromCharacterIndex(current.SelectionStart);
            if (caretCurrentLineIndex != (current.LineCount - 1)) return;
            // This is the caret's column within its line, clamped to the target's text. Example: a
            // caret at 25 on a line starting at 20 gives 5; a three-character target clamps it to
            // 2, and an empty target clamps it to 0.
            var caretNextPosition =
                (current.SelectionStart) - current.GetCharacterIndexFromLineIndex(caretCurrentLineIndex);
            var caretNextPositionSafe =
                Math.Max(Math.Min(caretNextPosition, target.Text.Length - 1), 0);
            PerformSafe.ActionNoLog(() => current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)));
            // The caret is placed through the dispatcher so that it runs after the focus move.
            fe.Dispatcher.BeginInvoke(new Action(() =>
            {
                PerformSafe.ActionNoLog(() => target.Select(caretNextPositionSafe, 0));
            }));
        }

        public static void OnPreviewPressUpShouldMoveUpIfAtTop(this FrameworkElement fe, KeyEventArgs e, TextBox current, TextBox target)
        {
            if (e.Key != Key.Up) return;
            var caretCurrentLineIndex = current.GetLineIndexFromCharacterIndex(current.SelectionStart);
            // Acts only when Up is pressed with the caret on the first line.
            if (caretCurrentLineIndex != 0) return;
            var existingIndexInLine =
                (current.SelectionStart) - current.GetCharacterIndexFromLineIndex(caretCurrentLineIndex);
            PerformSafe.ActionNoLog(() => current.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)));
            fe.Dispatcher.BeginInvoke(new Action(() =>
            {
                PerformSafe.ActionNoLog(() =>
                {
                    // Moves the caret to the end of the target, then keeps the old column on the
                    // target's last line if that line is long enough. Example: a 12-character last
                    // line ending at 52 with column 3 gives newPosition 9 and caret 43. If the
                    // column is at or past the line's length, the caret stays at the end.
                    target.Select(target.Text.Length, 0);
                    var lineIndex = target.GetLineIndexFromCharacterIndex(target.SelectionStart);
                    var newPosition = target.SelectionStart - target.GetCharacterIndexFromLineIndex(lineIndex) - existingIndexInLine;
                    if (newPosition > 0)
                    {
                        target.Select(
                            Math.Max((target.Text.Length) - newPosition, 0)
                            , 0);
                    }
                });
            }));
        }
    }
}

/*
 * Wires WPF events to UI behaviour through Rx event subscriptions. Pressing Enter runs a command.
 * A popup is closed on a click outside it, when any MahApps dialog opens, or when its window loses
 * activation, and it is placed again when its window moves or resizes. The Enter handler returns
 * its own subscription, while the others are handed to a TrackedObservables through
 * SubscribeAndRegister. The popup helpers do nothing when no window can be found.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using MahApps.Metro.Controls.Dialogs;
using Valvirel.Library.Extensions;
using Serilog;
using AnAction = System.Action;

namespace valviRel.UI
{
    public static class ViewHelpers
    {
        /// <summary>
        /// Disposing the returned subscription removes the PreviewKeyDown handler. PreviewKeyDown
        /// tunnels down from the root, so the element sees Enter before the descendants inside it
        /// do.
        /// </summary>
        public static IDisposable OnKeyPressEnterInvokeCommand(UIElement element, ICommand command, Func<bool> fnShouldExecuteFromModel)
        {
            return Observable
                   .FromEventPattern<KeyEventHandler, KeyEventArgs>(e => element.PreviewKeyDown += e, e => element.PreviewKeyDown -= e)
                   .Subscribe(data =>
                              {
                                  var keyEventArgs = data.EventArgs;

                                  // Shift+Enter passes through untouched. The model check runs
                                  // last, so it is called only for a plain Return, and marking
                                  // Handled keeps the key from later handlers.
                                  if (keyEventArgs.Key == Key.Return &&
                                      !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) &&
                                      fnShouldExecuteFromModel())
                                  {
                                      command.Execute(null);
                                      keyEventArgs.Handled = true;
                                  }
                              });
        }

        /// <summary>
        /// Finds the window hosting target. Without one, nothing is subscribed and
        /// fnCustomWindowHandling is skipped.
        /// </summary>
        public static void ParentWindowPopupHandler(
            this DependencyObject target, TrackedObservables trackedObservables, Popup popup, Func<bool> fnIsMouseOverTargetArea, AnAction fnClosePopup,
            Action<Window, Popup> fnCustomWindowHandling)
        {
            var window = target.FindParent<Window>();
            if (window == null)
            {
                // Running headless
                return;
            }

            trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                                  e => window.PreviewMouseDown += e, e => window.PreviewMouseDown -= e,
                                  _ =>
                                  {
                                      // A click anywhere in the window closes an open popup unless
                                      // fnIsMouseOverTargetArea reports the pointer over the
                                      // target area.
                                      if (popup.IsOpen && !fnIsMouseOverTargetArea())
                                      {
                                          fnClosePopup();
                                      }
                                  });

            // DialogOpened is a static event, so a dialog opening anywhere closes the popup, with
            // no IsOpen check first.
            trackedObservables
               .SubscribeAndRegister<EventHandler<DialogStateChangedEventArgs>, DialogStateChangedEventArgs>(
                    e => DialogManager.DialogOpened += e, e => DialogManager.DialogOpened -= e,
                    _ => fnClosePopup());

            trackedObservables
               .SubscribeAndRegister<EventHandler, EventArgs>(e => window.Deactivated += e, e => window.Deactivated -= e,
                                                              _ =>
                                                              {
                                                                  if (popup.IsOpen)
                                                                  {
                                                                      fnClosePopup();
                                                                  }
                                                              });

            // Runs after the three subscriptions are registered and receives the resolved window
            // and the popup.
            fnCustomWindowHandling(window, popup);
        }

        /// <summary>
        /// A window move only nudges the horizontal offset, while a resize calls ResetPopupPosition
        /// to nudge both offsets.
        /// </summary>
        public static void DockPopupToWindow(this Popup popup, TrackedObservables trackedObservables)
        {
            var window = Window.GetWindow(popup);

            if (window == null)
            {
                // Running headless
                return;
            }

            trackedObservables
               .SubscribeAndRegister<EventHandler, EventArgs>(e => window.LocationChanged += e, e => window.LocationChanged -= e,
                                                              _ =>
                                                              {
                                                                  // Bumping the offset by one and restoring it makes
                                                                  // the popup recompute its place; setting the same
                                                                  // value alone would raise no property change.
                                                                  var originalHorizOffset = popup.HorizontalOffset;
                                                                  popup.HorizontalOffset = originalHorizOffset + 1;
                                                                  popup.HorizontalOffset = originalHorizOffset;
                                                              });

            trackedObservables
               .SubscribeAndRegister<SizeChangedEventHandler, SizeChangedEventArgs>(
                    e => window.SizeChanged += e, e => window.SizeChanged -= e,
                    _ => ResetPopupPosition(popup));
        }

        public static void ResetPopupPosition(this Popup popup)
        {
            // To make the popup recalculate it's location, we toggle the filler amount and back.
            // Yes, we *really* shouldn't, but there's not very many alternatives that work well with custom placement
            var originalVertOffset = popup.VerticalOffset;
            popup.VerticalOffset = originalVertOffset + 1;
            popup.VerticalOffset = originalVertOffset;

            var originalHorizOffset = popup.HorizontalOffset;
            popup.HorizontalOffset = originalHorizOffset + 1;
            popup.HorizontalOffset = originalHorizOffset;
        }
    }
}

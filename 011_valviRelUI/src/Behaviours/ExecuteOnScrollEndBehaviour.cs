/*
 * Runs a bound command when a ListBox is scrolled down near the bottom of its content, or whenever
 * its content fits without scrolling. On load it listens for ScrollChanged events bubbling from
 * the ListBox's inner ScrollViewer, and it stops listening on unload. BufferOffset sets how far
 * from the bottom the trigger starts. The command is skipped when it is null or CanExecute returns
 * false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace valviRel.UI.Behaviours
{
    public class ExecuteOnScrollEndBehaviour : BehaviourBase<ListBox>
    {
        #region Dependency properties

        /// <summary>
        /// Distance from the bottom, in the ScrollViewer's units, at which scrolling counts as
        /// reaching the end. The default is 0.
        /// </summary>
        public static readonly DependencyProperty BufferOffsetProperty =
            DependencyProperty.Register("BufferOffset", typeof(double), typeof(ExecuteOnScrollEndBehaviour), new PropertyMetadata(0.0));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ExecuteOnScrollEndBehaviour), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(ExecuteOnScrollEndBehaviour), new PropertyMetadata(null));

        #endregion

        #region Properties

        public double BufferOffset
        {
            get { return (double) GetValue(BufferOffsetProperty); }
            set { SetValue(BufferOffsetProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        #endregion
        
        protected override void OnSetup()
        {
            // Passing true handles ScrollChanged even if an inner element has already marked it
            // handled.
            AssociatedObject.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(_OnScrollChanged), true);
        }

        protected override void OnCleanup()
        {
            AssociatedObject.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(_OnScrollChanged));
        }

        private void _OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (Command == null || !Command.CanExecute(CommandParameter)) return;
            
            // Clamps the buffer to the scrollable range. For example, with extent 1000, viewport
            // 200 and BufferOffset 5000, the buffer becomes 800.
            var actualBufferOffset = Math.Min(e.ExtentHeight - e.ViewportHeight, BufferOffset);

            // Fires only on downward scrolling. With extent 1000, viewport 200 and buffer 100,
            // offset 710 gives 910, which is above 900, so it triggers.
            var scrolledToEdge = e.VerticalChange > 0 && (e.VerticalOffset + e.ViewportHeight > e.ExtentHeight - actualBufferOffset);

            // When all content fits in the viewport, any ScrollChanged event, such as a resize or
            // new items, triggers the command without any scrolling.
            var scrolledToShow = e.ExtentHeight <= e.ViewportHeight;

            if (scrolledToEdge || scrolledToShow)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}

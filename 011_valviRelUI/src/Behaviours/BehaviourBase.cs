using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace valviRel.UI.Behaviours
{
    /// <summary>
    /// In a nutshell a base for XAML behaviours that allow UI defined behaviour to make us less reliant on code behind.
    /// </summary>
    public abstract class BehaviourBase<T> : Behavior<T> where T : FrameworkElement
    {
        /// <summary>
        /// OnAttach override that serves to expose OnSetUp and OnCleanup methods bundling linked FrameworkElement
        /// Loaded and Unloaded events together.
        /// </summary>
        protected override void OnAttached()
        {
            // Setup and cleanup follow Loaded/Unloaded, so they can run many times as an element
            // enters and leaves the tree; overrides must tolerate repeats.
            AssociatedObject.Loaded += OnTarget_Loaded;
            AssociatedObject.Unloaded += OnTarget_Unloaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnTarget_Loaded;
            AssociatedObject.Unloaded -= OnTarget_Unloaded;
        }

        #region Channels for child behaviours
        
        protected virtual void OnSetup()
        {
        }
        
        protected virtual void OnCleanup()
        {
        }
        
        /// <summary>
        /// Process setup operations. This is bundled in within the +Loaded event of the associated control.
        /// </summary>
        private void OnTarget_Loaded(object sender, RoutedEventArgs e)
        {
            OnSetup();
        }
 
        /// <summary>
        /// Process cleanup operations. This is bundled in within the +Unloaded event of the associated control.
        /// </summary>
        private void OnTarget_Unloaded(object sender, RoutedEventArgs e)
        {
            OnCleanup();
        }
        
        #endregion
    }
}

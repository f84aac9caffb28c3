using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    public static class ButtonFactory
    {
        /// <summary>
        /// Creates a <see cref="ButtonViewModel" /> that disables itself to prevent reentrancy whilst the <see cref="Func" /> executes
        /// </summary>
        public static ButtonViewModel CreateWithDisabledWhilePerform(Func<Task> fnCommand, string text) =>
            CreateWithDisabledWhilePerform(fnCommand, true, text, "", true);

        /// <summary>
        /// Creates a <see cref="ButtonViewModel" /> that disables itself to prevent reentrancy whilst the <see cref="Func" /> executes
        /// </summary>
        public static ButtonViewModel CreateWithDisabledWhilePerform(Func<Task> fnCommand, bool visible, string text, string tooltip = "", bool enabled = true)
        {
            // This is declared first so the command lambda can capture it. It is assigned below
            // before the command can run.
            ButtonViewModel instance = null;
            
            var buttonCommand = new SingleExecuteAsyncRelayCommand(async () =>
            {
                // The Enabled value seen at the start is restored afterwards. Any change made to
                // Enabled while the command runs is overwritten.
                var reset = instance.Enabled;
                instance.Enabled = false;
                try
                {
                    await fnCommand();
                }
                finally
                {
                    // This runs even if fnCommand throws, so the button never stays disabled after
                    // a failure.
                    instance.Enabled = reset;
                }
            });

            instance = new ButtonViewModel(
                buttonCommand, 
                visible, 
                text,
                tooltip,
                enabled);
            
            return instance;
        }

        /// <summary>
        /// Creates a <see cref="ButtonSpinnerViewModel" /> which supports spin UI as well as disabling itself to ward off Reentrancy
        /// </summary>
        public static ButtonSpinnerViewModel CreateSpinnerWithDisabledWhilePerform(Func<Task> fnCommand, string text) =>
            CreateSpinnerWithDisabledWhilePerform(fnCommand, true, text, "", true, "");

        /// <summary>
        /// Creates a <see cref="ButtonSpinnerViewModel" /> which supports spin UI as well as disabling itself to ward off Reentrancy
        /// </summary>
        public static ButtonSpinnerViewModel CreateSpinnerWithDisabledWhilePerform(Func<Task> fnCommand, bool visible, string text, string tooltip = "", bool enabled = true, string executingText = "") =>
            CreateSpinnerWithDisabledWhilePerform<Unit>(
                () => _ToUnit(fnCommand), visible, text, tooltip, enabled, executingText);

        /// <summary>
        /// Creates a <see cref="ButtonSpinnerViewModel" /> with a <see cref="Func{T}"/> command which:
        ///         does not restore initial state until command completes (internal UI disable-ing)
        ///         passes result to 'postAction'
        /// </summary>
        public static ButtonSpinnerViewModel CreateSpinnerWithDisabledWhilePerform<T>(Func<Task<T>> fnCommand, bool visible, string text, string tooltip = "", bool enabled = true, string executingText = "", Action<T> postAction = null, Func<bool> fnCanExecute = null)
        {
            ButtonSpinnerViewModel instance = null;
            var buttonCommand = new SingleExecuteAsyncRelayCommand(async () =>
            {
                // A null fnCanExecute means always run. A false result returns before any UI state
                // changes.
                var bCanExecute = fnCanExecute?.Invoke();
                if (bCanExecute != null && !bCanExecute.Value)
                {
                    return;
                }
                var spinning = instance.IsSpinnerActive;
                var enabled = instance.Enabled;
                var buttonText = instance.Text;

                // With the default empty executingText, the button shows no text while busy.
                instance.Text = executingText;
                instance.Enabled = false;
                instance.IsSpinnerActive = true;

                T cmdResult;
                try
                {
                    cmdResult = await fnCommand();
                }
                finally
                {
                    // State is restored in the reverse order it was set. This runs even when the
                    // command throws.
                    instance.IsSpinnerActive = spinning;
                    instance.Enabled = enabled;
                    instance.Text = buttonText;
                }
                // This runs only after a successful command, once the UI state is restored. An
                // exception skips it.
                postAction?.Invoke(cmdResult);
            });

            // The assignment captures the instance for the lambda and also returns it.
            return instance = new ButtonSpinnerViewModel(buttonCommand, visible, text, tooltip, enabled);
        }

        private static async Task<Unit> _ToUnit(Func<Task> fnCommand)
        {
            await fnCommand();
            return Unit.Instance;
        }
    }
}

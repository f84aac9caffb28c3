/*
 * Drop-down menu entry that behaves as a button: its command runs the async submit delegate, and
 * its checkbox state always reads false and ignores writes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public class ButtonDropDownMultiSelectMenuItem : ViewModelBase, IDropDownMultiSelectMenuItem
    {
        public static ButtonDropDownMultiSelectMenuItem Create(string text, Func<Task> onSubmitAction) => new ButtonDropDownMultiSelectMenuItem(text, onSubmitAction);

        private ButtonDropDownMultiSelectMenuItem(string text, Func<Task> onSubmit)
        {
            this.Text = text;
            // A null submit delegate becomes one that returns an already completed task, so the
            // command can always run.
            this.Command = new AsyncRelayCommand(onSubmit ?? (() => Task.CompletedTask));
        }

        public string Text { get; }

        public bool IsCheckbox => false;

        public bool IsButton => true;

        public bool IsChecked
        {
            get => false;
            set { }
        }

        public ICommand Command { get; }
    }
}

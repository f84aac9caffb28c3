/*
 * Lets derived managers set a bool so that each assignment of true notifies listeners, even when
 * the value was already true, which lets a binding react to a repeated request.
 */
using System.Runtime.CompilerServices;

namespace valviRel.UI
{
    public abstract class ManagerViewModelBase : ViewModelBase
    {
        protected void _ResetProperty(ref bool isFocusedMember, bool assignmentValue, [CallerMemberName] string propertyName = null)
        {
            // Already true and set to true gives two notifications, first false and then true.
            if (assignmentValue && isFocusedMember)
            {
                isFocusedMember = false;
                OnPropertyChangedExplicit(propertyName);
                isFocusedMember = true;
                OnPropertyChangedExplicit(propertyName);
            }
            else if (assignmentValue)
            {
                isFocusedMember = true;
                OnPropertyChangedExplicit(propertyName);
            }
            else if (isFocusedMember)
            {
                // Setting false when already false raises nothing.
                isFocusedMember = false;
                OnPropertyChangedExplicit(propertyName);
            }
        }
    }
}

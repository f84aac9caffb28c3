/*
 * View-model base that validates a property against its data-annotation attributes each time
 * SetProperty stores it, and reports the results through INotifyDataErrorInfo. Messages are kept
 * per property in _errors, and a property without errors has no entry, so HasErrors is true only
 * while some property has messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace valviRel.UI
{
    public abstract class ValidatableBindableBase : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Starting with an empty handler lets OnErrorsChanged raise the event without a null
        /// check.
        /// </summary>
        public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = (_, __) => { };

        public IEnumerable GetErrors(string propertyName)
        {
            // A property without errors yields null, not an empty sequence.
            return _errors.ContainsKey(propertyName) ? _errors[propertyName] : null;
        }

        public bool HasErrors => _errors.Count > 0;

        protected readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        protected override void SetProperty<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            base.SetProperty(ref member, val, propertyName);

            // Properties assigned without SetProperty are never validated.
            _ValidateProperty(propertyName, val);
        }

        /// <summary>
        /// Listen to validation changes on property
        /// </summary>
        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void _ValidateProperty<T>(string propertyName, T value)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) {
                MemberName = propertyName
            };

            // Only attributes on the property named by MemberName are checked.
            Validator.TryValidateProperty(value, context, results);
            if (results.Any()) {
                _errors[propertyName] = results.Select(c => c.ErrorMessage).ToList();
            } else {
                _errors.Remove(propertyName);
            }

            // The event is raised after every validation, even when the messages are unchanged.
            OnErrorsChanged(propertyName);
        }
    }
}

/*
 * Holds an editable copy of an email contact's fields and validates each field as it is set,
 * keeping messages in the inherited _errors dictionary keyed by property name and raising
 * OnErrorsChanged for that property. Each setter passes SetPropertyWithAction a callback that
 * re-checks its field and then calls the caller's _onChanged action. The constructor assigns every
 * property through its setter, so initial values meet the same rules as later edits.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ExternalEmail.ContactCard
{
    public class SimpleEditableContact : ValidatableBindableBase
    {
        readonly Action _onChanged;
        readonly Func<string, bool> _isUrlValidSecureFn;
        readonly bool _displayNameRequired;

        string _displayName;
        EmailContactService _service;
        EmailContactInstitution _organisation;
        string _notes;
        string _phoneNumber;
        string _websiteUrl;

        public string DisplayName
        {
            get => _displayName;
            // When _displayNameRequired is false the error is always removed, so an empty name
            // passes; when true, null, empty or whitespace-only text gets the error.
            set => SetPropertyWithAction(ref _displayName, value, _ =>
                {
                    if (_displayNameRequired
                        && DisplayName.IsNullEmptyOrWhiteSpace())
                    {
                        _errors["DisplayName"] = new List<string> {"Contact must have a display name"};
                    }
                    else
                    {
                        _errors.Remove("DisplayName");
                    }

                    OnErrorsChanged(nameof(DisplayName));
                    
                    _onChanged();
                },
                nameof(DisplayName));
        }

        public EmailContactService Service 
        {
            get => _service;
            set => SetPropertyWithAction(ref _service, value, _ =>
                {
                    // ServiceName is read before it is overwritten below, so the check sees the
                    // earlier text: with ServiceName "Cardio" and Service set to null, the error
                    // is added and ServiceName then becomes empty.
                    if (Service == null && !ServiceName.IsNullEmptyOrWhiteSpace())
                    {
                        _errors["Service"] = new List<string> {"Please select a valid service"};
                    }
                    else
                    {
                        _errors.Remove("Service");
                    }

                    OnErrorsChanged(nameof(Service));
                    
                    ServiceName = value?.Name ?? string.Empty;
                    
                    _onChanged();
                },
                nameof(Service));
        }

        public EmailContactInstitution Organisation 
        {
            get => _organisation;
            set => SetPropertyWithAction(ref _organisation, value, _ =>
                {
                    // Same order as Service: OrganisationName still holds its previous text during
                    // this check and is refreshed from the new value afterwards.
                    if (Organisation == null && !OrganisationName.IsNullEmptyOrWhiteSpace())
                    {
                        _errors["Organisation"] = new List<string> {"Please select a valid organisation"};
                    }
                    else
                    {
                        _errors.Remove("Organisation");
                    }

                    OnErrorsChanged(nameof(Organisation));

                    OrganisationName = value?.Name ?? string.Empty;
                    
                    _onChanged();
                },
                nameof(Organisation));
        }

        public string Notes
        {
            get => _notes;
            set => SetPropertyWithAction(ref _notes, value, _ => _onChanged(), nameof(Notes));
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetPropertyWithAction(ref _phoneNumber, value, _ =>
                {
                    // Clearing first lets a now-valid number drop the old error; null is never
                    // flagged, and an empty string passes because the pattern allows zero
                    // characters.
                    _errors.Remove("PhoneNumber");

                    if (PhoneNumber != null
                        && !_IsValidPhoneNumber(PhoneNumber))
                    {
                        _errors["PhoneNumber"] = new List<string> {"Invalid Phone Number"};
                    }
                    OnErrorsChanged(nameof(PhoneNumber));
                    _onChanged();
                },
                nameof(PhoneNumber));
        }

        public string WebsiteUrl 
        { 
            get => _websiteUrl;
            set => SetPropertyWithAction(ref _websiteUrl, value, _ =>
                {
                    // A non-null blank URL such as "  " is replaced by null through this same
                    // setter, and the return keeps this pass from validating the blank text.
                    if (WebsiteUrl.IsNullEmptyOrWhiteSpace() && WebsiteUrl != null)
                    {
                        WebsiteUrl = null;
                        return;
                    }
                    
                    _errors.Remove("WebsiteUrl");
                    // With no checker supplied, any non-null URL passes.
                    if (WebsiteUrl != null
                        && _isUrlValidSecureFn != null 
                        && !_isUrlValidSecureFn(WebsiteUrl))
                    {
                        _errors["WebsiteUrl"] = new List<string> {"Invalid or insecure URL"};
                    }
                    OnErrorsChanged(nameof(WebsiteUrl));
                    _onChanged();
                },
                nameof(WebsiteUrl));
        }

        /// <summary>
        /// Set only by the constructor and never validated.
        /// </summary>
        public string EmailAddress { get; }

        public SimpleEditableContact(
            string displayName,
            EmailContactService service,
            EmailContactInstitution organisation,
            string notes,
            string phoneNumber,
            string websiteUrl,
            string emailAddress,
            Func<string, bool> isUrlValidSecureFn,
            bool displayNameRequired = true,
            Action onChanged = null)
        {
            // These fields are assigned before any property because the setter callbacks read
            // them; invoking a still-null _onChanged would throw NullReferenceException.
            _onChanged = onChanged ?? Actions.Empty;
            _isUrlValidSecureFn = isUrlValidSecureFn;
            _displayNameRequired = displayNameRequired;

            DisplayName = displayName;
            Service = service;
            Organisation = organisation;
            Notes = notes;
            PhoneNumber = phoneNumber;
            WebsiteUrl = websiteUrl;
            EmailAddress = emailAddress;
        }

        /// <summary>
        /// Allows digits, parentheses, plus, comma, period, colon, hyphen, whitespace and the
        /// letters e, x and t in any order, up to 20 characters: "(01) 234 567 ext:89" has 19 and
        /// passes, two more digits make 21 and fail.
        /// </summary>
        static bool _IsValidPhoneNumber(string phoneNumber)
        {
            var pattern = new Regex(@"^[0-9\(\)+,.ext:\-\s]*$", RegexOptions.Compiled);

            var formatCorrectly = pattern.Match(phoneNumber).Success;

            const int maxLength = 20;
            return formatCorrectly && phoneNumber.Length <= maxLength;
        }

        /// <summary>
        /// Written by the Service setter from the selected item's Name and read by its check;
        /// assigning it directly runs no validation or notification.
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// Counterpart of ServiceName for Organisation.
        /// </summary>
        public string OrganisationName { get; set; }
    }
}

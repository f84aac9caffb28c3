/*
 * Backs an email-entry page. Each edit of EmailAddress is trimmed and checked against the
 * secure-address rule. When that check passes, warning rules run and set Warning. Errors are
 * exposed through INotifyDataErrorInfo, and every ErrorsChanged raise re-evaluates whether
 * ContinueCommand can run. Continue reruns the update rule together with the email-format rule,
 * and calls the supplied callback with the address only if none fail. Cancel records the
 * cancellation and calls its own callback, and Dispose ends the ErrorsChanged subscription.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.UI.ExternalEmail.ValidationRules;
using ValidationResult = System.Windows.Controls.ValidationResult;
using ValidationRule = System.Windows.Controls.ValidationRule;

namespace valviRel.UI.ExternalEmail.AddContact;

public class EmailPageViewModel : ViewModelBase, INotifyDataErrorInfo, IDisposable
{
    private readonly CompositeDisposable _disposable = new();
    private readonly Func<Task> _onCancel;
    private readonly Func<string, Task> _onContinue;
    private const string _analyticsFlow = "Add email contact";
    private bool _continueInProgress;
    private readonly AnalyticsEmailTracker _tracker;
    private readonly ImmutableArray<ValidationRule> _onUpdateValidationRules;
    private string _emailAddress;
    private ImmutableArray<object> _errors = ImmutableArray<object>.Empty;
    /// <summary>
    /// Built by static factories during field initialisation, so each instance gets its own rule
    /// objects.
    /// </summary>
    private readonly ImmutableArray<ValidationRule> _onFinishedValidationRules = _CreateOnFinishedValidationRules();
    private readonly ImmutableArray<IWarningRule> _warningRules = _CreateWarningRules();
    private WarningWithLink _warning;

    public Uri SolveLinDirectoryUploadUri { get; } = new Uri("https://help.example/en/articles/3924506-saved-addresses-favourites-directory");

    /// <summary>
    /// Starts with an empty handler so the direct ErrorsChanged(...) calls below never invoke null,
    /// even before anything subscribes.
    /// </summary>
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = (_, _) => { };

    public EmailPageViewModel(
        Func<string, bool> isSecureEmailFn,
        AnalyticsEmailTracker tracker,
        string emailAddress,
        Func<Task> onCancel,
        Func<string, Task> onContinue)
    {
        _tracker = tracker;
        _onUpdateValidationRules = _CreateOnUpdateValidationRules(isSecureEmailFn);
        _onCancel = onCancel;
        _onContinue = onContinue;
        // Must come after _onUpdateValidationRules is assigned, because the setter validates
        // immediately. Null becomes empty because the setter calls Trim.
        EmailAddress = emailAddress ?? string.Empty;

        CancelCommand = new AsyncRelayCommand(_OnCancel);
        ContinueCommand = new AsyncRelayCommand(_OnContinue, _CanContinue);

        // Subscribed only after ContinueCommand exists. The validation triggered by setting
        // EmailAddress above raises ErrorsChanged before this point, reaching only the empty
        // handler.
        Observable.FromEventPattern<DataErrorsChangedEventArgs>(h => ErrorsChanged += h, h => ErrorsChanged -= h)
            .Subscribe(_ => ContinueCommand.RaiseCanExecuteChanged())
            .DisposeWith(_disposable);
    }

    public string EmailAddress
    {
        get => _emailAddress;
        set
        {
            var emailAddress = value.Trim();
            SetProperty(ref _emailAddress, emailAddress);
            _ValidateOnUpdate(emailAddress);
        }
    }

    public WarningWithLink Warning
    {
        get => _warning;
        private set => SetProperty(ref _warning, value);
    }

    public ICommand CancelCommand { get; }

    public AsyncRelayCommand ContinueCommand { get; }

    /// <summary>
    /// Only EmailAddress carries errors; any other property name gets null.
    /// </summary>
    public IEnumerable GetErrors(string propertyName) => propertyName == "EmailAddress" ? _errors : null;

    public bool HasErrors => _errors.Any();

    public void Dispose()
    {
        _disposable.Dispose();
    }

    private async Task _OnCancel()
    {
        _tracker.TrackAddContactFlowCancelled();
        await _onCancel();
    }

    private async Task _OnContinue()
    {
        // Setting this raises CanExecuteChanged, disabling Continue while the callback is awaited
        // so it cannot start twice.
        ContinueInProgress = true;

        // On failure, the full-check errors stay in _errors, keeping Continue disabled and the
        // errors shown until the next edit replaces them.
        if (_Validate(EmailAddress)) await _onContinue(EmailAddress);

        ContinueInProgress = false;
    }

    private bool ContinueInProgress
    {
        get => _continueInProgress;
        set
        {
            _continueInProgress = value;
            ContinueCommand.RaiseCanExecuteChanged();
        }
    }

    private bool _CanContinue()
    {
        // All three must hold: no continue running, no current errors, and a non-blank address.
        return !ContinueInProgress
               && !HasErrors
               && !EmailAddress.IsNullEmptyOrWhiteSpace();
    }

    private void _ValidateOnUpdate(string emailAddress)
    {
        // Replaces the whole error list rather than adding to it, and applies only the update-time
        // rule.
        _errors = _onUpdateValidationRules.Select(rule => rule.Validate(emailAddress, System.Globalization.CultureInfo.CurrentCulture))
            .Where(result => !result.IsValid)
            .Select(result => result.ErrorContent)
            .ToImmutableArray();

        ErrorsChanged(this, new DataErrorsChangedEventArgs(nameof(EmailAddress)));

        // Rules are tried in array order and the first that reports HasWarning supplies Warning.
        // It becomes null when no rule warns or when there are errors.
        Warning = !HasErrors
            ? _warningRules
                .Select(rule => rule.Check(EmailAddress))
                .FirstOrDefault(result => result.HasWarning)
                ?.Warning
            : null;
    }

    private bool _Validate(string emailAddress)
    {
        // Update-time rules run first, then the format rule, so errors are listed in that order.
        _errors = _onUpdateValidationRules.Concat(_onFinishedValidationRules)
            .Select(rule => rule.Validate(emailAddress, System.Globalization.CultureInfo.CurrentCulture))
            .Where(result => !result.IsValid)
            .Select(result => result.ErrorContent)
            .ToImmutableArray();

        ErrorsChanged(this, new DataErrorsChangedEventArgs(nameof(EmailAddress)));
        return !HasErrors;
    }

    private static ImmutableArray<IWarningRule> _CreateWarningRules()
    {
        var notInUseWarning = new NotInUseWarning().WithAnalytics(tracker => tracker.TrackEmailNotInUseWarningDisplayed(_analyticsFlow));
        var nhsUkWarning = new NhsUkEmailWarning().WithAnalytics(tracker => tracker.TrackNhsUkWarningDisplayed(_analyticsFlow));
        // Order sets precedence: the not-in-use warning wins over the NhsUk one when both apply.
        return ImmutableArray.Create<IWarningRule>(notInUseWarning, nhsUkWarning);
    }

    private static ImmutableArray<ValidationRule> _CreateOnFinishedValidationRules()
    {
        return ImmutableArray.Create<ValidationRule>(
            new IsEmailAddressRule().WithAnalytics(tracker => tracker.TrackToAddressValidationErrorDisplayed(_analyticsFlow)));
    }

    private static ImmutableArray<ValidationRule> _CreateOnUpdateValidationRules(Func<string, bool> isSecureEmailFn)
    {
        return ImmutableArray.Create<ValidationRule>(new IsSecureEmailAddressRule(isSecureEmailFn)
            .WithAnalytics(tracker => tracker.TrackNotSecureToAddressErrorDisplayed(_analyticsFlow)));
    }
}

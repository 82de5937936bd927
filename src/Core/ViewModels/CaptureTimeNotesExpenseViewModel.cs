/*
 * Drives a form that records one hours, quantity or expense entry against a claim, either as a new
 * entry or as an edit of a stored one. A caller picks the mode through one of the two Prepare
 * overloads. Each sets the code to preselect, and for an edit also the stored entry and the
 * selected claim, then runs Initialize. Initialize loads the work codes, fills the form and may
 * lock the picker, date or value. Changing the selected code rewrites the description prefix, the
 * Validate methods named in the attributes check the inputs, and OnSubmitAsync sends a new entry
 * or the changed stored one, treating a blank reply as success.
 */
using MenuItem = Lightning.MAUI.Core.Helpers.MenuItem;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Framework.DataProvider;
using Lightning.MAUI.Core.Framework.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using TneEntry = Lightning.MAUI.Core.Services.Models.TimeNotesExpenses.TneEntry;
using WorkCode = Lightning.MAUI.Core.Services.Models.TimeNotesExpenses.WorkCode;

namespace Lightning.MAUI.Core.ViewModels
{
    public class CaptureTimeNotesExpenseViewModel : BaseClaimDetailsPageViewModel
    {
        /// <summary>
        /// Supplies LocalNow, used both as the default date for new entries and as the limit in the
        /// future-date check.
        /// </summary>
        protected ITimeProvider TimeProvider;
        protected ITneEntryService TneEntryService;
        protected IWorkCodeService WorkCodeService;
        private AsyncRelayCommand _cancelCommand;
        private string _entryDescription;
        private string _entryDescriptionInlineError;
        private decimal? _entryValue;
        private string _entryValueInlineError;
        /// <summary>
        /// Code string of the work code to preselect. It stays null when Prepare gets
        /// ActivityCode.Unset, and for an edit it holds the stored entry's work code.
        /// </summary>
        private string _preSelectedActivityCode;
        private WorkCode _selectedActivityCode;
        private string _selectedActivityCodeInlineError;
        private DateTime _transactionDate;
        private string _transactionDateInlineError;
        /// <summary>
        /// Non-null only after Prepare(Guid) and marks edit mode. In that mode Initialize fills the
        /// form from it, SelectedActivityCodeChanged adds no prefix, OnSubmitAsync updates this
        /// object, and ViewDestroy clears the selected claim.
        /// </summary>
        private TneEntry _tneEntry;
        /// <summary>
        /// Starts true; Initialize sets it false when the preselected code is outside the
        /// selectable set.
        /// </summary>
        private bool _canChangeActivityCode = true;



        public override string PageName => AppResources.TNECapturePageTitle;
        /// <summary>
        /// A new empty collection on each read, so the page offers no menu options.
        /// </summary>
        public override ObservableCollection<MenuItem> MenuOptions => new ObservableCollection<MenuItem>() { };
        /// <summary>
        /// Rebuilt on each read with the single call-insured item.
        /// </summary>
        public override ObservableCollection<MenuItem> ClaimHeaderOptions => new ObservableCollection<MenuItem>() { _MenuItemFactory.CallInsuredMenuItem };
        /// <summary>
        /// Without a connection, submission is allowed only when the offline setting is on.
        /// </summary>
        public override bool CanSubmit => AppSettings.EnableTneOffline || Connected;

        public CaptureTimeNotesExpenseViewModel(ITimeProvider timeProvider, ITneEntryService tneEntryService, IWorkCodeService workCodeService)
        {
            TimeProvider = timeProvider;
            TneEntryService = tneEntryService;
            WorkCodeService = workCodeService;
        }

        #region Commands

        /// <summary>
        /// Created on first read and then cached, so bindings always get the same instance.
        /// </summary>
        public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(Cancel));

        #endregion

        #region Binding Properties

        public bool CanChangeActivityCode
        {
            get => _canChangeActivityCode;
            set => SetProperty(ref _canChangeActivityCode, value);
        }


        /// <summary>
        /// Every loaded work code, searched by Code to find the preselected one;
        /// SelectableActivityCodes holds only those the user may pick.
        /// </summary>
        public ObservableCollection<WorkCode> ActivityCodes { get; } = new ObservableCollection<WorkCode>();
        public ObservableCollection<WorkCode> SelectableActivityCodes { get; } = new ObservableCollection<WorkCode>();

        [RequiredValidator(Message = "Validation_ActivityRequired", OutputProperty = nameof(SelectedActivityCodeInlineError), CascadeOnFailure = false, Order = 1)]
        public WorkCode SelectedActivityCode
        {
            get => _selectedActivityCode;
            set
            {
                // The hook runs before SetProperty so that the field still holds the old code,
                // whose description prefix can then be stripped from EntryDescription.
                SelectedActivityCodeChanged(_selectedActivityCode, value);
                SetProperty(ref _selectedActivityCode, value);
            }
        }

        public string SelectedActivityCodeInlineError
        {
            get => _selectedActivityCodeInlineError;
            set => SetProperty(ref _selectedActivityCodeInlineError, value);
        }

        [FunctionValidator(nameof(ValidateTransactionDate), Message = "Validation_DateMustNotInTheFuture", OutputProperty = nameof(TransactionDateInlineError), Order = 2)]
        public DateTime TransactionDate
        {
            get => _transactionDate;
            set => SetProperty(ref _transactionDate, value);
        }

        public string TransactionDateInlineError
        {
            get => _transactionDateInlineError;
            set => SetProperty(ref _transactionDateInlineError, value);
        }

        private bool _entryValueEnabled = true;
        /// <summary>
        /// Set false when the value is copied from the claim's gross initial estimate.
        /// </summary>
        public bool EntryValueEnabled
        {
            get => _entryValueEnabled;
            set => SetProperty(ref _entryValueEnabled, value);
        }

        /// <summary>
        /// Set false when the date is copied from the claim's last gross initial estimate update.
        /// </summary>
        private bool _transactionDateEnabled = true;
        public bool TransactionDateEnabled
        {
            get => _transactionDateEnabled;
            set => SetProperty(ref _transactionDateEnabled, value);
        }

        /// <summary>
        /// Has no Message because ValidateEntryValue returns the message text itself, or an empty
        /// string when the value is valid.
        /// </summary>
        [FunctionValidator(nameof(ValidateEntryValue), OutputProperty = nameof(EntryValueInlineError), Order = 3)]
        public decimal? EntryValue
        {
            get => _entryValue;
            set => SetProperty(ref _entryValue, value);
        }

        public string EntryValueInlineError
        {
            get => _entryValueInlineError;
            set => SetProperty(ref _entryValueInlineError, value);
        }

        [FunctionValidator(nameof(ValidateDescription), Message = "Validation_DescriptionRequired", OutputProperty = nameof(EntryDescriptionInlineError), Order = 4)]
        public string EntryDescription
        {
            get => _entryDescription;
            set => SetProperty(ref _entryDescription, value);
        }

        public string EntryDescriptionInlineError
        {
            get => _entryDescriptionInlineError;
            set => SetProperty(ref _entryDescriptionInlineError, value);
        }
        
        public override bool TopInfoMessageVisible => TopInfoMessageType != TopInfoMessageType.Empty;

        #endregion

        #region Lifecycle Events

        public void Prepare(ActivityCode activityCode)
        {
            if(activityCode != ActivityCode.Unset)
            {
                // The enum's integer value as a plain decimal string (an int of 7 gives "7"),
                // which Initialize compares against WorkCode.Code.
                _preSelectedActivityCode = ((int)activityCode).ToString("D");
            }
            Initialize();
        }

        public async void Prepare(Guid tneEntryId)
        {
            // The stored entry's work code becomes the preselection, and its claim, found by
            // ClaimUniqueId, becomes the selected claim; the first match is used.
            _tneEntry = await TneEntryService.GetByIdAsync(tneEntryId);
            _preSelectedActivityCode = _tneEntry.WorkCode;

            ClaimsService.SelectedClaim = (await ClaimsService.GetClaimsWhereAsync(x => x.ClaimUniqueID == _tneEntry.ClaimUniqueId, false)).Payload.FirstOrDefault();

            // When no claim matches, the error is logged and initialisation still goes ahead.
            if (ClaimsService.SelectedClaim == null)
            {
                _Log.LogError("Unable to locate claim for {@TneEntry}", _tneEntry);
            }
            Initialize();
        }

        #endregion

        #region Lifecycle Methods 

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // Only edit mode replaced the selected claim in Prepare(Guid), so only then is it
            // cleared when the view is destroyed.
            if (_tneEntry != null)
            {
                ClaimsService.SelectedClaim = null;
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            try
            {
                // The loading dialog is hidden in the finally block even if loading throws.
                await DialogService.ShowLoadingAsync();
                List<WorkCode> activityCodes = null;

                var codes = await WorkCodeService.GetForActiveClaimAsync(_preSelectedActivityCode);
                activityCodes = codes.ToList();

                // Every integer value of ActivityCode. Work codes whose numeric Id is one of these
                // are listed but not offered for free selection.
                var nonSelectableCodes = Enum.GetValues(typeof(ActivityCode)).Cast<int>().ToList();
                // Codes already in ActivityCodes, matched by Id, are skipped, so a repeated
                // Initialize adds no duplicates. A code whose Id is not an integer is never
                // selectable.
                activityCodes.FindAll(workCode => !ActivityCodes.Any(code => code.Id == workCode.Id)).ForEach(workCode =>
                {
                    ActivityCodes.Add(workCode);
                    if (int.TryParse(workCode.Id, out var code) && !nonSelectableCodes.Contains(code))
                    {
                        SelectableActivityCodes.Add(workCode);
                    }
                });

                // The description is set here, before the code is selected below. In edit mode
                // SelectedActivityCodeChanged then only trims it, because there is no old code to
                // strip and no prefix is added.
                if (_tneEntry != null)
                {
                    // LocalDateTime converts the stored offset time to device-local time.
                    TransactionDate = _tneEntry.TransactionDate.LocalDateTime;
                    EntryValue = _tneEntry.EntryValue;
                    EntryDescription = _tneEntry.Description;
                }
                else
                {
                    // New entries default to the current local time.
                    TransactionDate = TimeProvider.LocalNow;
                    var workCode = int.Parse("1" + _preSelectedActivityCode);
                }

                // The lookup matches by Code, while the loop above matches by Id.
                var preSelectedActivityCode = ActivityCodes.FirstOrDefault(x => x.Code == _preSelectedActivityCode);

                if (preSelectedActivityCode != null)
                {
                    // A preselected code outside the selectable set becomes the only choice and
                    // the picker is locked; a repeated Initialize leaves it locked.
                    if (!SelectableActivityCodes.Contains(preSelectedActivityCode))
                    {
                        SelectableActivityCodes.Clear();
                        SelectableActivityCodes.Add(preSelectedActivityCode);
                        CanChangeActivityCode = false;
                    }
                  

                    // For a new entry this triggers SelectedActivityCodeChanged, which writes the
                    // code's description at the start of the still-empty description.
                    SelectedActivityCode = preSelectedActivityCode;


                    // For the gross initial estimate code, the date and the value come from the
                    // selected claim and their inputs are locked. Each stays editable when the
                    // claim has no value for it, and the claim's date overrides the date set
                    // above.
                    if (preSelectedActivityCode.Code == ActivityCode.GrossInitialEstimate.ToString("D"))
                    {
                        if (ClaimsService.SelectedClaim.LastGIEUpdatedDate != null)
                        {
                            TransactionDate = ClaimsService.SelectedClaim.LastGIEUpdatedDate.Value;
                            TransactionDateEnabled = false;
                        }

                        if (ClaimsService.SelectedClaim.GrossInitialEstimate != null)
                        {
                          
                            EntryValue = ClaimsService.SelectedClaim.GrossInitialEstimate;
                            EntryValueEnabled = false;
                        }
                    }
                }
            }
            finally
            {
                await DialogService.HideLoadingAsync();
            }
        } 
        #endregion

        #region Validation Methods

        public bool ValidateTransactionDate()
        {
            // Fails only when TransactionDate is later than LocalNow, so an entry dated now
            // passes.
            return !TransactionDate.IsAfter(TimeProvider.LocalNow);
        }

        /// <summary>
        /// Bounds are inclusive. For example, with MinimumValue 0 and MaximumValue 24, a value of
        /// 24 passes, while 25 returns the less-than-or-equal message with 24. With no code
        /// selected this check passes, so only the activity-required rule reports that case.
        /// </summary>
        public string ValidateEntryValue()
        {
            if (SelectedActivityCode == null)
            {
                return string.Empty;
            }

            if (EntryValue == null)
            {
                return string.Format(AppResources.Validation_EntryValueRequired, GetEntryTitle());
            }

            if (EntryValue < SelectedActivityCode.MinimumValue)
            {
                return string.Format(AppResources.Validation_ValueMustBeGreaterOrEqualTo, SelectedActivityCode.MinimumValue);
            }

            if (EntryValue > SelectedActivityCode.MaximumValue)
            {
                return string.Format(AppResources.Validation_ValueMustBeLessThanOrEqualTo, SelectedActivityCode.MaximumValue);
            }

            return VerifyEntryPrecision();
        }

        public bool ValidateDescription()
        {
            // A description that is only the code's own text fails, because
            // SelectedActivityCodeChanged inserts that text automatically. With code text "Site
            // visit", "Site visit " fails but "Site visit roof" passes. Codes without the flag, or
            // no code at all, always pass.
            if (SelectedActivityCode?.IsDescriptionRequired == true)
            {
                return !string.IsNullOrWhiteSpace(EntryDescription) && EntryDescription.Trim() != SelectedActivityCode.Description.Trim();
            }

            return true;
        }

        #endregion

        #region Private Methods

        private void SelectedActivityCodeChanged(WorkCode oldWorkCode, WorkCode newWorkCode)
        {
            // Keeps the selected code's description as the prefix of EntryDescription. Example:
            // old "Travel", new "Meeting" and text "Travel to site" give "to site" after
            // stripping, then "Meeting to site". Equal codes return at once, leaving the text
            // untouched.
            if (oldWorkCode == newWorkCode)
            {
                return;
            }

            var description = EntryDescription?.Trim() ?? string.Empty;
            if (oldWorkCode != null)
            {
                var oldDescription = oldWorkCode.Description.Trim();
                // Stripping uses an invariant-culture comparison, while the check before adding
                // uses an ordinal one.
                if (description.StartsWith(oldDescription, StringComparison.InvariantCulture))
                {
                    description = description[oldDescription.Length..].TrimStart();
                }
            }

            if (newWorkCode != null)
            {
                var newDescription = newWorkCode.Description.Trim();
                // In edit mode the old prefix is still removed, but no new one is added.
                if (_tneEntry == null && !description.StartsWith(newDescription, StringComparison.Ordinal))
                {
                    // With an empty remainder the result keeps a trailing space, as in "Meeting ";
                    // TrimStart only removes the joining space when the new code's description is
                    // empty. Submission trims the text.
                    description = (newDescription + ' ' + description).TrimStart();
                }
            }

            EntryDescription = description;
        }

        protected override async Task OnSubmitAsync()
        {
            // The service reply is treated as an error message. A blank reply means saved and
            // navigates back; anything else is shown in the alert in the finally block. An
            // exception goes to SendException, and because the reply is still blank then, no alert
            // follows.
            string savedRecordResponse = string.Empty;

            try
            {
                if (_tneEntry == null)
                {
                    // The value goes into at most one of amount, hours or quantity, chosen by the
                    // code's WorkCodeType; the other two are zero.
                    savedRecordResponse = await TneEntryService.SubmitTneEntryAsync(ClaimsService.SelectedClaim.ClaimUniqueID, EntryDescription?.Trim(), GetAmount(), GetHours(), GetQuantity(), TransactionDate, SelectedActivityCode.Code);
                }
                else
                {
                    // In edit mode the work code is updated from the selected activity.
                    _tneEntry.WorkCode = SelectedActivityCode.Code;
                    // The stored entry is changed in place before the call, so it keeps the new
                    // values even if the submit fails.
                    _tneEntry.TransactionDate = TransactionDate;
                    _tneEntry.Amount = GetAmount();
                    _tneEntry.Hours = GetHours();
                    _tneEntry.Quantity = GetQuantity();
                    _tneEntry.Description = EntryDescription?.Trim();

                    savedRecordResponse = await TneEntryService.SubmitTneEntryAsync(_tneEntry);
                }

                if (string.IsNullOrWhiteSpace(savedRecordResponse))
                {
                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception exception)
            {
                SendException(exception, nameof(OnSubmitAsync));
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(savedRecordResponse))
                {
                    await DialogService.AlertAsync(savedRecordResponse, AppResources.Error, AppResources.Ok);
                }
            }
        }

        private async Task Cancel()
        {
            await NavigationService.GoBackAsync();
        }

        private string GetEntryTitle()
        {
            // Names the value in the required-value message; it is empty for a null code or any
            // other type.
            return SelectedActivityCode?.WorkCodeType switch
            {
                WorkCodeType.Hours => AppResources.HrsTitle,
                WorkCodeType.Quantity => AppResources.QtyTitle,
                WorkCodeType.Expense => AppResources.AmountTitle,
                _ => string.Empty,
            };
        }

        private string VerifyEntryPrecision()
        {
            // Hours allow one decimal place, quantities none, and every type is capped at two. So
            // 1.25 hours fails with 1, a quantity of 3.5 fails, and an expense of 10.123 fails
            // with 2. Hours and quantities that pass their own check never reach the cap.
            switch (SelectedActivityCode.WorkCodeType)
            {
                case WorkCodeType.Hours:
                    if (EntryValue.GetPrecision() > 1)
                    {
                        return string.Format(AppResources.Validation_ValueDecimalPrecisionExceeded, 1);
                    }
                    break;

                case WorkCodeType.Quantity:
                    if (EntryValue.GetPrecision() != 0)
                    {
                        return AppResources.Validation_ValueNotDecimal;
                    }
                    break;
            }

            if (EntryValue.GetPrecision() > 2)
            {
                return string.Format(AppResources.Validation_ValueDecimalPrecisionExceeded, 2);
            }

            return string.Empty;
        }

        private decimal GetQuantity()
        {
            // Returns EntryValue only for Quantity codes and 0 otherwise; a null value also counts
            // as 0.
            if (SelectedActivityCode?.WorkCodeType != WorkCodeType.Quantity)
            {
                return 0;
            }

            return EntryValue ?? 0;
        }

        private decimal GetHours()
        {
            // Returns EntryValue only for Hours codes and 0 otherwise; a null value also counts as
            // 0.
            if (SelectedActivityCode?.WorkCodeType != WorkCodeType.Hours)
            {
                return 0;
            }
            
            return EntryValue ?? 0;
        }

        private decimal GetAmount()
        {
            // Returns EntryValue only for Expense codes and 0 otherwise; a null value also counts
            // as 0.
            if (SelectedActivityCode?.WorkCodeType != WorkCodeType.Expense)
            {
                return 0;
            }

            return EntryValue ?? 0;
        }

        #endregion
    }
}

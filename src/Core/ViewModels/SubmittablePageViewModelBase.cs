/*
 * Base class for pages with a submit action. SubmitCommand resets every string property ending in
 * "InlineError", shows the loading dialog, and validates all properties through ValidationService.
 * It calls the overridable OnSubmitAsync only if CanSubmit still holds; otherwise it alerts that
 * connectivity is required. CanSubmit defaults to Connected. Raising CanSubmit through
 * OnPropertyChangedUpdateSubmitStatus refreshes the command's can-execute state after a short
 * delay via MauiThreadDispatcher. Initialize, ViewAppeared and connectivity changes each re-raise
 * it. The last two also reset the alert bar and show LostConnection when offline.
 */
using System.Reflection;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Enums;
#nullable enable

using Lightning.MAUI.Core.Infrastructure.Mvvm;

namespace Lightning.MAUI.Core.ViewModels;

public abstract class SubmittablePageViewModelBase : BasePageViewModel, ISubmittableViewModel, INotifyUserViewModel
{
  private const string INLINE_ERROR_PROPERTY_SUFFIX = "InlineError";
  private TopInfoMessageType _topInfoMessageType;
  private AsyncRelayCommand? _submitCommand;

  protected SubmittablePageViewModelBase()
  {
    // Inline-error keys go through TranslateInlineError, so a key with no resource text is shown
    // as the key itself.
    ValidationService.Translate = TranslateInlineError;
    ValidationService.EvaluateAll = false;
  }

  public TopInfoMessageType TopInfoMessageType
  {
    get => _topInfoMessageType;
    set
    {
      if (SetProperty(ref _topInfoMessageType, value))
      {
        // The notification names TopInfoMessageVisible rather than CanSubmit, so no command
        // refresh is scheduled here.
        OnPropertyChangedUpdateSubmitStatus(nameof(TopInfoMessageVisible));
      }
    }
  }

  public virtual bool TopInfoMessageVisible => true;

  public virtual bool CanSubmit => Connected;

  public AsyncRelayCommand SubmitCommand => _submitCommand ??= new AsyncRelayCommand(async () =>
  {
    await Task.Run(() => SubmitAsync());
  }, CanSubmitInternal);

  protected virtual Task OnSubmitAsync() => Task.CompletedTask;

  protected void OnPropertyChangedUpdateSubmitStatus(string whichProperty = "")
  {
    base.OnPropertyChanged(whichProperty);

    // Only a CanSubmit notification schedules the refresh. The task is discarded so the caller
    // does not wait out the 100 ms delay.
    if (whichProperty == nameof(CanSubmit))
      _ = UpdateSubmitCommandStatusTask().Invoke();
  }

  protected async Task OnPropertyChangedUpdateSubmitStatusAsync(string whichProperty = "")
  {
    base.OnPropertyChanged(whichProperty);

    if (whichProperty == nameof(CanSubmit))
      await UpdateSubmitCommandStatusTask().Invoke();
  }

  private Func<Task> UpdateSubmitCommandStatusTask() => async () =>
  {
    await Task.Delay(TimeSpan.FromMilliseconds(100));

    await MauiThreadDispatcher.DispatchAsync(() =>
      SubmitCommand.NotifyCanExecuteChanged());
  };

  protected void RefreshAlertBar()
  {
    ClearAlertBar();

    if (!Connected)
      TopInfoMessageType = TopInfoMessageType.LostConnection;
  }

  protected void ClearInlineErrors()
  {
    // Uses reflection on the runtime type, so string properties that subclasses declare with this
    // suffix are also reset to empty.
    var inlineErrorProperties = GetType().GetRuntimeProperties()
      .Where(m => m.Name.EndsWith(INLINE_ERROR_PROPERTY_SUFFIX, StringComparison.InvariantCulture) &&
                  m.PropertyType == typeof(string));

    foreach (var property in inlineErrorProperties)
      property.SetValue(this, string.Empty);
  }

  public override async Task Initialize()
  {
    await OnPropertyChangedUpdateSubmitStatusAsync(nameof(CanSubmit));
    await base.Initialize();
  }

  public override void ViewAppeared()
  {
    base.ViewAppeared();
    OnPropertyChangedUpdateSubmitStatus(nameof(CanSubmit));
    RefreshAlertBar();
  }

  protected override void OnConnectivityChanged()
  {
    base.OnConnectivityChanged();
    OnPropertyChangedUpdateSubmitStatus(nameof(CanSubmit));
    RefreshAlertBar();
  }

  protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
  {
    var hasChanged = base.SetProperty(ref storage, value, propertyName);

    // Each changed property is validated on its own. Assigning an equal value skips validation.
    if (hasChanged)
      ValidationService?.Validate(this, propertyName!);

    return hasChanged;
  }

  private bool CanSubmitInternal() => CanSubmit;

  private async Task SubmitAsync()
  {
    using var _ = _Log.LogInOut(null, null, nameof(SubmitAsync));

    try
    {
      ClearInlineErrors();

      await DialogService.ShowLoadingAsync();

      if (ValidationService.ValidateAll(this))
      {
        // Checked again after validation because connectivity can change between enabling the
        // command and running it.
        if (CanSubmitInternal())
          await OnSubmitAsync();
        else
          await DialogService.AlertAsync(AppResources.Validation_ConnectivityRequired, string.Empty, AppResources.Ok);
      }

    }
    finally
    {
      // Hides the loading dialog even if validation or OnSubmitAsync throws.
      await DialogService.HideLoadingAsync();
    }
  }

  private string TranslateInlineError(string name)
  {
    // Returns the resource text for the key, or the key itself when the lookup gives null or
    // empty.
    var value = AppResources.ResourceManager.GetString(name);
    if (!string.IsNullOrEmpty(value))
      return value;

    return name;
  }

  private void ClearAlertBar()
  {
    TopInfoMessageType = TopInfoMessageType.Empty;
  }
}

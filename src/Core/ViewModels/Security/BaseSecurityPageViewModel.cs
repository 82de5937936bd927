/*
 * Shared base for the security pages: it resolves the authentication and user services from
 * ServiceProvider and holds an InlineError property that validators and handlers write messages
 * to. Variants add a typed Prepare hook or a completion source that a result page settles.
 */
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.DependencyInjection;

namespace Lightning.MAUI.Core.ViewModels.Security;

public abstract class BaseSecurityPageViewModel : SubmittablePageViewModelBase
{
    #region Fields
    string _InlineError;
    #endregion

    #region Properties
    protected IAuthenticationService AuthService => ServiceProviderServiceExtensions.GetService<IAuthenticationService>(ServiceProvider);
    protected IUserService UserService => ServiceProviderServiceExtensions.GetService<IUserService>(ServiceProvider);

    public string InlineError 
    {
        get => _InlineError; 
        set => SetProperty(ref _InlineError, value);
    }
    #endregion
}
public abstract class BaseSecurityPageViewModel<TParameter> : BaseSecurityPageViewModel
{
    public abstract void Prepare(TParameter parameter);
}

public abstract class BaseSecurityPageViewModelResult<TResult> : BaseSecurityPageViewModel
{
    public TaskCompletionSource<object> CloseCompletionSource { get; set; }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        if (viewFinishing)
        {
            // When the view is finishing, a still-pending CloseCompletionSource is cancelled, so
            // whoever awaits its task sees a cancellation instead of a task that stays open.
            if(CloseCompletionSource != null && (!CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted))
                CloseCompletionSource?.TrySetCanceled();
        }
        base.ViewDestroy(viewFinishing);
    }
}

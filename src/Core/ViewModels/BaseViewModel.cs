using LocalizationResourceManager.Maui;
using MetroLog;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModel
    {
        public abstract void Prepare(TParameter parameter);

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A finishing view cancels a close result still pending, so awaiting callers get a
            // cancellation instead of waiting forever.
            if (viewFinishing && CloseCompletionSource is { Task: { IsCompleted: false } })
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class BaseViewModel<TParameter> : BaseViewModel
    {
        public abstract void Prepare(TParameter parameter);
    }
}

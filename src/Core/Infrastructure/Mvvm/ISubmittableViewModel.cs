/*
 * Pairs a CanSubmit flag with an asynchronous toolkit command for submitting.
 */
using CommunityToolkit.Mvvm.Input;

namespace Lightning.MAUI.Core.Infrastructure.Mvvm;

public interface ISubmittableViewModel
{
    bool CanSubmit { get; }

    AsyncRelayCommand SubmitCommand { get; }
}

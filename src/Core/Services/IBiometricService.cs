using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Model;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services;

/// <summary>
/// Biometric login contract that extends IResettable. It exposes hardware, enrolment and type
/// queries, user flags for login and setup prompts, and an enable switch. It also offers
/// authentication with cancellation, plus asynchronous validate and prompt flows that return bool.
/// </summary>
public interface IBiometricService : IResettable
{
    bool HasBiometricHardware { get; }

    bool HasBiometricEnrolled { get; }

    bool HasTouchID { get; }

    bool HasFaceID { get; }

    BiometricType BiometricType { get; }

    string FeatureName { get; }

    bool UserAskedForBiometricLogin { get; set; }

    bool UserAskedForBiometricSetup { get; set; }

    bool UserMustFinishBiometricSetup { get; }

    bool BiometricEnabled { get; set; }

    bool AuthenticatingInProgress { get; }

    /// <summary>
    /// Authenticate returns a BiometricResult, while the validate and prompt flows return bool.
    /// </summary>
    Task<BiometricResult> Authenticate();

    void CancelAuthentication();

    Task<bool> ValidateBiometricLoginFlow();

    Task<bool> ValidateBiometricFirstTimeSetupFlow();

    Task<bool> ValidateBiometricEnableFlow();

    Task<bool> PromptToUseBiometric();

    Task<bool> PromptToSetupBiometric();
}

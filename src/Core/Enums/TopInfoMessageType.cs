namespace Lightning.MAUI.Core.Enums
{
    /// <summary>
    /// Contains all types of messages that the user might see on the TopInfoMessageBar.
    /// </summary>
    public enum TopInfoMessageType
    {
        /// <summary>
        /// Empty is 0, so default(TopInfoMessageType) leaves the bar blank.
        /// </summary>
        Empty, // blank
        RecoveryEmailSent, // after successful recovery request, this message is shown
        CredentialsNotValid, // if login is wrong / JWT token is expired, this message is shown             
        CurrentPasswordInvalid, // if specified current password is invalid
        NewPasswordNotValid, // if specified new password is invalid
        PasswordConfirmationNotMatch, // if new password and confirm passwords don't match (on UI)
        CurrentAndNewPasswordTheSame, // if specified current password is the same as entered new password
        LostConnection, // if we can't connect to the network
        PasswordChanged, // if user changed his password successfully
        RenewValidationCode, // if user entered valid validation code, but expired one
        /// <summary>
        /// Declared in countdown order: three, two, then one failed attempt left before a lock.
        /// </summary>
        Lock3AttemptsLeft,
        Lock2AttemptsLeft, // when users password is 2 fails from reaching a lock
        Lock1AttemptsLeft,
        LockUserLock, // when user is locked
        LockUserSoftLock, // not used
        LockUserDeactivated, // when the user is not active
        LockDeviceSoftLock, // not used
        LockDeviceHardLock // once user passes LockUserLock they are warned then shown only this type with the next invalid login
    }
}

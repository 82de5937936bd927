/*
 * Account states of a user; zero, the default, is Unknown.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum UserStatus
{
	Unknown,
	New,
	AcceptTermsAndConditions,
	Active,
	ForgotPassword,
	ResetPassword,
	Locked,
	SoftLocked,
	HardLocked,
	Deactivated
}

/*
 * Lifecycle states of a device; zero, the default, is Unknown.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum DeviceStatus
{
	Unknown,
	New,
	Active,
	SoftLocked,
	HardLocked,
	RenewAuthCode,
}

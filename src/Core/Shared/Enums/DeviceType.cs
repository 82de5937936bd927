/*
 * Push channel of a device, FCM or APNs; zero, the default, is Fcm.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum DeviceType
{
	Fcm,
	Apns,
}

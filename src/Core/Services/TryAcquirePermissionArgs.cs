/*
 * Holds the settings for one permission request over a MAUI permission type. These are the dialog
 * texts for asking and for sending the user to settings, plus an analytics category, action and
 * label for each stage of the flow. Every string starts as null despite its non-nullable type, so
 * callers must set each one they rely on.
 */
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Lightning.MAUI.Core.Services;

public sealed class TryAcquirePermissionArgs<TPermission>
	where TPermission : BasePermission
{
	/// <summary>
	/// Exposes the generic argument as a runtime Type, so code holding these arguments can identify
	/// the permission without knowing the type parameter.
	/// </summary>
	public Type PermissionType => typeof(TPermission);

	public string AskPermissionsMessage { get; set; } = default!;
	public string AskPermissionsHeader { get; set; } = default!;

	/// <summary>
	/// Each stage has its own category, action and label triple, and the property prefix names the
	/// stage.
	/// </summary>
	public string AnalyticsPreAskPermissionsCategory { get; set; } = default!;
	public string AnalyticsPreAskPermissionsAction { get; set; } = default!;
	public string AnalyticsPreAskPermissionsLabel { get; set; } = default!;
	
	public string AnalyticsAskPermissionsCategory { get; set; } = default!;
	public string AnalyticsAskPermissionsAction { get; set; } = default!;
	public string AnalyticsAskPermissionsLabel { get; set; } = default!;

	public string AnalyticsAskPermissionsCancelledCategory { get; set; } = default!;
	public string AnalyticsAskPermissionsCancelledAction { get; set; } = default!;
	public string AnalyticsAskPermissionsCancelledLabel { get; set; } = default!;
	
	public string AnalyticsPermissionsGrantedCategory { get; set; } = default!;
	public string AnalyticsPermissionsGrantedAction { get; set; } = default!;
	public string AnalyticsPermissionsGrantedLabel { get; set; } = default!;

	public string AnalyticsPermissionsDeniedCategory { get; set; } = default!;
	public string AnalyticsPermissionsDeniedAction { get; set; } = default!;
	public string AnalyticsPermissionsDeniedLabel { get; set; } = default!;
	
	/// <summary>
	/// Header and message pair for the prompt about settings, set separately from the ask texts
	/// above.
	/// </summary>
	public string GoToSettingsMessage { get; set; } = default!;
	public string GoToSettingsHeader { get; set; } = default!;


	public string AnalyticsSettingsCategory { get; set; } = default!;
	public string AnalyticsSettingsAction { get; set; } = default!;
	public string AnalyticsSettingsLabel { get; set; } = default!;
	public string AnalyticsSettingsCancelledCategory { get; set; } = default!;
	public string AnalyticsSettingsCancelledAction { get; set; } = default!;
	public string AnalyticsSettingsCancelledLabel { get; set; } = default!;
}

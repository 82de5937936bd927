/*
 * Names the screens a claim header can be configured for.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using Lightning.MAUI.Core.Model;

namespace Lightning.MAUI.UI.Components;

public enum ClaimHeaderConfiguration
{
	ClaimsDetailPage,
	FieldReport,
	ClaimGallery,
	ClaimGalleryRejectedReport,
	TimeNotesAndExpenses,
	ContentsReport,
	HoverReport
}

// Stand-in for CommunityToolkit.Maui.Core.Platform.KeyboardExtensions.
namespace CommunityToolkit.Maui.Core.Platform;

/// <summary>
/// Soft keyboard helpers for text inputs.
/// </summary>
public static class KeyboardExtensions
{
	/// <summary>
	/// Hides the soft keyboard of the input through MAUI's own soft input call; true when it was hidden.
	/// </summary>
	public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token)
	{
		token.ThrowIfCancellationRequested();
		return targetView.HideSoftInputAsync(token);
	}
}

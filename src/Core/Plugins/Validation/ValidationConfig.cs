using Lightning.MAUI.Core.Plugins.Configuration;

namespace Lightning.MAUI.Core.Plugins.Validation
{
	/// <summary>
	/// CreateHash starts as null, so nothing here hashes objects until a callback is assigned.
	/// </summary>
	public class ValidationConfig : ILightningMauiPluginConfiguration, IValidationConfig
    {
		#region Properties

		/// <summary>
		/// Delegate to create the hash that defines the original state of an object for the purposes of tracking dirty objects.
		/// To use, set this property to your custom implementation of the CreateHash method.
		/// </summary>
		public CreateHashCallback CreateHash { get; set; } = null;
		#endregion
	}
}

namespace Lightning.MAUI.Core.Enums
{
	/// <summary>
	/// Values are explicit; Server = 0 is what default(SourceOfTruth) yields.
	/// </summary>
	public enum SourceOfTruth
	{
		Server = 0, // Server is default source of truth
		Mobile = 1
	}
}

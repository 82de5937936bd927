namespace Lightning.MAUI.Core.Services.Models.Reporting;

/// <summary>
/// Marks a contents report.
/// </summary>
public interface IContentsReport
{
}

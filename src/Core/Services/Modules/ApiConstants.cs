/*
 * Holds name strings for the claim and inspection services and the QuanoVel controller.
 */
namespace Lightning.MAUI.Core.Services.Modules;

public static class ApiConstants
{
	public const string CLAIM_SERVICE_NAME = "claim";
    public const string INSPECTION_SERVICE_NAME = "inspection";
    public const string QUANOVEL_CONTROLLER_NAME = "QuanoVel";
}

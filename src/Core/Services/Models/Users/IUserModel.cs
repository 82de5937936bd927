namespace Lightning.MAUI.Core.Services.Models.Users;

/// <summary>
/// Marks the locally stored user model.
/// </summary>
public interface IUserModel
	: ISharedModel<Guid>
{
}

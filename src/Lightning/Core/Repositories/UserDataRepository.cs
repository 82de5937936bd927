/*
 * Provides storage access for User records via the generic repository base.
 */
using Lightning.MAUI.Core.Services.Models.Users;

namespace Lightning.Core.Repositories;

public class UserDataRepository : RepositoryBase<User> {}

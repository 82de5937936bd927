/*
 * User stored in SQLite by Guid Id; assigning a different Role string also refreshes RoleCode, the
 * parsed UserTypes value.
 */
using Lightning.MAUI.Core.Services.Extensions;
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;
using SQLite;

namespace Lightning.MAUI.Core.Services.Models.Users;

public sealed class User : Shared.Models.Users.User, IUserModel
{
    public override string Role
    {
        get => base.Role;
        set
        {
            if (base.Role != value)
            {
                base.Role = value;
                RoleCode = base.Role.ToEnumValue<UserTypes>();
            }
        }
    }

    /// <summary>
    /// Derived from Role only and neither stored nor serialized, so it is rebuilt whenever Role
    /// receives a different value.
    /// </summary>
    [JsonIgnore]
    [IgnoreAttribute]
    public UserTypes RoleCode { get; private set; }

    /// <summary>
    /// Kept only in memory: it is neither a table column nor part of JSON.
    /// </summary>
    [JsonIgnore]
    [IgnoreAttribute]
    public bool Authenticated { get; set; }

    [PrimaryKey]
    public override Guid Id { get; set; }
}

/*
 * Notification template record, keyed in SQLite by its nullable Guid Id.
 */
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Notifications;

public class Template : Shared.Models.Notifications.Template
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}

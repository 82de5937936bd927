/*
 * Notification topic record whose nullable Guid Id is the SQLite key.
 */
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Notifications;

public class Topic : Shared.Models.Notifications.Topic
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}

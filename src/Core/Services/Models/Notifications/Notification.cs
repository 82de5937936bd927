/*
 * Notification model whose nullable Guid Id is the SQLite primary key.
 */
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Notifications;

public class Notification : Shared.Models.Notifications.Notification
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}

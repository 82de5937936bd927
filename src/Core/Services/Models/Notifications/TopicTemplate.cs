/*
 * Topic-template record kept in SQLite under its nullable Guid Id.
 */
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Notifications;

public class TopicTemplate : Shared.Models.Notifications.TopicTemplate
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}

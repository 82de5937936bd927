/*
 * Template handler record stored in SQLite, keyed by nullable Guid Id.
 */
using SQLite;
using System;

namespace Lightning.MAUI.Core.Services.Models.Notifications;

public class TemplateHandler : Shared.Models.Notifications.TemplateHandler
{
    [PrimaryKey]
    public override Guid? Id { get; set; }
}

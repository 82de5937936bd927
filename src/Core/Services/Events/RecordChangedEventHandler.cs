using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;

namespace Lightning.MAUI.Core.Services.Events;

/// <summary>
/// Represents a method that handles the <see cref="RecordChangedEventArgs{TModel}"/>.
/// </summary>
public delegate void RecordChangedEventHandler(object sender, RecordChangedEventArgs<TneEntry> eventArgs);

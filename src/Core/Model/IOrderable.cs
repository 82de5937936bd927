/*
 * Reorder contract: ChangeOrdinal takes the old and new indexes, and OrderChanged tells
 * subscribers.
 */
using System;

namespace Lightning.MAUI.Core.Model;

public interface IOrderable
{
    event EventHandler OrderChanged;

    void ChangeOrdinal(int oldIndex, int newIndex);
}

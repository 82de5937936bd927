/*
 * Plain model for a form item: identity and order are fixed at construction, while the name stays
 * editable.
 */
using System;

namespace Lightning.MAUI.Core.Model
{
    public sealed class AddableFormItem
    {
        public readonly Guid Id;
        public readonly int Order;

        public AddableFormItem(Guid id, int order)
        {
            Id = id;
            Order = order;
        }

        public string Name { get; set; }
    }
}

/*
 * One entry of the advanced selection popup (a group or page of an account): searched by name,
 * selected one by one or all at once.
 */
using System;

namespace MassPlanner.Domain.Interfaces
{
    public interface IAdvancedSelectionItem
    {
        string Name { get; }

        bool IsSelected { get; set; }

        event Action<bool> IsSelectedChanged;
    }
}

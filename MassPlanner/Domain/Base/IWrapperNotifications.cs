/*
 * Receiver of the selection changes of the wrappers it owns: a wrapped item (destination list,
 * account, group, page or wall) was selected or deselected, or the counts below it changed.
 */
namespace MassPlanner.Domain.Base
{
    public interface IWrapperNotifications
    {
        void ItemAdded(object source);

        void ItemRemoved(object source);

        void RefreshSubItems();
    }
}

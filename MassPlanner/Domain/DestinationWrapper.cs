/*
 * Wraps one group, page or wall with its own selection flag, which protobuf-net stores as tag 2
 * next to the destination. Changing IsSelected fires IsSelectedChanged and passes the destination
 * to Notifications, which is how account-level counts move. Notifications is not serialized, so a
 * deserialized wrapper reports to no one until it is assigned.
 */
using System;
using MassPlanner.Domain.Base;
using MassPlanner.Domain.Interfaces;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class DestinationWrapper<T> : DomainBase, IAdvancedSelectionItem where T : Destination
    {
        private bool _isSelected;
        [NonSerialized]
        private IWrapperNotifications _notificationsCache;

        public IWrapperNotifications Notifications
        {
            get { return _notificationsCache; }
            set
            {
                _notificationsCache = value;
                RaisePropertyChanged();
            }
        }

        public DestinationWrapper(T destination, IWrapperNotifications notificationsCache)
        {
            Notifications = notificationsCache;
            WrappedElement = destination;
        }

        [ProtoMember(1)]
        public T WrappedElement { get; set; }

        /// <summary>
        /// Leaves Notifications null, so selection changes here reach no counter.
        /// </summary>
        public DestinationWrapper(T page)
        {
            WrappedElement = page;
        }

        [field: NonSerialized]
        public event Action<bool> IsSelectedChanged;

        protected virtual void OnIsSelectedChanged(bool state)
        {
            Action<bool> handler = IsSelectedChanged;
            if (handler != null) handler(state);
        }

        public string Name
        {
            get { return WrappedElement.Name; }
        }
        public string Link
        {
            get { return WrappedElement.Link; }
        }

        [ProtoMember(2)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Returning on an unchanged value keeps counters from moving twice for the same
                // state.
                if (value == _isSelected) return;
                _isSelected = value;
                OnIsSelectedChanged(value);
                if (Notifications != null)
                {
                    if (value)
                    {
                        // Passes the destination, not the wrapper, so the receiver can dispatch on
                        // Group, Page or Wall.
                        Notifications.ItemAdded(WrappedElement);
                    }
                    else
                    {
                        Notifications.ItemRemoved(WrappedElement);
                    }
                }
                RaisePropertyChanged();
            }
        }
    }
}

/*
 * Wraps a DestinationList with a selection flag for a campaign. Setting IsSelected reports the
 * wrapped list to the IWrapperNotifications as added or removed. A handler on the list's
 * PropertyChanged asks for a sub-item refresh when TotalSelectedDestinations changes. The
 * constructor sets WrappedElement before subscribing, because the subscription reads it.
 */
using System;
using System.ComponentModel;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
	[Serializable]
	[ProtoContract]
	public class CampaignDestinationListtWrapper: DomainBase
	{
		private bool _isSelected;
		private DestinationList destinationList;

		public CampaignDestinationListtWrapper(DestinationList destinationList, IWrapperNotifications notifications)
		{
			WrappedElement = destinationList;
			Notifications = notifications;
			SetUpDestinationListMonitoring();

		}

		/// <summary>
		/// Only the list present at the time of this call is watched, and each call adds one more
		/// handler.
		/// </summary>
		public void SetUpDestinationListMonitoring()
		{
			WrappedElement.PropertyChanged += WrappedElement_PropertyChanged;
		}

		void WrappedElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TotalSelectedDestinations")
			{
				if (Notifications != null)
				{
					Notifications.RefreshSubItems();
				}
			}
		}

		// Simple wrapper around DestinationList to flag it as selected or not
		[ProtoMember(1)]
		public DestinationList WrappedElement
		{
			get { return destinationList; }
			set
			{
				destinationList = value;
				RaisePropertyChanged();
			}
		}

		private IWrapperNotifications _notifications;

        [ProtoMember(2)]
		public IWrapperNotifications Notifications
		{
			get { return _notifications; }
			set { _notifications = value; }
		}

		/// <summary>
		/// Hides the inherited Name and reads the wrapped list's name instead.
		/// </summary>
		public string Name
		{
			get { return WrappedElement.Name; }
		}

		public string NoProfilesText
		{
			get { return WrappedElement.NumberOfSelectedSocialProfileText; }
		}

		#region Wrapper controller

		[ProtoMember(3)]
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				// The callback fires on every assignment, even when the value is unchanged.
				if (Notifications != null)
				{
					if (value) 
					{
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

		#endregion
	}
}

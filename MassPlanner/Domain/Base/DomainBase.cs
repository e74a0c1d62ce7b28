/*
 * Base class for persisted domain objects. Each new instance gets the current time and a fresh
 * Guid, plus a notifying Name and a string-keyed dictionary of DateTime values kept with the
 * object. The ProtoMember numbers 1 to 4 and the ProtoInclude tag 5 for Post must stay distinct
 * and unchanged, or stored data no longer maps onto these members.
 */
using System;
using System.ComponentModel;
using MassPlanner.DTO.Services;
using ProtoBuf;

namespace MassPlanner.Domain.Base
{
	[Serializable]
    [ProtoContract]
    [ProtoInclude(5,typeof(Post))]
	public class DomainBase : PropertyNotifier, INotifyPropertyChanged
	{
		private DateTime _created;
		private Guid _id;
		private string _name;

		#region Time storage

		public DomainBase()
		{
			Created = DateTime.Now;
			Id = Guid.NewGuid();
		}


		/// <summary>
		/// A missing key is inserted with default(DateTime) before returning, so reading also grows
		/// the dictionary.
		/// </summary>
		public DateTime GetTimeStorage(string storageKey)
		{
			if (!TimeStorageDictionary.ContainsKey(storageKey))
			{
				TimeStorageDictionary.Add(storageKey, new DateTime());
			}
			return TimeStorageDictionary[storageKey];
		}

		public void SetTimeStorage(string storageKey, DateTime val)
		{
			if (!TimeStorageDictionary.ContainsKey(storageKey))
			{
				TimeStorageDictionary.Add(storageKey, val);
			}
			else TimeStorageDictionary[storageKey] = val;
		}

        private System.Collections.Generic.Dictionary<string, System.DateTime> _timeStorageDictionary;

        [ProtoMember(4)]
		public System.Collections.Generic.Dictionary<string, System.DateTime> TimeStorageDictionary
		{
            get
            {
                // Created on first access, so callers never see null, even after the setter
                // assigns null.
                if (_timeStorageDictionary == null)
                {
                    _timeStorageDictionary=new System.Collections.Generic.Dictionary<string, System.DateTime>();
                }
                return _timeStorageDictionary;
            }
		    set { _timeStorageDictionary = value;}
		}

	    #endregion

		
		[ProtoMember(3)]
		public DateTime Created
		{
			get { return _created; }
			set { _created = value; }
		}

		public string CreatedText
		{
			get
			{
				// An unset date is shown as an empty string instead of a formatted year-one date.
				if (Created.Equals(new DateTime())) return "";
				return CampaignServices.DisplayDateShort(Created);
			}
		}

		[ProtoMember(1)]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				RaisePropertyChanged();
			}
		}

		[ProtoMember(2)]
		public Guid Id
		{
			// Guid.Empty is replaced on first read without raising PropertyChanged, so the getter
			// never returns Guid.Empty.
			get
			{ if (_id == Guid.Empty)
			{
				_id = Guid.NewGuid();
			}
			    return _id;
			}
			set
			{
				_id = value;
				RaisePropertyChanged();
			}
		}
	}
}

/*
 * Group target that also records a member count. The count is written as tag 1 inside Group's own
 * protobuf contract, so it does not collide with Destination's field numbers.
 */
using System;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Group : Destination
    {
        private int _numberOfMembers;

        public Group()
        {
        }
        public Group(string name, string link, int members)
        {

            Name = name;
            Link = link;
            NumberOfMembers = members;
        }

        [ProtoMember(1)]
        public int NumberOfMembers
        {
            get { return _numberOfMembers; }
            set
            {
                _numberOfMembers = value;
                RaisePropertyChanged();
            }
        }


    }
}

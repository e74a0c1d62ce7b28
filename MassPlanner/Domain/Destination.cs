/*
 * Base for group, page and wall targets, carrying a link. protobuf-net serializes subtypes through
 * ProtoInclude tags 1 to 3, and Link takes tag 4 so it does not share a field number with them.
 */
using System;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    [ProtoInclude(1, typeof(Group))]
    [ProtoInclude(2, typeof(Page))]
    [ProtoInclude(3, typeof(Wall))]
    public class Destination : DomainBase
    {
        private string _link;

        [ProtoMember(4)]
        public string Link
        {
            get { return _link; }
            set
            {
                _link = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Has no ProtoMember, so protobuf-net does not write it.
        /// </summary>
        public short ErrorCounter { get; set; }
    }

}

/*
 * Holds one account's next publish time, persisted as protobuf field 1.
 */
using ProtoBuf;
using System;

namespace MassPlanner.Domain
{
    [ProtoContract]
    [Serializable]
    public class AccountScheduler
    {
        [ProtoMember(1)]
        public DateTime NextPublishTime { get; set; }
    }
}

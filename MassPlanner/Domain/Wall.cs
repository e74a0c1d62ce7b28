/*
 * Wall target that adds no state to Destination; its type lets receivers count walls separately.
 */
using System;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Wall : Destination
    {
        public Wall()
        {
        }

        public Wall(string name, string link)
        {
            Name = name;
            Link = link;
        }
    }
}

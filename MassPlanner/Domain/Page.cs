/*
 * Page target that adds no state to Destination; its type lets receivers count pages separately.
 */
using System;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Page : Destination
    {
        public Page()
        {
        }

        public Page(string name, string link)
        {

            Name = name;
            Link = link;
        }
    }
}

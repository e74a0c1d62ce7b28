/*
 * Holds the full list of posts as protobuf field 1. The getter creates an empty list when none was
 * loaded, so callers never receive null.
 */
using MassPlanner.Domain.Base;
using ProtoBuf;
using System;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
   public class  PostsStorage : DomainBase
    {
        public ObservableRangeCollection<Post> postList;
        public PostsStorage()
        {
        }
        [ProtoMember(1)]
        public ObservableRangeCollection<Post> PostList
        {
            get
            {
                if (postList == null)
                {
                    postList = new Base.ObservableRangeCollection<Post>();
                }
                return postList;
            }
            set { postList = value; }
        }
    }
}

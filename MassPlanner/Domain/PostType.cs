/*
 * Kind of a post; every post is made by Post.NewTextImagePost. Stored as protobuf member 2 of the
 * post.
 */
namespace MassPlanner.Domain
{
    public enum PostType
    {
        ImageText = 0
    }
}

/*
 * Problems found by Post.Validate and the post editor; each one has its own error message.
 */
namespace MassPlanner.Domain
{
    public enum PostValidationStatus
    {
        MissingTextAndImage,
        InvalidSourceUrl,
        MissingScheduledItems
    }
}

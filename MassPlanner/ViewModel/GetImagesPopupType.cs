/*
 * What the photo picker (AddPhotos) gathers images for: more images for the post being edited, or
 * one new post per image.
 */
namespace MassPlanner.ViewModel
{
    public enum GetImagesPopupType
    {
        AddMultipleImagesToPost,
        AddMultiplePosts
    }
}

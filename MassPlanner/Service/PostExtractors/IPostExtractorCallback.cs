/*
 * Receives the images found by a Flickr or Pinterest post search, once per search.
 */
using System.Collections.Generic;

namespace MassPlanner.Service.PostExtractors
{
    public interface IPostExtractorCallback
    {
        void ImagePostExtractionFinalized(IEnumerable<PostImageInfo> posts);
    }
}

/*
 * Receives the local image files that ExtractImageService downloaded from a list of URLs.
 */
using System.Collections.Generic;

namespace MassPlanner.Service.PostExtractors
{
    public interface IExtractImageServiceResults
    {
        void Finalized(IEnumerable<string> imagePathList);
    }
}

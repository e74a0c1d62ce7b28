/*
 * Holds the Flickr API key used for post extraction and raises a property change notification
 * whenever it is set, so bound views update.
 */
using MassPlanner.Domain.Base;
using System;

namespace MassPlanner.Domain
{
    [Serializable]
    public class PostExtractorProfileInfo : PropertyNotifier
    {

        string _flickrApiKey;
        public string FlickrApiKey
        {
            get
            {
                return _flickrApiKey;
            }
            set
            {
                _flickrApiKey = value;
                RaisePropertyChanged();
            }
        }

    }
}

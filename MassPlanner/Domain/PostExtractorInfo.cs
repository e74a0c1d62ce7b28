/*
 * Keeps per-profile settings and history for pulling posts from Flickr and Pinterest: the current
 * keyword, whether to fetch text and source URLs, how many posts to fetch, a capped list of past
 * keywords and a capped list of item ids. Setters raise property change notifications so bound
 * views refresh. Collection getters create empty lists on first read, so callers never see null.
 * The Register and Add methods are the way to grow the histories, since they apply the duplicate
 * check and the size caps that a plain Add on the lists would skip.
 */
using MassPlanner.Domain.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MassPlanner.Domain
{
    [Serializable]
    public class PostExtractorInfo : PropertyNotifier
    {
        ObservableRangeCollection<string> _flickrHistoryList;
        int _flickrNumberOfPosts;
        int _pinterestNumberOfPosts;


        /// <summary>
        /// Both networks start with text and source URL fetching switched on. The number-of-posts
        /// fields stay 0 until read, when the getters turn them into 10.
        /// </summary>
        public PostExtractorInfo()
        {
            FlickrGetSourceUrl = true;
            PinterestGetSourceUrl = true;
            FlickrGetText = true;
            PinterestGetText = true;
        }
        /// <summary>
        /// Created lazily, so an object with no stored history still returns an empty collection.
        /// Replacing the collection raises a change notification for bindings.
        /// </summary>
        public ObservableRangeCollection<string> FlickrKeywordHistoryList
        {
            get
            {
                if (_flickrHistoryList == null)
                {
                    _flickrHistoryList = new ObservableRangeCollection<string>();
                }
                return _flickrHistoryList;
            }
            set
            {
                _flickrHistoryList = value;
                RaisePropertyChanged();
            }
        }
        ObservableRangeCollection<string> _pinterestKeywordHistoryList;
        public ObservableRangeCollection<string> PinterestKeywordHistoryList
        {
            get
            {
                if (_pinterestKeywordHistoryList == null)
                {
                    _pinterestKeywordHistoryList = new ObservableRangeCollection<string>();
                }
                return _pinterestKeywordHistoryList;
            }
            set
            {
                _pinterestKeywordHistoryList = value;
                RaisePropertyChanged();
            }
        }

        string _flickrKeyword;
        public string FlickrKeyword
        {
            get
            {
                return _flickrKeyword;
            }
            set
            {
                _flickrKeyword = value;
                RaisePropertyChanged();
            }
        }
        string _pinterestKeyword;
        public string PinterestKeyword
        {
            get
            {
                return _pinterestKeyword;
            }
            set
            {
                _pinterestKeyword = value;
                RaisePropertyChanged();
            }
        }
        bool _flickrGetText;
        bool _flickrGetSourceUrl;
        bool _pinterestGetSourceUrl;
        public bool FlickrGetSourceUrl
        {
            get
            {
                return _flickrGetSourceUrl;

            }
            set
            {
                _flickrGetSourceUrl = value;
                RaisePropertyChanged();
            }
        }
        public bool PinterestGetSourceUrl
        {
            get
            {
                return _pinterestGetSourceUrl;

            }
            set
            {
                _pinterestGetSourceUrl = value;
                RaisePropertyChanged();
            }
        }



        /// <summary>
        /// The getter clamps the stored value and writes it back: values of 0 or less become 10 and
        /// values above 30 become 30. So setting 45 reads back as 30, and setting -3 reads back as
        /// 10. The setter stores the raw value without raising a change notification.
        /// </summary>
        public int FlickrNumberOfPosts
        {
            get
            {
                if (_flickrNumberOfPosts <= 0)
                {
                    _flickrNumberOfPosts = 10;
                }
                if (_flickrNumberOfPosts > 30)
                {
                    _flickrNumberOfPosts = 30;
                }
                return _flickrNumberOfPosts;

            }
            set
            {
                _flickrNumberOfPosts = value;

            }
        }

        public bool FlickrGetText
        {
            get
            {
                return _flickrGetText;

            }
            set
            {
                _flickrGetText = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Uses the same clamping as FlickrNumberOfPosts, so reads always fall between 1 and 30,
        /// with 10 for any value of 0 or less.
        /// </summary>
        public int PinterestNumberOfPosts
        {
            get
            {
                if (_pinterestNumberOfPosts <= 0)
                {
                    _pinterestNumberOfPosts = 10;
                }
                if (_pinterestNumberOfPosts > 30)
                {
                    _pinterestNumberOfPosts = 30;
                }
                return _pinterestNumberOfPosts;

            }
            set
            {
                _pinterestNumberOfPosts = value;

            }
        }
        List<string> _flickrIdList;
        /// <summary>
        /// Lazily created list of item ids fed through AddFlickrId, which keeps at most the 500
        /// newest entries.
        /// </summary>
        public List<string> FlickrIdList
        {
            get
            {
                if (_flickrIdList == null)
                {
                    _flickrIdList = new List<string>();
                }
                return _flickrIdList;
            }
            set { 
                _flickrIdList = value;
                RaisePropertyChanged();
            }
        }
        List<string> _pinterestIdList;

        public List<string> PinterestIdList
        {
            get
            {
                if (_pinterestIdList == null)
                {
                    _pinterestIdList = new List<string>();
                }
                return _pinterestIdList;
            }
            set { 
                _pinterestIdList = value;
                RaisePropertyChanged();
            }
        }

        public bool PinterestGetText
        {
            get
            {
                return _pinterestGetText;

            }
            set
            {
                _pinterestGetText = value;
                RaisePropertyChanged();
            }
        }
       

        bool _pinterestGetText;
        /// <summary>
        /// Adds a keyword only if it is not already present, then trims to 20 entries by removing
        /// index 0, the oldest addition. With 20 stored keywords, a new 21st pushes out the first
        /// one. Matching uses default string equality, so keywords that differ only in case are
        /// both kept.
        /// </summary>
        public void RegisterFlickrNewKeyword(string keyword)
        {
            if (FlickrKeywordHistoryList.Contains(keyword)) return;
            FlickrKeywordHistoryList.Add(keyword);
            if (FlickrKeywordHistoryList.Count > 20)
            {
                FlickrKeywordHistoryList.RemoveAt(0);
            }
        }
        /// <summary>
        /// Follows the same rule for Pinterest: duplicates are ignored and the list keeps the 20
        /// most recent distinct keywords.
        /// </summary>
        public void RegisterPinterestNewKeyword(string keyword)
        {

            if (PinterestKeywordHistoryList.Contains(keyword)) return;
            PinterestKeywordHistoryList.Add(keyword);
            if (PinterestKeywordHistoryList.Count > 20)
            {
                PinterestKeywordHistoryList.RemoveAt(0);
            }
        }
        /// <summary>
        /// Unlike the keyword methods, ids are appended without a duplicate check. Once the list
        /// exceeds 500 entries, the oldest one at index 0 is dropped, so the list holds at most 500
        /// ids.
        /// </summary>
        public void AddFlickrId(string id)
        {
            FlickrIdList.Add(id);
            if (FlickrIdList.Count > 500)
            {
                FlickrIdList.RemoveAt(0);
            }
          
        }
        /// <summary>
        /// Works like AddFlickrId for Pinterest ids: no duplicate check, and the list is capped at
        /// 500 by dropping the oldest.
        /// </summary>
        public void AddPinterestId(string id)
        {
            PinterestIdList.Add(id);
            if (PinterestIdList.Count > 500)
            {
                PinterestIdList.RemoveAt(0);
            }
          
        }

    }
}

// Stand-in for the FlickrNet library (not served): the photo search that the Flickr post
// extractor calls, done as a real call to Flickr's REST API (method flickr.photos.search, XML answer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace FlickrNet
{
    /// <summary>
    /// Client for Flickr's REST API with an application's key and shared secret.
    /// </summary>
    public class Flickr
    {
        private const string RestUrl = "https://api.flickr.com/services/rest/";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public Flickr(string apiKey, string sharedSecret)
        {
            ApiKey = apiKey;
            ApiSecret = sharedSecret;
        }

        public string ApiKey { get; private set; }

        /// <summary>
        /// Kept for signed calls; a photo search is not signed.
        /// </summary>
        public string ApiSecret { get; private set; }

        /// <summary>
        /// Runs one page of flickr.photos.search. A failed answer throws <see cref="FlickrApiException"/>.
        /// </summary>
        public PhotoCollection PhotosSearch(PhotoSearchOptions options)
        {
            var parameters = new Dictionary<string, string>
            {
                { "method", "flickr.photos.search" },
                { "api_key", ApiKey ?? "" }
            };
            options.AddParameters(parameters);
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            using (var response = Http.GetAsync(RestUrl + "?" + query).Result)
            {
                response.EnsureSuccessStatusCode();
                var body = response.Content.ReadAsStringAsync().Result;
                return PhotoCollection.Parse(body);
            }
        }
    }

    /// <summary>
    /// Search criteria; each set member becomes one parameter of flickr.photos.search.
    /// </summary>
    public class PhotoSearchOptions
    {
        public string Tags { get; set; }
        public string Text { get; set; }
        public int Page { get; set; }
        public int PerPage { get; set; }
        public MediaType MediaType { get; set; }
        public PhotoSearchExtras Extras { get; set; }
        public PhotoSearchSortOrder SortOrder { get; set; }
        public SafetyLevel SafeSearch { get; set; }

        internal void AddParameters(IDictionary<string, string> parameters)
        {
            if (!string.IsNullOrEmpty(Tags)) parameters["tags"] = Tags;
            if (!string.IsNullOrEmpty(Text)) parameters["text"] = Text;
            if (Page > 0) parameters["page"] = Page.ToString(CultureInfo.InvariantCulture);
            if (PerPage > 0) parameters["per_page"] = PerPage.ToString(CultureInfo.InvariantCulture);
            if (MediaType == MediaType.Photos) parameters["media"] = "photos";
            if (MediaType == MediaType.Videos) parameters["media"] = "videos";
            if (SortOrder == PhotoSearchSortOrder.Relevance) parameters["sort"] = "relevance";
            if (SafeSearch != SafetyLevel.None) parameters["safe_search"] = ((int)SafeSearch).ToString(CultureInfo.InvariantCulture);
            var extras = new List<string>();
            if ((Extras & PhotoSearchExtras.Description) != 0) extras.Add("description");
            if ((Extras & PhotoSearchExtras.PathAlias) != 0) extras.Add("path_alias");
            if ((Extras & PhotoSearchExtras.LargeUrl) != 0) extras.Add("url_l");
            if (extras.Count > 0) parameters["extras"] = string.Join(",", extras);
        }
    }

    /// <summary>
    /// Value of the "media" parameter; All leaves it out.
    /// </summary>
    public enum MediaType
    {
        All,
        Photos,
        Videos
    }

    /// <summary>
    /// Extra fields asked for in the "extras" parameter.
    /// </summary>
    [Flags]
    public enum PhotoSearchExtras
    {
        None = 0,
        Description = 1,
        PathAlias = 2,
        LargeUrl = 4,
        AllExtras = Description | PathAlias | LargeUrl
    }

    /// <summary>
    /// Value of the "sort" parameter; None leaves Flickr's default order.
    /// </summary>
    public enum PhotoSearchSortOrder
    {
        None,
        Relevance
    }

    /// <summary>
    /// Value of the "safe_search" parameter (1 safe, 2 moderate, 3 restricted); None leaves it out.
    /// </summary>
    public enum SafetyLevel
    {
        None = 0,
        Safe = 1,
        Moderate = 2,
        Restricted = 3
    }

    /// <summary>
    /// One page of search results.
    /// </summary>
    public class PhotoCollection : List<Photo>
    {
        /// <summary>
        /// Reads Flickr's XML answer: &lt;rsp stat="ok"&gt;&lt;photos ...&gt;&lt;photo .../&gt;, or
        /// &lt;rsp stat="fail"&gt;&lt;err code msg/&gt;.
        /// </summary>
        internal static PhotoCollection Parse(string xml)
        {
            var rsp = XDocument.Parse(xml).Root;
            if (rsp == null || (string)rsp.Attribute("stat") != "ok")
            {
                var err = rsp?.Element("err");
                throw new FlickrApiException((int?)err?.Attribute("code") ?? 0, (string)err?.Attribute("msg") ?? "Unexpected answer from Flickr");
            }
            var photos = rsp.Element("photos");
            var result = new PhotoCollection();
            if (photos == null) return result;
            foreach (var p in photos.Elements("photo"))
            {
                result.Add(new Photo
                {
                    PhotoId = (string)p.Attribute("id"),
                    UserId = (string)p.Attribute("owner"),
                    Secret = (string)p.Attribute("secret"),
                    Server = (string)p.Attribute("server"),
                    Title = (string)p.Attribute("title"),
                    PathAlias = (string)p.Attribute("pathalias"),
                    Description = (string)p.Element("description"),
                    url_l = (string)p.Attribute("url_l")
                });
            }
            return result;
        }
    }

    /// <summary>
    /// A photo of the search results.
    /// </summary>
    public class Photo
    {
        internal string url_l;

        public string PhotoId { get; set; }
        public string UserId { get; set; }
        public string Secret { get; set; }
        public string Server { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string PathAlias { get; set; }

        /// <summary>
        /// The large (1024 px) image: the url_l extra when Flickr sent it, else built from server,
        /// id and secret with the "_b" size suffix.
        /// </summary>
        public string LargeUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(url_l)) return url_l;
                return string.Format("https://live.staticflickr.com/{0}/{1}_{2}_b.jpg", Server, PhotoId, Secret);
            }
        }

        /// <summary>
        /// The photo's page on flickr.com.
        /// </summary>
        public string WebUrl
        {
            get { return string.Format("https://www.flickr.com/photos/{0}/{1}/", string.IsNullOrEmpty(PathAlias) ? UserId : PathAlias, PhotoId); }
        }
    }

    /// <summary>
    /// Flickr answered stat="fail" (e.g. code 100: invalid API key).
    /// </summary>
    public class FlickrApiException : Exception
    {
        public FlickrApiException(int code, string message) : base("Flickr error " + code + ": " + message)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }
}

/*
 * Holds the host names and folder paths used to build content URLs, each with a built-in default.
 * Every settable value falls back to its default while its backing field is null or empty, and the
 * setters ignore null or empty input. So once a value is set it can be replaced but not cleared.
 * The URL properties join the fixed https protocol, the content domain and one folder path, and
 * they are rebuilt on each read. A later change to the domain or a path therefore shows up in
 * every URL read afterwards.
 */
using CALMENO.Logging;
using CALMENO.ClassLibrary;

namespace CALMENO.StoreRepository
{
    internal class Settings
    {
        /// <summary>
        /// These backing fields stay null until a non-empty value is assigned, and a null field is
        /// what makes the getters return their defaults.
        /// </summary>
        string _mainDomain { get; set; }
        string _contentDomain { get; set; }
        string _categoryBannerPath { get; set; }
        string _imagePath { get; set; }
        string _thumbPath { get; set; }
        string _reviewImagePath { get; set; }
        string _bannerPath { get; set; }

        public string ContentDomain
        {
            get {
                if (string.IsNullOrEmpty(_contentDomain))
                    return "content.shop.example";
                return _contentDomain;
            }
            // A null or empty value is dropped silently, so the current domain, custom or default,
            // stays in effect.
            set
            {
                if(!string.IsNullOrEmpty(value))
                    _contentDomain = value;
            }

        }
        /// <summary>
        /// This host is not used in any URL built in this class; only the content domain feeds the
        /// image and banner URLs.
        /// </summary>
        public string MainDomain
        {
            get {
                if (string.IsNullOrEmpty(_mainDomain))
                    return "api.shop.example";
                return _mainDomain;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _mainDomain = value;
            }
        }

        public string CategoryBannerPath
        {
            get
            {
                if (string.IsNullOrEmpty(_categoryBannerPath))
                    return "img/bannerCategory";
                return _categoryBannerPath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _categoryBannerPath = value;
            }
        }

        public string ImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(_imagePath))
                    return "DesertImg";
                return _imagePath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _imagePath = value;
            }
        }

        public string ThumbPath
        {
            get
            {
                if (string.IsNullOrEmpty(_thumbPath))
                    return "DesertThumb";
                return _thumbPath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _thumbPath = value;
            }
        }
        public string ReviewImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(_reviewImagePath))
                    return "ReviewImg";
                return _reviewImagePath;
            }
            set
            {
                if(!string.IsNullOrEmpty(value))
                    _reviewImagePath = value;
            }
        }

        public string BannersPath
        {
            get
            {
                if (string.IsNullOrEmpty(_bannerPath))
                    return "Banners";
                return _bannerPath;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    _bannerPath = value;
            }
        }

        public string Protocol { get { return "https"; } }

        /// <summary>
        /// With nothing set, this joins https, "://", the default content domain, "/" and
        /// img/bannerCategory, and the result has no trailing slash.
        /// </summary>
        public string CategoryBannerUrl { get { return $"{Protocol}://{ContentDomain}/{CategoryBannerPath}"; } }
        public string ProductThumbUrl { get { return $"{Protocol}://{ContentDomain}/{ThumbPath}"; } }
        public string ProductImageUrl { get { return $"{Protocol}://{ContentDomain}/{ImagePath}"; } }
        public string BannerImageUrl { get { return $"{Protocol}://{ContentDomain}/{BannersPath}"; } }
        public string UserReviewImageUrl { get { return $"{Protocol}://{ContentDomain}/{ReviewImagePath}"; } }

        /// <summary>
        /// This is fixed text, not derived from any setting here.
        /// </summary>
        public string ThumbSize { get { return "320x320"; } }
    }
}

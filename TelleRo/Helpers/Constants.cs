/*
 * Holds app-wide settings for fonts, content endpoints, category IDs, key names and analytics
 * names, and builds the category tree the app shows. The Categories property creates that tree
 * once and caches it. AllCategories, CategoriesCanFollow and CategoryHaveChilds each flatten the
 * tree into their own lazily filled cache, while AllSubcategories is filled straight from the four
 * subcategory collections. A small query-string parser sits alongside:
 * HttpUtility.ParseQueryString drops a leading '?' and hands the rest to HttpValueCollection,
 * which splits it into ordered key/value pairs and can write them back out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TelleRo.Models;
using Xamarin.Forms;

namespace TelleRo.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Android fonts are given as file#family, naming the asset file and then the family inside
        /// it; the iOS values below carry only the family name.
        /// </summary>
        public const string FontFamilyAndroid = "Lato-Regular.ttf#Lato-Regular";
        public const string FontFamilyAndroidItalic = "Lato-Italic.ttf#Lato-Italic";
        public const string FontFamilyAndroidHeavy = "Lato-Heavy.ttf#Lato-Heavy";
        public const string FontFamilyAndroidBold = "Lato-Bold.ttf#Lato-Bold";
        public const string FontFamilyAndroidSemiBold = "Lato-Semibold.ttf#Lato-Semibold";
        public const string FontFamilyAndroidMedium = "Lato-Medium.ttf#Lato-Medium";

        public const string FontFamilyiOS = "Lato-Regular";
        public const string FontFamilyiOSItalic = "Lato-Italic";
        public const string FontFamilyiOSHeavy = "Lato-Heavy";
        public const string FontFamilyiOSBold = "Lato-Bold";
        public const string FontFamilyiOSSemiBold = "Lato-Semibold";
        public const string FontFamilyiOSMedium = "Lato-Medium";

        // API sources
        public const string Host = "content-site.example";
        public const string BaseUrl = "https://content-site.example";
        /// <summary>
        /// These URLs are built from BaseUrl as compile-time constants, so changing BaseUrl moves
        /// all of them together.
        /// </summary>
        public const string BaseEndpoint = BaseUrl + "/wp-json/wp/v2";
        public const string DonateUrl = BaseUrl + "/donate";
        public const string AppleSignInUrl = BaseUrl + "/odbm/network/apple/login";

        /// <summary>
        /// Values are strings so one constant can hold several IDs separated by commas, as
        /// CurrentCategories and LatestCategories do; only single-ID constants are used as
        /// CategoryId in the Categories tree, where every ID must parse as an integer.
        /// </summary>
        public const string DevotionalsCategories = "76";
        public const string CurrentCategories = "6,9";
        public const string FeaturesCategories = "17";
        public const string TopicsCategories = "7";
        public const string GodCategories = "57";
        public const string PersonalCategories = "34";
        public const string CommunityCategories = "1582";
        public const string WorldCategories = "35";
        public const string LifeIssuesCategories = "1583";
        public const string OpinionsCategories = "18";
        public const string TheWorksCategories = "1171";
        public const string ShareableImagesCategories = "1085";
        public const string LockScreensCategories = "1638";
        public const string LatestCategories = "2332,2333,2343,2300,2301,2344,2339,1301,18,2123,1171,1638,1085";
        public const string InTheNewsCategories = "2333";
        public const string EntertainmentCategories = "2332";

        public const string FaithdrivenStoriesCategories = "2339";
        public const string EditorsPickCategories = "1294";
        public const string AskDortanexCategories = "2116";

        /// <summary>
        /// Each subcategory collection maps an ID string to its display title. Categories turns
        /// each pair into a child entry, and AllSubcategories parses the keys into integers. Keys
        /// come back in insertion order, which becomes the order of the children.
        /// </summary>
        public static readonly NameValueCollection FaithSubcategories = new NameValueCollection
        {
            { "2302", "BIBLE READING" },
            { "2303", "BATTLING SIN" },
            { "2304", "BUILDING A RELATIONSHIP WITH GOD" },
            { "2305", "KNOWING CHRIST" },
            { "2306", "GROWING IN THE FAITH" },
            { "2307", "PRAYER" },
        };
        public static readonly NameValueCollection RelationshipsSubcategories = new NameValueCollection
        {
            { "2308", "CHURCH" },
            { "2309", "DATING" },
            { "2310", "FAMILY" },
            { "2311", "FRIENDSHIP" },
            { "2312", "MARRIAGE" },
            { "2313", "SINGLENESS" },
        };
        public static readonly NameValueCollection EveerydayLivingSubcategories = new NameValueCollection
        {
            { "2319", "IDENTITY" },
            { "2320", "MENTAL HEALTH" },
            { "2321", "PHYSICAL HEALTH" },
            { "2322", "POSSESSIONS" },
            { "2323", "VOCATION" },
        };
        /// <summary>
        /// Keys here are not in numeric order, and the children under WORLD follow this listed
        /// order rather than ID order.
        /// </summary>
        public static readonly NameValueCollection WorldSubcategories = new NameValueCollection
        {
            { "2314", "APOLOGETICS" },
            { "2317", "EVANGELISM" },
            { "2315", "CHRISTIAN OCCASIONS" },
            { "2316", "CULTURE" },
            { "2318", "SOCIAL ISSUES" },
        };

        /// <summary>
        /// Caches behind the properties further down; each getter fills its cache only while it is
        /// null or empty.
        /// </summary>
        private static IDictionary<int, string> _allSubcategories = default;
        private static IDictionary<int, string> _allCategories = default;
        private static IDictionary<int, string> _categoriesCanFollow = default;
        private static List<int> _categoryHaveChilds = default;
        private static IEnumerable<Category> _categories = default;
        public static readonly string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        public static readonly string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        public const string ACCESS_TOKEN = "access_token";
        public const string ACCESS_TOKEN_SECRET = "access_token_secret";
        public const string USER_ID = "user_id";
        public const string USER_EMAIL = "user_email";
        public const string USER_NAME = "user_name";
        public const string USER_AVATAR = "user_avatar";
        public const string USER_BIRTHDATE = "user_birthdate";
        /// <summary>
        /// A fixed list of single integer IDs that does not depend on the Categories tree, unlike
        /// IdentifiedCategories below.
        /// </summary>
        public static IEnumerable<int> IdentifiedOldCategories = new List<int> 
        {
            // Old categories
            76, //DEVOTIONALS
            6, //MOST RECENT
            9, //CURRENT
            17, //FEATURES
            57, //GOD
            34, //PERSONAL
            1582, //COMMUNITY
            35, //WORLD
            1583, //LIFEISSUES
            18, //OPINIONS
            1171, //THEWORKS
            1085, //SHAREABLEIMAGES
            1638, //LOCKSCREENS
        };
        /// <summary>
        /// Runs during static initialization, so first use of Constants builds the Categories tree
        /// and the CategoriesCanFollow cache. This works because static field initializers run in
        /// textual order and the subcategory collections above are already set. The value is the
        /// cached dictionary's key collection itself.
        /// </summary>
        public static IEnumerable<int> IdentifiedCategories = CategoriesCanFollow.Keys;
        
        /// <summary>
        /// Computed once, when the class is initialized, as 28% of App.ScreenWidth at that moment;
        /// a width of 400 gives 112. Later changes to the screen width are not reflected.
        /// </summary>
        public static double ListImageHeight = 0.28 * App.ScreenWidth;

        // analytics
        public const string EVENT_PAGE_VIEW = "page_view";
        public const string PAGE_NAME = "page_name";
        public const string PAGE_SOURCE = "page_source";
        public const string PAGE_URI = "page_uri";
        public const string EVENT_PAGE_ACTION = "page_event";
        public const string ACTION_NAME = "event_name";
        public const string ACTION_PARAM = "event_param";
        public const string ACTION_CATEGORY = "event_category";

        public static IDictionary<int, string> AllSubcategories 
        { 
            get 
            {
                // Created on first read; since refilling runs whenever the dictionary is empty,
                // clearing it makes the next read rebuild it.
                if (_allSubcategories == null) { _allSubcategories = new Dictionary<int, string> { }; }

                if (_allSubcategories.Count == 0)
                {
                    foreach (string key in FaithSubcategories.AllKeys)
                    {
                        // A key holding a comma list cannot be parsed as one integer and is
                        // skipped; none of the shown keys contain a comma. Key "2307" becomes 2307
                        // mapped to "PRAYER". Dictionary.Add throws ArgumentException if two
                        // collections ever share an ID.
                        if(!key.Contains(','))
                            _allSubcategories.Add(int.Parse(key), FaithSubcategories[key]);
                    }
                    foreach (string key in RelationshipsSubcategories.AllKeys)
                    {
                        if (!key.Contains(','))
                            _allSubcategories.Add(int.Parse(key), RelationshipsSubcategories[key]);
                    }
                    foreach (string key in EveerydayLivingSubcategories.AllKeys)
                    {
                        if (!key.Contains(','))
                            _allSubcategories.Add(int.Parse(key), EveerydayLivingSubcategories[key]);
                    }
                    foreach (string key in WorldSubcategories.AllKeys)
                    {
                        if (!key.Contains(','))
                            _allSubcategories.Add(int.Parse(key), WorldSubcategories[key]);
                    }
                }

                // Returns the cached instance itself, so a caller that modifies it changes what
                // every later reader sees.
                return _allSubcategories;
            }
        }

        /// <summary>
        /// Maps only the top-level entries of Categories, not their children; for example 2331 maps
        /// to TRENDING and 17 to FEATURES.
        /// </summary>
        public static IDictionary<int, string> AllCategories
        {
            get 
            {
                if (_allCategories == null) { _allCategories = new Dictionary<int, string> { }; }

                if(_allCategories.Count == 0)
                {
                    foreach(var cat in Categories)
                    {
                        // Every top-level CategoryId must be a single integer, or int.Parse throws
                        // a FormatException here.
                        _allCategories.Add(int.Parse(cat.CategoryId), cat.Title);
                    }
                }

                return _allCategories;
            }
        }

        /// <summary>
        /// Collects the leaf categories: top-level entries with no child list, plus every child of
        /// the others. Parents that have children are left out. With the shown tree, that is
        /// DEVOTIONALS (76) followed by all children, such as 2333 IN THE NEWS and 2302 BIBLE
        /// READING.
        /// </summary>
        public static IDictionary<int, string> CategoriesCanFollow
        {
            get
            {
                if (_categoriesCanFollow == null) { _categoriesCanFollow = new Dictionary<int, string> { }; }

                if (_categoriesCanFollow.Count == 0)
                {
                    foreach (var cat in Categories.Where(x => x.Categories == null))
                    {
                        _categoriesCanFollow.Add(int.Parse(cat.CategoryId), cat.Title);
                    }
                    // Children are added after all childless top-level entries, so the insertion
                    // order differs from the tree order. Add throws if any ID appears twice across
                    // the leaves.
                    foreach(var cat in Categories.Where(x => x.Categories != null))
                    {
                        foreach(var subcat in cat.Categories)
                        {
                            _categoriesCanFollow.Add(int.Parse(subcat.CategoryId), subcat.Title);
                        }
                    }
                }

                return _categoriesCanFollow;
            }
        }

        /// <summary>
        /// Lists the IDs of top-level entries that own a child list. With the shown tree these are
        /// 2331, 2343, 2300, 2301, 35, 17 and 74, in tree order.
        /// </summary>
        public static List<int> CategoryHaveChilds
        {
            get
            {
                if (_categoryHaveChilds == null) { _categoryHaveChilds = new List<int> { }; }

                if (_categoryHaveChilds.Count == 0)
                {
                    _categoryHaveChilds.AddRange(Categories.Where(x => x.Categories != null).Select(x => int.Parse(x.CategoryId)));
                }

                return _categoryHaveChilds;
            }
        }

        /// <summary>
        /// Builds the two-level category tree on first read and reuses the same instance
        /// afterwards.
        /// </summary>
        public static IEnumerable<Category> Categories
        {
            get
            {
                // Turns a subcategory collection into child entries with a transparent background
                // and a gray border; the hand-written children below do not set these colors. The
                // Select is lazy, so each use wraps it in a new List to build the children once.
                IEnumerable<Category> GetSubcategories(NameValueCollection subcategories)
                {
                    return subcategories.AllKeys.Select(x => new Category
                    {
                        Title = subcategories[x],
                        BackgroundColor = Color.Transparent,
                        BorderColor = Color.Gray,
                        CategoryId = x
                    });
                }

                if (_categories == null)
                {
                    // An entry whose Categories stays null counts as a leaf for
                    // CategoriesCanFollow and CategoryHaveChilds. Only two levels are built, and
                    // those getters look no deeper than the first level of children.
                    _categories = new[]
                    {
                    new Category
                    {
                        Title = "DEVOTIONALS",
                        Description = "Daily devotionals to help you spend time with God.",
                        CategoryId = DevotionalsCategories
                    },
                    new Category
                    {
                        Title = "TRENDING",
                        Description = "What everyone is talking about:",
                        CategoryId = "2331",
                        Categories = new List<Category>
                        {
                            new Category
                            {
                                Title = "IN THE NEWS",
                                Description = "Make sense of the latest happenings through the lens of the Bible.",
                                CategoryId = InTheNewsCategories
                            },
                            new Category
                            {
                                Title = "ENTERTAINMENT",
                                Description = "Engage the latest in entertainment from a biblical perspective.",
                                CategoryId = EntertainmentCategories
                            },
                        }
                    },
                    new Category
                    {
                        Title = "FAITH",
                        Description = "Lessons learned through walking with God.",
                        CategoryId = "2343",
                        Categories = new List<Category>(GetSubcategories(FaithSubcategories))
                    },
                    new Category
                    {
                        Title = "RELATIONSHIPS",
                        Description = "Christian perspective on the ups and downs of relationships.",
                        CategoryId = "2300",
                        Categories = new List<Category>(GetSubcategories(RelationshipsSubcategories))
                    },
                    new Category
                    {
                        Title = "EVERYDAY LIVING",
                        Description = "Reflections on what it truly means to live for God daily.",
                        CategoryId = "2301",
                        Categories = new List<Category>(GetSubcategories(EveerydayLivingSubcategories))
                    },
                    new Category
                    {
                        Title = "WORLD",
                        Description = "Christian worldview on global issues.",
                        CategoryId = WorldCategories,
                        Categories = new List<Category>(GetSubcategories(WorldSubcategories))
                    },
                    new Category
                    {
                        Title = "FEATURES",
                        Description = "Special content packages",
                        CategoryId = FeaturesCategories,
                        Categories = new List<Category>
                        {
                            new Category
                            {
                                Title = "FAITH-DRIVEN STORIES",
                                Description = "Stories of individuals living differently for Jesus.",
                                CategoryId = FaithdrivenStoriesCategories
                            },
                            new Category
                            {
                                Title = "EDITOR'S PICKS",
                                Description = "DORTANEX’s best articles and artworks by themes.",
                                CategoryId = EditorsPickCategories
                            },
                            new Category
                            {
                                Title = "OPINIONS",
                                Description = "Insights on life’s toughest questions, from pastors, Bible teachers and ministry workers.",
                                CategoryId = OpinionsCategories
                            },
                            new Category
                            {
                                Title = "ASK DORTANEX",
                                Description = "Answers to tough questions about the Christian faith.",
                                CategoryId = AskDortanexCategories
                            }
                        }
                    },
                    new Category
                    {
                        Title = "ART",
                        Description = "Presenting God's word through Art:",
                        CategoryId = "74",
                        Categories = new List<Category>
                        {
                            new Category
                            {
                                Title = "ART PROJECTS",
                                Description = "Creative illustrations, photography and other artforms.",
                                CategoryId = TheWorksCategories
                            },
                            new Category
                            {
                                Title = "LOCKSCREENS",
                                Description = "Free lockscreens to help us meditate scripture-on-the-go.",
                                CategoryId = LockScreensCategories
                            },
                            new Category
                            {
                                Title = "SHAREABLE IMAGES",
                                Description = "Images to inspire and encourage your walk with God.",
                                CategoryId = ShareableImagesCategories
                            },
                        }
                    }
                };
                }

                // Runs on every read, not only the first, so each child's ParentItem is set back
                // to its top-level entry each time. It covers only the first level of children.
                foreach (var cat in _categories)
                {
                    if (cat.Categories != null)
                    {
                        foreach (var subCat in cat.Categories)
                        {
                            subCat.ParentItem = cat;
                        }
                    }
                }

                return _categories;
            }
        }
    }

    public class CustomView
    {
        /// <summary>
        /// Both values are fixed at construction and exposed read-only.
        /// </summary>
        public CustomView(string title, View view)
        {
            Title = title;
            View = view;
        }

        public string Title { get; }
        public View View { get; }
    }

    public static class HttpUtility
    {
        /// <summary>
        /// Null throws ArgumentNullException. A single leading '?' is dropped, so "?a=1" and "a=1"
        /// parse the same, and an empty query gives an empty collection. The true flag means keys
        /// and values are always decoded.
        /// </summary>
        public static HttpValueCollection ParseQueryString(string query)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (query.Length > 0 && query[0] == '?')
                query = query.Substring(1);

            return new HttpValueCollection(query, true);
        }
    }

    /// <summary>
    /// One key/value pair; the parser stores a null Key for a segment that has no '='.
    /// </summary>
    public sealed class HttpValue
    {
        public HttpValue()
        {
        }

        public HttpValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Keeps pairs in input order and allows repeated keys. Lookups use ordinal, case-insensitive
    /// matching, so "ID" and "id" count as the same key.
    /// </summary>
    public class HttpValueCollection : System.Collections.ObjectModel.Collection<HttpValue>
    {
        public HttpValueCollection()
        {
        }

        public HttpValueCollection(string query)
          : this(query, true)
        {
        }

        /// <summary>
        /// A null or empty query leaves the collection empty without parsing.
        /// </summary>
        public HttpValueCollection(string query, bool urlencoded)
        {
            if (!string.IsNullOrEmpty(query))
                FillFromString(query, urlencoded);
        }

        /// <summary>
        /// Reads or writes only the first pair whose key matches; with "a=1&amp;A=2", this["a"]
        /// gives "1". A missing key makes First throw InvalidOperationException, so check
        /// ContainsKey first.
        /// </summary>
        public string this[string key]
        {
            get => this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
            set => this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value = value;
        }

        /// <summary>
        /// Appends without looking for an existing key, so repeated calls keep every pair.
        /// </summary>
        public void Add(string key, string value) => this.Add(new HttpValue(key, value));
        public bool ContainsKey(string key) => this.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// Returns every matching value in order, or an empty array when none match; "a=1&amp;a=2"
        /// gives "1" and "2".
        /// </summary>
        public string[] GetValues(string key) => this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).ToArray();

        private void Remove(string key)
        {
            foreach (var item in this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Defaults to encoded output with no excluded keys.
        /// </summary>
        public override string ToString() => this.ToString(true);

        public virtual string ToString(bool urlencoded) => this.ToString(urlencoded, null);

        /// <summary>
        /// Builds "k=v&amp;k2=v2". A null key writes the value alone, with no '='. An empty value
        /// leaves "k=". excludeKeys is checked against the stored key, before any encoding. When
        /// urlencoded, keys and values pass through Uri.EscapeDataString, so ("q","a b") and
        /// (null,"x") give "q=a%20b&amp;x".
        /// </summary>
        public virtual string ToString(bool urlencoded, System.Collections.IDictionary excludeKeys)
        {
            if (this.Count == 0)
                return string.Empty;

            var sb = new System.Text.StringBuilder();
            foreach (var item in this)
            {
                string key = item.Key;
                if (excludeKeys == null || !excludeKeys.Contains(key))
                {
                    string val = item.Value;
                    if (urlencoded && key != null)
                        key = Uri.EscapeDataString(key);
                    // The separator goes in only once something has been written, so skipped pairs
                    // add no stray '&'.
                    if (sb.Length > 0)
                        sb.Append('&');
                    sb.Append(key == null ? string.Empty : (key + "="));
                    if (!string.IsNullOrEmpty(val))
                    {
                        if (urlencoded)
                            val = Uri.EscapeDataString(val);
                        sb.Append(val);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits on '&amp;' and, inside each segment, on the first '=' only. Tracing
        /// "a=1&amp;b=x=y": the first pass stops at the '&amp;' with key "a" and value "1". The for
        /// loop's ++index then steps over the '&amp;', and the next pass gives key "b" and value
        /// "x=y".
        /// </summary>
        private void FillFromString(string query, bool urlencoded)
        {
            int length = query != null ? query.Length : 0;
            for (int index = 0; index < length; ++index)
            {
                int startIndex = index;
                int equalsIndex = -1;
                while (index < length)
                {
                    char ch = query[index];
                    if (ch == '=')
                    {
                        // Only the first '=' is recorded; any later ones stay part of the value.
                        if (equalsIndex < 0)
                            equalsIndex = index;
                    }
                    else if (ch == '&')
                        break;
                    ++index;
                }
                string key = null;
                string value;
                // A segment without '=' is stored with a null key and the whole segment as its
                // value, so "flag" gives (null, "flag") and the empty segment in "a&&b" gives
                // (null, "").
                if (equalsIndex >= 0)
                {
                    key = query.Substring(startIndex, equalsIndex - startIndex);
                    value = query.Substring(equalsIndex + 1, index - equalsIndex - 1);
                }
                else
                    value = query.Substring(startIndex, index - startIndex);
                // Uri.UnescapeDataString decodes %XX sequences but leaves '+' as a literal plus,
                // so "a+b" is not turned into "a b".
                if (urlencoded)
                    this.Add(key == null ? null : Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
                else
                    this.Add(key, value);
                // After stepping past a final '&', the for loop would end without reading the
                // empty segment behind it, so a trailing '&' adds (null, "") here; "a=1&" gives
                // ("a", "1") and (null, "").
                if (index == length - 1 && query[index] == '&')
                    this.Add(null, string.Empty);
            }
        }
    }
}

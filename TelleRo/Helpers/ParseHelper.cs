/*
 * Static text helpers. They map category ids to display names through the Constants tables, strip
 * Word and HTML markup, and turn follow-category lists into comma text and back. They also build
 * push tag maps and derive Gravatar and analytics links. ParseTags builds on ParseFollowCategory
 * and the ids the app currently follows. PostEqualityParity compares news rows by id alone.
 */
namespace TelleRo.Helpers
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using OAuth;
	using Models;
	using TelleRo.Tables;

	public static class ParseHelper
	{
		public static string CategoryToBackground(int category)
		{
			return "#4A4A4A";
		}

		/// <summary>
		/// The lookup tries the follow table when isSubcategoryPage is set, then the flat
		/// AllCategories table, then the nested Categories list. In the nested list, an id found in
		/// AllSubcategories gets its parent's title; otherwise it gets its own title. An unknown id
		/// gives an empty string.
		/// </summary>
		public static string CategoryToCategoryName(int categoryId, bool isSubcategoryPage = false)
		{
			if (isSubcategoryPage)
			{
				return Constants.CategoriesCanFollow[categoryId];
			}
			if (Constants.AllCategories.ContainsKey(categoryId))
			{
				return Constants.AllCategories[categoryId];
			}

			foreach (var item in Constants.Categories.Where(x => x.Categories != null))
			{
				if (item.Categories.Any(x => int.Parse(x.CategoryId) == categoryId))
				{
					if (Constants.AllSubcategories.ContainsKey(categoryId))
					{
						return item.Title;
					}
					return item.Categories.First(x => int.Parse(x.CategoryId) == categoryId).Title;
				}
			}

			return string.Empty;
		}

		public static string CategoryToCategoryName(string rawCategories, bool isSubcategoryPage = false)
		{
			return ParseHelper.CategoryToCategoryName(ParseHelper.CategoryToCategoryId(rawCategories), isSubcategoryPage);
		}

		/// <summary>
		/// Uses int.Parse, so a non-numeric part such as an empty one after a trailing comma
		/// throws, while ParseFollowCategory skips such parts.
		/// </summary>
		public static int CategoryToCategoryId(string rawCategories)
		{
			return ParseHelper.CategoryToCategoryId(rawCategories.Split(',').Select(x => int.Parse(x)));
		}

		public static int CategoryToCategoryId(IEnumerable<int> categories)
		{
			// Drops ids that have children, keeps ids that can be followed, and returns the first
			// one left in input order. First throws when none are left.
			return categories.Except(Constants.CategoryHaveChilds).Intersect(Constants.CategoriesCanFollow.Keys).First();
		}

		public static bool IsValidEmail(this string email)
		{
			return Regex.Match(email, @"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$").Success;
		}

		/// <summary>
		/// Each pattern runs in list order, ignoring case, on the output of the one before.
		/// ignoreSpans and ignoreDivs keep those tags, and mso limits the class removal to
		/// Mso-prefixed names.
		/// </summary>
		public static string CleanWordHtml(string html, bool ignoreSpans = false, bool ignoreDivs = false, bool mso = false)
		{
			var removals = new List<string>();

			if (!ignoreSpans)
			{
				removals.Add(@"<(/?span|!\[)[^>]*?>");
			}

			if (!ignoreDivs)
			{
				removals.Add(@"<(/?div|!\[)[^>]*?>");
			}

			if (!mso)
			{
				removals.Add(@"\s?class=[""']?\w+[""']?");
			}
			else
			{
				removals.Add(@"\s?class=[""']?Mso\w+[""']?");
			}

			removals.Add(@"<!--(\w|\W)+?-->");
			removals.Add(@"<title>(\w|\W)+?</title>");
			removals.Add(@"\s?style=[""']?\w+[""']?");
			removals.Add(@"<(meta|link|/?o:|/?style|/?font|/?st\d|/?head|/?html|body|/?body|!\[)[^>]*?>");
			// Drops elements whose only content is &nbsp;.
			removals.Add(@"(<[^/][^(th|d)>]*>){1}(&nbsp;)*(</[^>]+>){1}");
			removals.Add(@"\s+v:\w+=""[^""]+""");
			// Runs of two or more newlines or spaces are deleted outright, not shrunk to one.
			removals.Add(@"(" + System.Environment.NewLine + "){2,}");
			removals.Add(@"( ){2,}");

			foreach (var removal in removals)
			{
				html = Regex.Replace(html, removal, string.Empty, RegexOptions.IgnoreCase);
			}

			return html;
		}

		public static string FixEntities(string html)
		{
			// Only these three named entities become characters; any others are left as they are.
			var entities = new Dictionary<string, string> { { "&ldquo;", "“" }, { "&rdquo;", "”" }, { "&mdash;", "—" } };
			foreach (var entity in entities.Keys)
			{
				html = html.Replace(entity, entities[entity]);
			}

			return html;
		}

		public static string ReplaceSpan(string data)
		{
			return Regex.Replace(data, "</span><span>", "\r\n\r\n");
		}

		public static string ReplaceBRTag(string data)
		{
			return Regex.Replace(data, @"<br />", "\r\n\r\n");
		}

		public static string CleanHtmlTagOnly(string data)
		{
			return Regex.Replace(data, "<[^>]+>|&nbsp;", string.Empty).Trim();
		}

		public static string CleanHtmlTags(string data)
		{
			// Remove HTML tags
			// Replace multiple spaces with 1 space
			var tmp = Regex.Replace(data, "<[^>]+>|&nbsp;", string.Empty).Trim();
			// Unlike CleanHtmlTagOnly, this collapses any whitespace run, newlines included, into
			// one space.
			tmp = Regex.Replace(tmp, @"\s{2,}", " ");
			return tmp;
		}

		public static List<int> ParseFollowCategory(int userId)
		{
			var categoryIds = new List<int>();

			// An unknown user gives an empty list. Parts that are not integers are skipped and
			// duplicates removed, so "3,x,3,5" gives [3, 5].
			var item = UserTable.Manager.Find(x => x.UserId == userId);
			if (item != null)
			{
				var rawCategories = item.FollowCategory;
				if (!string.IsNullOrWhiteSpace(rawCategories))
				{
					foreach (var rawId in rawCategories.Split(','))
					{
						int categoryId;
						if (int.TryParse(rawId, out categoryId))
						{
							categoryIds.Add(categoryId);
						}
					}
				}
			}

			return categoryIds.Distinct().ToList();
		}

		public static List<int> ParseFollowCategory(string rawFollowCategory)
		{
			var categoryIds = new List<int>();
			if (!string.IsNullOrWhiteSpace(rawFollowCategory))
			{
				foreach (var rawId in rawFollowCategory.Split(','))
				{
					int categoryId;
					if (int.TryParse(rawId, out categoryId))
					{
						categoryIds.Add(categoryId);
					}
				}
			}

			return categoryIds.Distinct().ToList();
		}

		public static string ParseFollowCategory(List<int> followCategory)
		{
			var returnValue = string.Empty;
			// Joins the distinct ids with commas in first-seen order, so [3, 5, 3] gives "3,5". An
			// empty list gives an empty string.
			if (followCategory.Any())
			{
				foreach (var categoryId in followCategory.Distinct())
				{
					if (string.IsNullOrWhiteSpace(returnValue))
					{
						returnValue = categoryId.ToString();
					}
					else
					{
						returnValue += "," + categoryId;
					}
				}
			}

			return returnValue;
		}

		public static Dictionary<string, string> ParseTags(string rawFollowCategory)
		{
			var followCategory = ParseHelper.ParseFollowCategory(rawFollowCategory);
			var tags = new Dictionary<string, string>();
			// Ids the app follows now but the new text lacks get "0" beside the "1" entries.
			// Except leaves out every followed id, so the two loops never add the same key.
			var unFollow = App.Current.CategoryIdFollowed.Except(followCategory);

			foreach (var item in followCategory)
			{
				tags.Add(item.ToString(), "1");
			}

			foreach (var item in unFollow)
			{
				tags.Add(item.ToString(), "0");
			}

			return tags;
		}

		public static List<string> ParseTags()
		{
			return Constants.IdentifiedCategories.Select(x => x.ToString()).ToList();
		}

		public static string ToCountryName(this string countryCode, List<Country> countries)
		{
			if (string.IsNullOrWhiteSpace(countryCode))
			{
				return string.Empty;
			}

			return countries.FirstOrDefault(x => x.CountryCode.Equals(countryCode, System.StringComparison.OrdinalIgnoreCase))?.CountryName ?? string.Empty;
		}

		public static string ToAnalyticLink(this string link)
		{
			var indexOfSite = link.IndexOf("a.example", System.StringComparison.Ordinal);
			if (indexOfSite != -1)
			{
				var removeLength = indexOfSite + 9;
				link = link.Remove(0, removeLength);
			}

			var indexOfAndroidSite = link.IndexOf("a.example", System.StringComparison.Ordinal);
			if (indexOfAndroidSite != -1)
			{
				var removeLength = indexOfAndroidSite + 9;
				link = link.Remove(0, removeLength);
			}

			return link;
		}

		public static string NormalizeKey(this string key)
		{
			return key.Replace(":", string.Empty).Replace("/", string.Empty).Trim();
		}

		public static string ToGravatar(this string email)
		{
			if (string.IsNullOrWhiteSpace(email))
			{
				return "https://secure.gravatar.com/avatar";
			}

			// The address is trimmed and lower-cased before hashing, so differently cased or
			// padded forms of one email map to the same avatar.
			return "https://secure.gravatar.com/avatar/" + email.Trim().ToLowerInvariant().GetHash() + "?s=96&d=mm&r=g";
		}

		private static string GetHash(this string data)
		{
			var provider = PCLCrypto.WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(PCLCrypto.HashAlgorithm.Md5);
			byte[] hashData = provider.HashData(System.Text.Encoding.UTF8.GetBytes(data));

			// Each byte becomes two lower-case hex digits, so the 16-byte MD5 result gives a
			// 32-character string.
			string hash = string.Empty;
			foreach (byte x in hashData)
			{
				hash += string.Format("{0:x2}", x);
			}

			return hash;
		}
	}

	/// <summary>
	/// Two news rows are equal when their NewsId matches, whatever their other fields hold. The
	/// hash is the id itself, which keeps equal rows together.
	/// </summary>
	public class PostEqualityParity : IEqualityComparer<NewsTable>
	{
		public bool Equals(NewsTable x, NewsTable y)
		{
			return x.NewsId == y.NewsId;
		}

		public int GetHashCode(NewsTable obj)
		{
			return obj.NewsId;
		}
	}
}

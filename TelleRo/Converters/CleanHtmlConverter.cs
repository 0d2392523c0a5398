using TelleRo.Helpers;
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TelleRo.Converters
{
  
  public class CleanHtmlConverter : IValueConverter
  {
	
	public object Convert(object value, Type targetType
							, object parameter, CultureInfo culture)
	{
	  
	  var data = (string)value;
	  if (string.IsNullOrWhiteSpace(data))
	  {
		return (data);
	  }

	  // Tags are stripped before Word cleanup and decoding runs last, so decoded "&lt;" text is
	  // not removed as markup.
	  return (WebUtility.HtmlDecode(ParseHelper.FixEntities(ParseHelper.CleanWordHtml(Regex.Replace(data, "<.*?>", string.Empty)))));
	}

	
	/// <summary>
	/// One-way converter; edits are never written back.
	/// </summary>
	public object ConvertBack(object value, Type targetType
							  , object parameter, CultureInfo culture)
	{
	  return (null);
	}
  }
}

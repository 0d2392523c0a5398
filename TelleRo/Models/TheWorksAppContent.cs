/*
 * Holds a description and a list of images, each with an image string, a caption and a
 * WebViewSource that a WebView can load.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TelleRo.Models
{
    public class TheWorksAppContent
    {
        public string Description { get; set; }
        public List<TheWorksImages> Images { get; set; }
    }

    public class TheWorksImages
    {
        public string Image { get; set; }
        public string Caption { get; set; }
        public WebViewSource WebViewSource { get; set; }
    }
}

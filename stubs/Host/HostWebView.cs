// Stands in for ChartBuilder.XForms.Droid's CustomWebViewRenderer: the platform's web view shows a local page as its text and links, and a tapped
// chartbuilder:// link goes to the app as the renderer's client hands it on (an ACTION_VIEW intent that the single-instance
// activity passes to SendOnAppLinkRequestReceived).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ChartBuilder.Host
{
    public static class HostWebView
    {
        private static readonly Regex Block = new Regex(@"<(?:br|/?(?:p|div|h[1-6]|li|body))\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Link = new Regex(@"<a\b[^>]*href=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // The page's lines in order: a text, or a link's text with its address.
        public static List<(string Text, string Link)> Read(WebView view)
        {
            var lines = new List<(string Text, string Link)>();
            var url = (view.Source as UrlWebViewSource)?.Url;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsFile || !File.Exists(uri.LocalPath))
            {
                lines.Add(($"(web page not available: {url})", null));
                return lines;
            }
            void Text(string html)
            {
                var text = Plain(html);
                if (text.Length > 0)
                    lines.Add((text, null));
            }
            var page = Regex.Replace(File.ReadAllText(uri.LocalPath), @"<(head|script|style)\b.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (var block in Block.Split(page))
            {
                var at = 0;
                foreach (Match link in Link.Matches(block))
                {
                    Text(block.Substring(at, link.Index - at));
                    lines.Add((Plain(link.Groups[2].Value), WebUtility.HtmlDecode(link.Groups[1].Value)));
                    at = link.Index + link.Length;
                }
                Text(block.Substring(at));
            }
            return lines;
        }

        private static string Plain(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")), @"\s+", " ").Trim();

        // A tap on a link: the app's own links go to the app, any other page opens in the web view.
        public static void Open(WebView view, string link)
        {
            if (link.StartsWith("chartbuilder"))
                Application.Current.SendOnAppLinkRequestReceived(new Uri(link));
            else
                view.Source = new UrlWebViewSource { Url = new Uri(new Uri(((UrlWebViewSource)view.Source).Url), link).AbsoluteUri };
        }
    }
}

/*
 * Downloads and parses an RSS or Atom feed from a URI. It returns null when
 * NetworkAvailabe.IsInternetConnected reports false for a fixed address, or when fetching or
 * parsing throws.
 */
using System;
using System.ServiceModel.Syndication;
using System.Xml;

namespace DogaRec.Common
{
    internal class Rss
    {
        public static SyndicationFeed Get(string uri)
        {
            SyndicationFeed feed = null;

            try
            {
                if (!NetworkAvailabe.IsInternetConnected("https://dogaradi.example/"))
                    return null;

                using (XmlReader xreader = XmlReader.Create(uri))
                {
                    feed = SyndicationFeed.Load(xreader);
                }
            }
            catch (Exception ex)
            {
                var t = ex.Source;
            }

            return feed;
        }

    }
}

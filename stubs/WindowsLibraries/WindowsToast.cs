// Stand-in for the WinRT toast API (Windows.UI.Notifications, Windows.Data.Xml.Dom, Windows.Foundation)
// that Common/Toast.cs calls; its contracts package is not served for net48. The XML classes work
// over System.Xml; ToastNotifier.Show shows nothing and only writes the toast to the trace.
using System.Diagnostics;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : System.Xml.XmlDocument
    {
        public string GetXml()
        {
            return OuterXml;
        }

        // Elements are made as this namespace's XmlElement, so a cast of SelectSingleNode's node works.
        public override System.Xml.XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return new XmlElement(prefix, localName, namespaceURI, this);
        }
    }

    public class XmlElement : System.Xml.XmlElement
    {
        protected internal XmlElement(string prefix, string localName, string namespaceURI, System.Xml.XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public enum ToastTemplateType
    {
        ToastImageAndText02 = 1,
    }

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }

        public event Windows.Foundation.TypedEventHandler<ToastNotification, object> Activated;
    }

    public class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            Trace.WriteLine(applicationId + ": " + notification.Content.GetXml());
        }
    }

    public static class ToastNotificationManager
    {
        /// <summary>
        /// The template's XML as Windows gives it (ToastImageAndText02: one image, two texts).
        /// </summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<toast><visual><binding template=\"" + type + "\"><image id=\"1\" src=\"\"/>"
                + "<text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return doc;
        }

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}

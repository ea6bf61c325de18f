/*
 * Renders a message that must itself be XML. It parses the message, stamps the root with the UTC
 * time, local and external IPv4 addresses and the computer name, copies the event's "count"
 * property onto a required alert child, and writes the result raw.
 */
using System;
using log4net.Core;
using log4net.Layout;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.Linq;
using log4net.Util;

namespace PrisaZa.Log4NetExtenstions.Layout {
    public class XmlAlertLayout : XmlLayoutBase {
        static readonly object FormatLock = new object();

        protected override void FormatXml(XmlWriter writer, LoggingEvent loggingEvent) {
            if (loggingEvent == null) { throw new ArgumentNullException("loggingEvent"); }
            if (writer == null) { throw new ArgumentNullException("writer"); }

            var renderedMessage = loggingEvent.RenderedMessage;
            // An empty message fails here, outside the try, so it is not wrapped.
            if (string.IsNullOrEmpty(renderedMessage)) {
                throw new NullReferenceException("renderedMessage");
            }

            try {
                var xml = XElement.Parse(renderedMessage);
                xml.SetAttributeValue("ts_utc", (SqlDateTime)loggingEvent.TimeStamp.ToUniversalTime());
                xml.SetAttributeValue("ip_local", LocalIP4.Get());
                // ExternalIpAddress caches its result, so only the first call or a failed earlier
                // lookup reaches the network.
                xml.SetAttributeValue("ip_external", ExternalIpAddress.Get());
                xml.SetAttributeValue("computer_name", System.Windows.Forms.SystemInformation.ComputerName);

                var alert = xml.Element("alert");
                if (alert == null) { throw new Exception("'alert' element not found."); }
                var properties = (ReadOnlyPropertiesDictionary)loggingEvent.Properties;
                alert.SetAttributeValue("count", properties["count"]);

                lock (FormatLock) {
                    writer.WriteRaw(xml.ToString());
                }
            } catch(Exception e) {
                // Any parse, lookup or missing-element failure is rethrown with the original
                // message text.
                throw new ArgumentException(renderedMessage, e);
            }
        }
    }
}

/*
 * Builds a heartbeat message that reports a UTC timestamp, a version, a service name and the
 * current text of every GND log as one XML element. Version, ServiceName and the GndLogMessage
 * holder are static, so every instance reports the same values, and assigning them affects all
 * later messages. Only the timestamp belongs to the instance. ToXml assembles the element and
 * ToXmlString returns its text.
 */
using System;
using System.Xml.Linq;
using EventAggregatorModel;

namespace AlohaRelay.Model.Messages
{
    public class AliveMessage : IMessage, IEventAggregatorItem
    {
        public AliveMessage()
        {
            // Captured once at construction, so a message serialized later still reports its
            // creation time rather than its send time.
            DateTime = DateTime.UtcNow;
        }

        public static string Version { get; set; }
        public static string ServiceName { get; set; }
        public DateTime DateTime { get; set; }

        /// <summary>
        /// This one holder is shared by every alive message, so replacing it or calling ClearLogs
        /// on it changes what all later messages report.
        /// </summary>
        public static GndLogMessage GndLogMessage { get; set; } = new GndLogMessage();


        public bool IsSynchRequired()
        {
            // Alive messages never ask for synchronization.
            return false;
        }

        public XNode ToXml()
        {

            var root = new XElement("AliveMessage");
            root.Add(new XAttribute("UtcTime", DateTime));
            // XAttribute rejects a null value, so Version and ServiceName must be assigned before
            // the first call or serialization throws.
            root.Add(new XAttribute("Version", Version));
            root.Add(new XAttribute("ServiceName", ServiceName));

            var gndLogs = new XElement("GNDLog");
            // Each log builder is written in full as one attribute of the nested GNDLog element,
            // so an attribute's text holds everything appended since the last ClearLogs.
            gndLogs.Add(new XAttribute("GeneralGndLog", GndLogMessage.GeneralGndLog.ToString()));
            gndLogs.Add(new XAttribute("CompLog", GndLogMessage.CompLog.ToString()));
            gndLogs.Add(new XAttribute("TenderLog", GndLogMessage.TenderLog.ToString()));
            gndLogs.Add(new XAttribute("EmployeeLog", GndLogMessage.EmployeeLog.ToString()));
            gndLogs.Add(new XAttribute("PromotionLog", GndLogMessage.PromotionLog.ToString()));
            gndLogs.Add(new XAttribute("OrderLog", GndLogMessage.OrderLog.ToString()));
            gndLogs.Add(new XAttribute("TaxLog", GndLogMessage.TaxLog.ToString()));
            gndLogs.Add(new XAttribute("ItemLog", GndLogMessage.ItemLog.ToString()));
            gndLogs.Add(new XAttribute("GChkInfoLog", GndLogMessage.GChkInfoLog.ToString()));
            gndLogs.Add(new XAttribute("GndSaleLog", GndLogMessage.GndSaleLog.ToString()));
            gndLogs.Add(new XAttribute("GndTurnLog", GndLogMessage.GndTurnLog.ToString()));
            gndLogs.Add(new XAttribute("GndItemLog", GndLogMessage.GndItemLog.ToString()));
            gndLogs.Add(new XAttribute("GndVoidLog", GndLogMessage.GndVoidLog.ToString()));
            gndLogs.Add(new XAttribute("GndLineLog", GndLogMessage.GndLineLog.ToString()));
            gndLogs.Add(new XAttribute("GndTndrLog", GndLogMessage.GndTndrLog.ToString()));
            root.Add(gndLogs);

            return root; 
        }

        public string ToXmlString()
        {
            return ToXml().ToString();
        }
    }
}

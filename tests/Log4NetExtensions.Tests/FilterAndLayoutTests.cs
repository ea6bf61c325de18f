/*
 * Exercises the library's filters, layout and address helpers against in-memory log4net
 * repositories. Each test builds its own repository through Log4NetHost.Configure with one
 * MemoryAppender, logs messages and inspects the captured events or their formatted text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Layout;
using PrisaZa.Log4NetExtenstions;
using Xunit;

namespace Log4NetExtensions.Tests
{
    public class FilterAndLayoutTests
    {
        /// <summary>
        /// Throttle filter with threshold 1, shared by two tests; in the throttle test a 1200 ms
        /// pause lets a repeat through.
        /// </summary>
        private const string Throttle = "<filter type=\"PrisaZa.Log4NetExtenstions.Filter.SimpleThrottleFilter, PrisaZa.Log4NetExtenstions\"><threshold value=\"1\" /></filter>";

        /// <summary>
        /// Wraps the XML in an appender named test, which the root logger references; Single
        /// expects exactly one appender in the repository.
        /// </summary>
        private static MemoryAppender Memory(string inside, out ILog log)
        {
            var repository = Log4NetHost.Configure("<appender name=\"test\" type=\"log4net.Appender.MemoryAppender\">" + inside + "</appender>", out log);
            return (MemoryAppender)repository.GetAppenders().Single();
        }

        [Fact]
        public void SimpleThrottleFilterLetsARepeatThroughOnlyAfterTheThresholdAndCountsIt()
        {
            var memory = Memory(Throttle, out var log);
            log.Error("disk full");
            log.Error("disk full");
            log.Error("other");
            Thread.Sleep(1200);
            log.Error("disk full");

            var events = memory.GetEvents();
            // The immediate repeat is dropped while a different message passes; after the pause
            // the repeat passes again.
            Assert.Equal(new[] { "disk full", "other", "disk full" }, events.Select(e => e.RenderedMessage));
            // Counts are longs; the later disk full carries 2 where earlier events carry 1.
            Assert.Equal(new object[] { 1L, 1L, 2L }, events.Select(e => e.Properties["count"]));
        }

        [Fact]
        public void AndFilterAcceptsOnlyWhenEveryChildAccepts()
        {
            // The trailing DenyAllFilter drops anything the AndFilter does not accept, leaving
            // only events matching both children.
            var memory = Memory(
                "<filter type=\"PrisaZa.Log4NetExtenstions.Filter.AndFilter, PrisaZa.Log4NetExtenstions\"><acceptOnMatch value=\"true\" />" +
                "<filter type=\"log4net.Filter.LevelMatchFilter\"><levelToMatch value=\"ERROR\" /></filter>" +
                "<filter type=\"log4net.Filter.StringMatchFilter\"><stringToMatch value=\"disk\" /></filter></filter>" +
                "<filter type=\"log4net.Filter.DenyAllFilter\" />", out var log);
            log.Error("disk full");
            log.Warn("disk almost full");
            log.Error("cpu hot");

            // disk full is ERROR and contains disk; the warning fails the level match and cpu hot
            // fails the string match.
            Assert.Equal(new[] { "disk full" }, memory.GetEvents().Select(e => e.RenderedMessage));
        }

        [Fact]
        public void XmlAlertLayoutAddsTheHostFieldsAndTheCountAndNeedsAnAlert()
        {
            var memory = Memory(Throttle + "<layout type=\"PrisaZa.Log4NetExtenstions.Layout.XmlAlertLayout, PrisaZa.Log4NetExtenstions\" />", out var log);
            log.Error("<event><alert source=\"disk\" /></event>");
            log.Error("<event><warning /></event>");
            var events = memory.GetEvents();

            var text = new StringWriter();
            memory.Layout.Format(text, events[0]);
            var xml = XElement.Parse(text.ToString());
            Assert.NotNull(xml.Attribute("ts_utc"));
            Assert.Equal(LocalIP4.Get(), (string)xml.Attribute("ip_local"));
            Assert.Equal(Log4NetHost.ExternalIp, (string)xml.Attribute("ip_external"));
            Assert.Equal(Environment.MachineName, (string)xml.Attribute("computer_name"));
            Assert.Equal("1", (string)xml.Element("alert").Attribute("count"));

            // An event whose XML has no alert element makes Format throw.
            Assert.Throws<ArgumentException>(() => memory.Layout.Format(new StringWriter(), events[1]));
        }

        [Fact]
        public void ExternalIpAddressReadsTheConfiguredPageAndTheServiceGivesNullOnFailure()
        {
            Log4NetHost.ServeExternalIpPage();
            Assert.Equal(Log4NetHost.ExternalIp, ExternalIpAddress.Get());
            // The probe listener behind FreePort is already stopped, so nothing answers there and
            // Get returns null rather than throwing.
            var closed = new ExternalIpAddressService { CheckAt = "http://127.0.0.1:" + Log4NetHost.FreePort() + "/", ReponseParserRegex = @"\d+" };
            Assert.Null(closed.Get());
        }

        [Fact]
        public void LocalIP4IsAnIPv4Address()
        {
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(LocalIP4.Get()).AddressFamily);
        }
    }
}

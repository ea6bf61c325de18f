/*
 * Gives each test a freshly configured log4net repository and a loopback HTTP page reporting a
 * fixed external address. ServeExternalIpPage starts the listener once and rewrites the app's
 * configuration file so the external-IP settings point at it; Configure calls it first, and Answer
 * serves each request the same body.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using log4net;
using log4net.Repository;

namespace Log4NetExtensions.Tests
{
    /// <summary>
    /// Configures a fresh log4net repository from XML as the host loads it, and serves the loopback
    /// page that ExternalIPSourceAddress points at.
    /// </summary>
    internal static class Log4NetHost
    {
        /// <summary>
        /// Written into the page body and expected by the tests as the external address.
        /// </summary>
        public const string ExternalIp = "203.0.113.7";
        private static HttpListener page;

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Points the external-IP settings at a loopback page, once for the whole run.</summary>
        public static void ServeExternalIpPage()
        {
            // The lock and null check make setup run once even under concurrent calls.
            lock (typeof(Log4NetHost))
            {
                if (page != null)
                {
                    return;
                }
                var url = "http://127.0.0.1:" + FreePort() + "/";
                page = new HttpListener();
                page.Prefixes.Add(url);
                page.Start();
                page.BeginGetContext(Answer, null);
                // Loads the running app's config file, or starts an empty configuration root if
                // none exists, then replaces appSettings with the two external-IP keys.
                var file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                var config = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("configuration"));
                config.Root.Element("appSettings")?.Remove();
                // The regex picks four dot-separated digit groups out of the page body Answer
                // writes.
                config.Root.AddFirst(new XElement("appSettings",
                    new XElement("add", new XAttribute("key", "ExternalIPSourceAddress"), new XAttribute("value", url)),
                    new XElement("add", new XAttribute("key", "ExternalIPSourceParserRegex"), new XAttribute("value", @"\d+\.\d+\.\d+\.\d+"))));
                config.Save(file);
                // Refreshing appSettings makes the next ConfigurationManager read go back to the
                // saved file.
                ConfigurationManager.RefreshSection("appSettings");
                // Mono keeps the configuration it read at start-up; dropping it makes the next read load the file again.
                var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
                system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
            }
        }

        private static void Answer(IAsyncResult ar)
        {
            var context = page.EndGetContext(ar);
            // Rearming before writing keeps the listener accepting the next request.
            page.BeginGetContext(Answer, null);
            var body = Encoding.ASCII.GetBytes("<html><body>Current IP Address: " + ExternalIp + "</body></html>");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The GUID name gives each call its own repository so tests do not share appenders; the
        /// root sends ALL levels to the appender named test, which the caller's XML must define.
        /// </summary>
        public static ILoggerRepository Configure(string appenders, out ILog log)
        {
            ServeExternalIpPage();
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            var xml = new XmlDocument();
            xml.LoadXml("<log4net>" + appenders + "<root><level value=\"ALL\" /><appender-ref ref=\"test\" /></root></log4net>");
            log4net.Config.XmlConfigurator.Configure(repository, xml.DocumentElement);
            log = LogManager.GetLogger(repository.Name, "test");
            return repository;
        }
    }
}

/*
 * Drives the relay's services directly against the fixture folder and checks what they publish or
 * write. Each test first builds a DBF folder and restarts the configuration. It then calls a
 * service method inside Collect, which records the IMessages published on the shared event
 * aggregator during that call. The tests cover dictionary batching, reading a day folder into one
 * GNDData per check, saving the synch date, the GND read log in the alive message, the order of
 * configuration sources, section targets with the status exchange, and loopback network discovery.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using AlohaRelay.Config;
using AlohaRelay.Model.Dbf.Data;
using AlohaRelay.Model.Messages;
using AlohaRelay.Services;
using AlohaRelay.Services.GNDService;
using EventAggregatorModel;
using Hosts;
using Xunit;

namespace AlohaRelay.Tests
{
    public class RelayDataTests
    {
        /// <summary>
        /// Subscribes a list to every IMessage published while the action runs. Disposing the
        /// subscription afterwards keeps later publishes out of the list. Only messages published
        /// before the action returns are captured.
        /// </summary>
        private static List<IMessage> Collect(Action action)
        {
            var published = new List<IMessage>();
            using (EventAggregator.Instance.Subscribe<IMessage>(published.Add))
            {
                action();
            }
            return published;
        }

        [Fact]
        public void DictionariesBecomeItemCategoryAndPromotionBatches()
        {
            var root = DbfFixtures.CreateDbfFolder();
            // A messageSize of 2 caps each batch at two items, so the three fixture items arrive
            // as batches of 2 and 1.
            DbfFixtures.RestartConfiguration("{ \"messageSize\": 2 }", root);
            using var service = new AlohaDbfService(60);
            service.Init(new AutoResetEvent(false));

            var published = Collect(service.SendDictionariesToController);

            var categories = published.OfType<ItemCategoryMessage>().ToList();
            Assert.Equal(new[] { 2, 1 }, categories.Select(m => m.Items.Count));
            var cola = categories[0].Items.Single(i => i.ItemId == 1);
            // Cola's rate of 8 comes from TAX 1, reached through the item's TaxId of 1.
            Assert.Equal(("Cola", "Drinks", 8.0), (cola.ItemShortName, cola.CategoryName, (double)cola.TaxRate));
            var promotions = published.OfType<PromotionMessage>().Single().Items;
            // Items 2 and 3 each appear once, under the promotion named Lunch, with a version
            // equal to the BTN Id of 100.
            Assert.Equal(new[] { 2, 3 }, promotions.Select(p => p.ItemId).OrderBy(i => i));
            Assert.All(promotions, p => Assert.Equal(("Lunch", 100.0), (p.PromotionName, p.PromotionVersion)));
            // Item 3 takes the rate of TaxId 2.
            Assert.Equal(5.0, (double)promotions.Single(p => p.ItemId == 3).TaxRate);
        }

        [Fact]
        public void AReadyDayFolderBecomesOneGndDataPerCheckAndTheSynchDateIsSaved()
        {
            var root = DbfFixtures.CreateDbfFolder();
            // The fixture's day folder is one day old, which matches this one-day lookback.
            DbfFixtures.RestartConfiguration("{ \"GNDRetrieveFilesPastDays\": 1 }", root);
            var manager = new GNDManager();
            try
            {
                var ready = new AutoResetEvent(false);
                manager.Init(ready);
                // WaitOne(0) tests the event without blocking, so Init must already have set it
                // before returning.
                Assert.True(ready.WaitOne(0));

                // Publishes one GNDData per check. The Cast throws if anything else is published.
                var checks = Collect(manager.HandleNewFilesEvent).Cast<GNDData>().ToList();
                // A second wake-up for the same folder finds the queue empty and reads nothing.
                Assert.Empty(Collect(manager.HandleNewFilesEvent));

                // Checks come in GChkInfo order, 1001 before 1002.
                Assert.Equal(new[] { 1001.0, 1002.0 }, checks.Select(c => c.Checkid));
                Assert.Equal(new[] { false, true }, checks.Select(c => c.IsSynchRequired()));
                var first = checks[0];
                Assert.Equal("Ann Lee", first.EmployeeName);
                Assert.Equal("Cash", first.GndTndrList.Single().Name);
                // Order-mode, tender, tax and comp names are resolved from the ODR, TDR, TAX and
                // CMP tables through the TypeIds on the sale and tender rows.
                Assert.Equal("Dine in", first.GndSaleList.Single(s => s.Type == SaleType.SEAT).OrderMode);
                Assert.Equal("VAT", first.GndSaleList.Single(s => s.Type == SaleType.TAXINFO).TypeName);
                Assert.Equal("Staff", first.GndSaleList.Single(s => s.Type == SaleType.COMP).TypeName);
                // Item details come from ITM; here the assertion checks the chit name of item 1.
                Assert.Equal("COLA", first.GndItemList.Single().ItemDetails.ItemChitName);
                // Check 1002's only sale row resolves TypeId 7 to the PRO name.
                Assert.Equal("Lunch", checks[1].GndSaleList.Single().TypeName);
                Assert.Contains("<GNDData", checks[1].ToXmlString());

                // Writes the business date in yyyy-MM-dd form to GNDSynch.txt in the base
                // directory.
                manager.SynchronizeDataDate();
                Assert.Equal(DbfFixtures.BusinessDate.ToString("yyyy-MM-dd"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GNDSynch.txt")));
            }
            finally
            {
                // Disposing in finally releases the manager even when an assertion fails, before
                // the next test runs.
                manager.Dispose();
            }
        }

        [Fact]
        public void TheAliveMessageCarriesTheLatestGndReadsLogsOnly()
        {
            var root = DbfFixtures.CreateDbfFolder();
            DbfFixtures.RestartConfiguration("{}", root);
            var day = Path.Combine(root, DbfFixtures.BusinessDate.ToString("yyyyMMdd"));
            // The database is used directly and reads the same folder twice.
            var database = new GNDDatabase(new GNDFileExtractor(), false);
            Assert.True(database.ReadData(day));
            Assert.True(database.ReadData(day));

            // Version and ServiceName are static, so they are set before the message is built.
            AliveMessage.Version = AliveMessage.ServiceName = "test";
            var gndLog = ((XElement)new AliveMessage().ToXml()).Element("GNDLog");
            // Two records are logged, the count from the latest read only, not the four from both
            // reads.
            Assert.Equal("GChkInfo.dbf 2 Available;", (string)gndLog.Attribute("GChkInfoLog"));
        }

        [Fact]
        public void ConfigurationComesFromTheFileThenTheNewestBackupThenTheEmbeddedDefault()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // When Configuration.json exists, its values are used.
            Assert.Equal(4242, DbfFixtures.RestartConfiguration("{ \"forwardPort\": 4242, \"dbfDirEnvVarName\": \"RELAY_DBF\" }").ForwardPort);

            // With no file and no backup, the embedded default is used and also written out as
            // Configuration.json.
            var config = DbfFixtures.RestartConfiguration(null);
            Assert.Equal(5112, config.ForwardPort);
            Assert.Equal("IBERDIR", config.DbfDirEnvVarName);
            Assert.Contains("\"messageSize\": 100", File.ReadAllText(Path.Combine(baseDirectory, "Configuration.json")));

            // The backup writes below rely on ConfigJsonBackup existing after the previous start,
            // because WriteAllText does not create folders.
            File.Delete(Path.Combine(baseDirectory, "Configuration.json"));
            var backups = Path.Combine(baseDirectory, "ConfigJsonBackup");
            File.WriteAllText(Path.Combine(backups, "old.json"), "{ \"forwardPort\": 1111 }");
            // Backdating old.json by a day makes new.json the newest by write time.
            File.SetLastWriteTime(Path.Combine(backups, "old.json"), DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(backups, "new.json"), "{ \"forwardPort\": 2222 }");
            var instance = typeof(AlohaRelayConfiguration).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            instance.SetValue(null, null);
            // The newest backup supplies the port and is copied back into Configuration.json.
            Assert.Equal(2222, AlohaRelayConfiguration.Instance.ForwardPort);
            Assert.Contains("2222", File.ReadAllText(Path.Combine(baseDirectory, "Configuration.json")));

            // A thread that asks while another is still starting gets the whole configuration: the
            // start is held reading Configuration.json from a pipe until the second thread has asked.
            var configJson = Path.Combine(baseDirectory, "Configuration.json");
            File.Delete(configJson);
            // mkfifo needs a Unix-like host. Opening a FIFO for reading blocks until a writer
            // opens it, so the starter thread stalls inside its Instance call.
            System.Diagnostics.Process.Start("mkfifo", configJson).WaitForExit();
            instance.SetValue(null, null);
            var starter = new Thread(() => _ = AlohaRelayConfiguration.Instance);
            starter.Start();
            // Each sleep gives a thread time to reach its Instance call before the next step.
            Thread.Sleep(300);
            string seen = null;
            var second = new Thread(() => seen = AlohaRelayConfiguration.Instance.DbfDirEnvVarName);
            second.Start();
            Thread.Sleep(300);
            // Writing "{}" releases the blocked read. The second thread must then see the default
            // variable name rather than a partly built object.
            File.WriteAllText(configJson, "{}");
            starter.Join();
            second.Join();
            // The FIFO is removed so later restarts find an ordinary path.
            File.Delete(configJson);
            Assert.Equal("IBERDIR", seen);
        }

        /// <summary>
        /// Builds an AlohaSpyRelay section with a status target at url and a data target at url
        /// plus "data", then feeds it to ConfigSectionHandler.Create. RelayTests also uses it.
        /// </summary>
        internal static void LoadTargets(string url)
        {
            var section = new XmlDocument();
            section.LoadXml($"<AlohaSpyRelay><WSDBTargets><WSDBTarget type=\"status\" value=\"{url}\" /><WSDBTarget type=\"data\" value=\"{url}data\" /></WSDBTargets></AlohaSpyRelay>");
            new ConfigSectionHandler().Create(null, null, section.DocumentElement);
        }

        [Fact]
        public void TheSectionsTargetsGetTheOptionsAndTheStatusExchangeNamesTheController()
        {
            DbfFixtures.RestartConfiguration("{}");
            var port = DbfFixtures.FreePort();
            LoadTargets($"http://127.0.0.1:{port}/");
            var config = AlohaRelayConfiguration.Instance;
            // The data target comes back with the option suffix shown. No updater target is given,
            // so WSUpdater stays empty.
            Assert.Equal($"http://127.0.0.1:{port}/data;zip;encrypt;minsize=1024;key=ENCRYPTION_KEY_PLACEHOLDER;dbCommandTimeout=60", config.WSData);
            Assert.Equal(string.Empty, config.WSUpdater);

            // With nothing listening on the port, the exchange returns null.
            Assert.Null(new DCConnector().StatusExchange(3));
            // Once a DataCollector listens, the exchange returns its ID and address.
            using var collector = new DataCollector(port, "ENCRYPTION_KEY_PLACEHOLDER", "127.0.0.1", "C1");
            var controller = new DCConnector().StatusExchange(3);
            Assert.Equal(("C1", "127.0.0.1"), (controller.ID, controller.Address));
        }

        [Fact]
        public void NetworkDiscoveryFindsTheControllerOnLoopback()
        {
            var port = DbfFixtures.FreePort();
            // Discovery is aimed at a loopback port where the Controller answers as store-9.
            DbfFixtures.RestartConfiguration("{}").DiscoveryTarget = new IPEndPoint(IPAddress.Loopback, port);
            using var responder = new Controller(DbfFixtures.FreePort(), port, "store-9");
            var discoverer = NetworkDiscovery.GetDiscoverer();
            var finished = new ManualResetEventSlim();
            discoverer.DiscoveryFinished += (sender, e) => finished.Set();

            discoverer.DiscoverNetwork(1500, 2000);

            // Waits up to 10 seconds for DiscoveryFinished; exactly one controller is expected in
            // the result.
            Assert.True(finished.Wait(10000));
            var found = Assert.Single(discoverer.Result);
            Assert.Equal(("store-9", "127.0.0.1"), (found.ID, found.Address));
        }
    }
}

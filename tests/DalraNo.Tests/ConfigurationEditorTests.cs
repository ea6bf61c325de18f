/*
 * Exercises the configuration editor's shared settings object, ConfigurationProperties.Default.
 * Templates are loaded into it from embedded resources, and the writer and loader round-trip it
 * through a JSON file. Page view models edit it, while MainViewModel's warning shows whether it
 * differs from the snapshot that DiscardChanges restores. The last test checks the password
 * verifier against a stored hash. Tests run one at a time because they all change that object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DalraNo.Configuration;
using DalraNo.Helpers.Password;
using DalraNo.Infrastructure;
using DalraNo.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalraNo.Tests
{
    public class ConfigurationEditorTests
    {
        private static ConfigurationProperties Settings => ConfigurationProperties.Default;

        /// <summary>
        /// Resource names take the form DalraNo.Configuration.Templates.&lt;name&gt;.json.
        /// </summary>
        private static void LoadTemplate(string name) => ConfigurationManager.LoadTemplateConfiguration($"DalraNo.Configuration.Templates.{name}.json");

        [Theory]
        [InlineData("DefaultTCPWithGND", "tcp", true)]
        [InlineData("DefaultTCPNoGND", "tcp", false)]
        [InlineData("DefaultSPWithGND", "sp", true)]
        [InlineData("DefaultSPNoGND", "sp", false)]
        public void EachTemplateLoadsIntoTheSettings(string template, string outputPort, bool readGnd)
        {
            LoadTemplate(template);
            Assert.Equal((outputPort, readGnd), (Settings.outputPort, Settings.readGNDFiles));
            // The two selection flags follow outputPort.
            Assert.Equal((outputPort == "tcp", outputPort == "sp"), (Settings.isTcpSelected, Settings.isSpSelected));
            Assert.Equal((5112, 3, 14400, "IBERDIR"), (Settings.forwardPort, Settings.SettingMaxAttemptsToSendGNDData, Settings.SendAliveMessageInterval, Settings.dbfDirEnvVarName));
            // Loading a template leaves no unsaved changes.
            Assert.False(Settings.UnsavedChanges);
        }

        [Fact]
        public void TheWritersFileLoadsBackToTheSameSettings()
        {
            LoadTemplate("DefaultSPWithGND");
            Settings.forwardPort = 6000;
            Settings.SettingMaxAttemptsToSendGNDData = 7;
            Settings.recipientIpAddress = "127.0.0.1";
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Configuration.json");
            new ConfigurationWriter().SaveConfiguration(file);
            // The file uses the key MaxAttemptsToSendGNDData for the
            // SettingMaxAttemptsToSendGNDData property.
            Assert.Contains("\"MaxAttemptsToSendGNDData\": 7", File.ReadAllText(file));

            // Loading another template first overwrites the checked values, so the assertions
            // below pass only if the file restores them.
            LoadTemplate("DefaultTCPNoGND");
            new ConfigurationLoader().LoadConfiguration(file);

            Assert.Equal((6000, 7, "127.0.0.1", "sp", true), (Settings.forwardPort, Settings.SettingMaxAttemptsToSendGNDData, Settings.recipientIpAddress, Settings.outputPort, Settings.isSpSelected));
        }

        [Fact]
        public void APageEditShowsTheWarningUntilTheValueReturnsAndDiscardRestoresTheSnapshot()
        {
            LoadTemplate("DefaultTCPWithGND");
            var main = new MainViewModel();
            Assert.False(main.WarningVisibility);

            // Each page's code-behind makes its own view model, as the window does on every visit.
            new GndPageViewModel().GndRetrieveFilesPastDays = 9;
            // Every page shares the same settings object, so a change on any page reaches the main
            // warning.
            Assert.True(main.WarningVisibility);
            // Setting the value back to the template's 0 clears the warning.
            new GndPageViewModel().GndRetrieveFilesPastDays = 0;
            Assert.False(main.WarningVisibility);

            new DatabasePageViewModel().MessageSize = 5;
            var output = new OutputPageViewModel();
            // Choosing serial sets outputPort to sp and clears the TCP flag.
            output.IsSpSelected = true;
            Assert.Equal("sp", Settings.outputPort);
            Assert.False(Settings.isTcpSelected);
            Assert.True(main.WarningVisibility);
            // The radio group then unchecks TCP; serial stays chosen.
            output.IsTcpSelected = false;
            Assert.Equal(("sp", true), (Settings.outputPort, Settings.isSpSelected));
            // Pages that change a setting and change it back leave the warning to the pages that still differ.
            var general = new GeneralPageViewModel();
            // SnifferMode is flipped through one view model and flipped back through a fresh one,
            // which leaves it at its template value.
            general.SnifferMode = !general.SnifferMode;
            new GeneralPageViewModel().SnifferMode = !general.SnifferMode;
            new GndPageViewModel().GndRetrieveFilesPastDays = 0;
            // The warning stays on because the message size and output port still differ from the
            // snapshot.
            Assert.True(main.WarningVisibility);

            // Restores the snapshot taken at template load: message size 100 and TCP output.
            ConfigurationManager.DiscardChanges();
            Assert.Equal((100, "tcp", true, false), (Settings.messageSize, Settings.outputPort, Settings.isTcpSelected, Settings.isSpSelected));
            Assert.False(main.WarningVisibility);
        }

        [Fact]
        public void TheVerifierAcceptsOnlyTheConfiguredPassword()
        {
            Settings["PasswordHash"] = "";
            // An empty stored hash rejects even an empty password.
            Assert.False(PasswordVerifier.VerifyPassword(""));
            // The stored hash is the lowercase hex SHA-256 of the UTF-8 password, so a
            // one-character difference fails.
            Settings["PasswordHash"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("open sesame"))).ToLowerInvariant();
            Assert.True(PasswordVerifier.VerifyPassword("open sesame"));
            Assert.False(PasswordVerifier.VerifyPassword("open sesame!"));
        }
    }
}

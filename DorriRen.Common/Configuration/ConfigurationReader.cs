/*
 * Reads the profiles JSON file from a path relative to the current working directory and returns
 * one named profile or the selected profile name. Nothing is cached, so every call rereads and
 * deserializes the whole file.
 */
using Newtonsoft.Json;
using System.IO;

namespace DorriRen.Common.Configuration
{
    public static class ConfigurationReader
    {
        const string ConfigurationFileName = "configuration.profiles.json";

        public static Profile GetProfile(string name)
        {
            var json = File.ReadAllText(ConfigurationFileName);

            ConfigurationModel configuration = JsonConvert.DeserializeObject<ConfigurationModel>(json);

            // The ?. guards only a file that deserializes to null; a name missing from Profiles
            // throws rather than returning null.
            return configuration?.Profiles[name];
        }

        public static string SelectedProfile
        {
            get
            {
                var json = File.ReadAllText(ConfigurationFileName);

                ConfigurationModel configuration = JsonConvert.DeserializeObject<ConfigurationModel>(json);

                return configuration?.SelectedProfile;
            }
        }
    }
}

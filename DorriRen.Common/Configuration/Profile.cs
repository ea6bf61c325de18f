/*
 * Holds named connection settings; Create loads one by name through ConfigurationReader, rereading
 * the file each call.
 */
namespace DorriRen.Common.Configuration
{
    public class Profile
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }

        public static Profile Create(string name)
        {
            return ConfigurationReader.GetProfile(name);
        }
    }
}

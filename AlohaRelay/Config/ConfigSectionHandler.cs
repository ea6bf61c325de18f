/*
 * Lets the .NET configuration system build this section from the shared AlohaRelayConfiguration
 * instance, loading the XML-derived settings again from the given node.
 */
using System.Xml;
using System.Configuration;


namespace AlohaRelay.Config
{
    public class ConfigSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            AlohaRelayConfiguration config = AlohaRelayConfiguration.Instance;

            if (section != null)
            {
                config.Load(section);
            }

            return config;
        }
    }
}

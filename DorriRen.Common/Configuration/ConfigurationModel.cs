/*
 * Shape the profiles JSON deserializes into: the selected profile's name plus profiles keyed by
 * name.
 */
using System.Collections.Generic;

namespace DorriRen.Common.Configuration
{
    public class ConfigurationModel
    {
        public string SelectedProfile { get; set; }
        public IDictionary<string, Profile> Profiles { get; set; }
    }
}

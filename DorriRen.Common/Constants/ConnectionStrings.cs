/*
 * Holds a connection-string key whose value is its own name, "DefaultConnectionString".
 */
namespace DorriRen.Common.Constants
{
    public static class ConnectionStrings
    {
        public const string DefaultConnectionString = nameof(DefaultConnectionString);
    }
}

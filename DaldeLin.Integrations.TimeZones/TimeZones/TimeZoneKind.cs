/*
 * Picks which naming scheme a time zone name is validated against.
 */
namespace DaldeLin.Integrations.TimeZones.TimeZones
{
    public enum TimeZoneKind
    { 
        Windows = 1,
        Iana = 2,
        Rails = 3
    }
}

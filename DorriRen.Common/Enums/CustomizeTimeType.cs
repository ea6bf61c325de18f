/*
 * Lists options for customizing times; default(CustomizeTimeType) is None, the zero value.
 */
namespace DorriRen.Common.Enums
{
    public enum CustomizeTimeType
    {
        None,
        CustomUTC,
        Timezone,
        FromDatabase
    }
}

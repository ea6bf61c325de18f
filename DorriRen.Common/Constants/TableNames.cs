/*
 * Holds the bracketed, schema-qualified SQL name of the raw-data table in the IN schema.
 */
namespace DorriRen.Common.Constants
{
    public static class TableNames
    {
        public const string InRawData = "[IN]._RawData";
    }
}

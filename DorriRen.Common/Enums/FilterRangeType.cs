/*
 * Lists filter range kinds, by Id or by Date; the zero value is None.
 */
namespace DorriRen.Common.Enums
{
    public enum FilterRangeType
    {
        None,
        Id,
        Date
    }
}

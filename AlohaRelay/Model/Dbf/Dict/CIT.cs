/*
 * Links one item id to one category id per row.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class CIT : ModelBase
    {
        [Data]
        public double Category { get; set; }
        [Data]
        public double ItemId { get; set; }
    }
}

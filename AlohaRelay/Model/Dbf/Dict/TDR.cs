/*
 * Tender entry; UpdateTenderNames matches Id to tender TypeId.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class TDR : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }
    }
}

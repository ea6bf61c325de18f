/*
 * Order mode entry; GNDData.UpdateOrderModes matches Id to sale TypeId.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class ODR : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }
    }
}

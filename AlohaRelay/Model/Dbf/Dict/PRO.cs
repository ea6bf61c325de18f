/*
 * Promotion entry, named by UpdateDiscountNames for PROMO sales and type 2 lines.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class PRO : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }
    }
}

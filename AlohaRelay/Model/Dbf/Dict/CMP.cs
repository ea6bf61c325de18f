/*
 * Comp entry, named by UpdateDiscountNames for COMP sales and type 3 lines.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class CMP : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }
    }
}

/*
 * Tax entry; UpdateTaxesNames copies Name into the tax sale records, and Rate is a separate value.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class TAX : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }
        [Data]
        public double Rate { get; set; }
    }
}

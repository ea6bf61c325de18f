/*
 * Item entry. GNDData.UpdateProductNames copies its four name fields into the ItemDetails of a
 * matching GndItem. That method does not read Price or TaxId.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class ITM : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string ShortName { get; set; }
        [Data]
        public string LongName { get; set; }
        [Data]
        public string LongName2 { get; set; }
        [Data]
        public string ChitName { get; set; }
        [Data]
        public double Price { get; set; }
        [Data]
        public double TaxId { get; set; }
    }
}

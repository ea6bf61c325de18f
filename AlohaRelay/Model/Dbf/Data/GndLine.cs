/*
 * Holds one line record as typed properties, most of them tagged with the Data attribute;
 * DiscountName is the one untagged property.
 */
using System;

using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndLine : AlohaRelay.Model.Dbf.Common.ModelBase
    {
        [Data]
        public double Id { get; set; }

        [Data]
        public double Itemid { get; set; }
        
        [Data]
        public int Type { get; set; }
        
        /// <summary>
        /// Nullable, so a record can carry no system date.
        /// </summary>
        [Data]
        public DateTime? SysDate { get; set; }
        
        [Data]
        public int Typeid { get; set; }
        
        [Data]
        public double Price { get; set; }
        
        [Data]
        public double Oprice { get; set; }
        
        [Data]
        public double Amt { get; set; }
        
        [Data]
        public double Checkid { get; set; }

        /// <summary>
        /// Untagged, so any code that picks properties by the Data attribute leaves it out.
        /// </summary>
        public string DiscountName { get; set; }
    }
}

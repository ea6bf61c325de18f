/*
 * Holds one void record: check, employee, manager, item, price and an optional system date.
 */
using System;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndVoid : AlohaRelay.Model.Dbf.Common.ModelBase
    {
        [Data]
        public double Check { get; set; }
        [Data]
        public double Employee { get; set; }
        [Data]
        public double Manager { get; set; }
        /// <summary>
        /// Untagged text beside the numeric Manager; code that selects by the Data attribute skips
        /// it.
        /// </summary>
        public string ManagerName { get; set; }
        [Data]
        public double Item { get; set; }
        [Data]
        public double Price { get; set; }
        [Data]
        public DateTime? SysDate { get; set; }
    }
}

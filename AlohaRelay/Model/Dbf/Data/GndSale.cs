/*
 * Holds one sale record: check, employee, type and amount as doubles, a date, and the open, order
 * and close times each split into an hour and a minute.
 */
using System;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndSale : AlohaRelay.Model.Dbf.Common.ModelBase
    {
        [Data]
        public double Check { get; set; }
        [Data]
        public double Employee { get; set; }
        [Data]
        public double Type { get; set; }
        [Data]
        public double Amount { get; set; }
        /// <summary>
        /// Unlike the nullable SysDate of the other records, this date must hold a value.
        /// </summary>
        [Data]
        public DateTime DOB { get; set; }
        [Data]
        public double TypeId { get; set; }
        /// <summary>
        /// Each hour and minute pair together gives one time of day, e.g. OpenHour 13 with OpenMin
        /// 5 gives 13:05.
        /// </summary>
        [Data]
        public double OpenHour { get; set; }
        [Data]
        public double OpenMin { get; set; }
        [Data]
        public double OrderHour { get; set; }
        [Data]
        public double OrderMin { get; set; }
        [Data]
        public double CloseHour { get; set; }
        [Data]
        public double CloseMin { get; set; }
        /// <summary>
        /// TypeName and OrderMode have no Data attribute, unlike every other property here.
        /// </summary>
        public string TypeName { get; set; }
        public string OrderMode { get; set; }
    }
}

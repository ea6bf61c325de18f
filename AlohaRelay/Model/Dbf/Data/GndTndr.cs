/*
 * Holds one tender record: employee, check, type, amount and tip, dates, an hour and minute, and a
 * string Ident, plus an untagged Name.
 */
using System;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndTndr : AlohaRelay.Model.Dbf.Common.ModelBase
    {
        [Data]
        public double Employee { get; set; }
        [Data]
        public double Check { get; set; }
        /// <summary>
        /// Date always has a value, while SysDate below may be null.
        /// </summary>
        [Data]
        public DateTime Date { get; set; }
        [Data]
        public DateTime? SysDate { get; set; }
        [Data]
        public double Type { get; set; }
        [Data]
        public double TypeId { get; set; }
        [Data]
        public double Amount { get; set; }

        [Data]
        public double Tip { get; set; }
        [Data]
        public double ID { get; set; }
        [Data]
        public double Hour { get; set; }
        [Data]
        public double Minute { get; set; }
        /// <summary>
        /// Ident is the only string among the tagged properties here.
        /// </summary>
        [Data]
        public string Ident { get; set; }

        /// <summary>
        /// Name is untagged, so code that selects by the Data attribute skips it.
        /// </summary>
        public string Name { get; set; }
    }
}

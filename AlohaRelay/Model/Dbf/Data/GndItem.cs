/*
 * One item record on a check: ids, price, quantity, entry time split into hour, minute and second,
 * and an optional system date. GNDData.UpdateProductNames fills its ItemDetails from the ITM
 * dictionary.
 */
using System;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndItem : ModelBase
    {
        [Data]
        public double Check { get; set; }
        [Data]
        public double Employee { get; set; }
        [Data]
        public double Item { get; set; }
        [Data]
        public double Parent { get; set; }
        [Data]
        public double Price { get; set; }
        [Data]
        public double Quantity { get; set; }
        [Data]
        public double Tableid { get; set; }
        [Data]
        public double Etime_hour { get; set; }
        [Data]
        public double Etime_min { get; set; }
        [Data]
        public double Etime_sec { get; set; }
        [Data]
        public double Termid { get; set; }
        [Data]
        public DateTime? SysDate { get; set; }
        /// <summary>
        /// Carries no Data attribute; it stays null unless set, for example by UpdateProductNames
        /// when an ITM matches Item.
        /// </summary>
        public ItemDetails ItemDetails { get; set; }
    }

    [Serializable]
    public class ItemDetails
    {
        /// <summary>
        /// XmlAttribute makes these four names attributes on the ItemDetails element when GNDData
        /// is serialized.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ItemShortName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ItemLongName { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ItemLongName2 { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string ItemChitName { get; set; }

    }
}

/*
 * Turns a flat list of promotion rows into a PromotionMessage element. Each distinct combination
 * of item id, names, price and tax rate becomes one Item element, with a Promotion child for each
 * row in the group. IsSynchRequired always returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EventAggregatorModel;

namespace AlohaRelay.Model.Messages
{
    public class PromotionMessage : IMessage, IEventAggregatorItem
    {
        public List<Promotion> Items { get; set; }
        public bool IsSynchRequired() => false;

        public XNode ToXml()
        {
            var parent = new XElement("PromotionMessage");

            // All seven key fields must be equal for rows to share an Item. LongName2 takes part
            // in grouping but is never written as an attribute.
            var groupByItemQuery =
                from item in Items
                group item by
                new
                {
                    item.ItemId ,
                    item.ShortName ,
                    item.LongName ,
                    item.LongName2,
                    item.ChitName,
                    item.Price,
                    item.TaxRate
                } into g
                select g;
           
            foreach (var grouping in groupByItemQuery)
            {
                var item = new XElement("Item");
                item.Add(new XAttribute("ItemId", grouping.Key.ItemId));
                item.Add(new XAttribute("ItemShortName", grouping.Key.ShortName));
                item.Add(new XAttribute("ItemLongName", grouping.Key.LongName));
                // ChitName is written under the attribute name ItemName.
                item.Add(new XAttribute("ItemName", grouping.Key.ChitName));
                item.Add(new XAttribute("Price", grouping.Key.Price));
                // A null TaxRate is written as 0. Null string fields throw, because XAttribute
                // rejects null values.
                item.Add(new XAttribute("TaxRate", grouping.Key.TaxRate ?? 0.0));
                // Promotion does not override Equals, so Distinct drops only the same object
                // appearing twice. Separate rows with equal values still give separate Promotion
                // elements.
                foreach (Promotion promotion in grouping.Distinct())
                {
                    var promotionGroup = new XElement("Promotion");
                    item.Add(promotionGroup);
                    promotionGroup.Add(new XAttribute("PromotionId", promotion.PromotionId));
                    promotionGroup.Add(new XAttribute("PromotionVersion", promotion.PromotionVersion));
                    promotionGroup.Add(new XAttribute("PromotionName", promotion.PromotionName));
                }

                parent.Add(item);
            }

            return parent;
        }

        public string ToXmlString() => this.ToXml().ToString();
    }

    /// <summary>
    /// Price is decimal here, unlike the double Price in ItemCategory.
    /// </summary>
    public class Promotion
    {
        public int PromotionId { get; set; }
        public string PromotionName { get; set; }
        public int ItemId { get; set; }
        public string ShortName { get; set; }
        public decimal Price { get; set; }
        public double PromotionVersion { get; internal set; }
        public string ChitName { get; internal set; }
        public string LongName { get; internal set; }
        public string LongName2 { get; internal set; }
        public double? TaxRate { get; internal set; }
    }
}

/*
 * Turns a flat list of item-category rows into an ItemCategoryMessage element. Each distinct
 * combination of item id, names, price and tax rate becomes one Item element, with a Category
 * child for every row in that group. IsSynchRequired always returns false.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using EventAggregatorModel;

namespace AlohaRelay.Model.Messages
{
    public class ItemCategoryMessage : IMessage, IEventAggregatorItem
    {
        public List<ItemCategory> Items { get; set; }
        public bool IsSynchRequired() => false;

        public XNode ToXml()
        {
            var parent = new XElement("ItemCategoryMessage");

            // The anonymous-type key compares all seven fields. Two rows for item 5, one priced
            // 2.5 and one 3.0, therefore produce two separate Item elements.
            var groupByItemQuery =
                from item in Items
                group item by
                new
                {
                    item.ItemId,
                    item.ItemShortName,
                    item.ItemLongName,
                    item.ItemLongName2,
                    item.ItemChitName,
                    item.Price,
                    item.TaxRate
                } into g
                select g;
            foreach (var grouping in groupByItemQuery)
            {
                var item = new XElement("Item");
                // XAttribute rejects a null value, so every name field must be non-null. Only
                // TaxRate is defaulted.
                item.Add(new XAttribute("ItemId", grouping.Key.ItemId));
                item.Add(new XAttribute("ItemShortName", grouping.Key.ItemShortName));
                item.Add(new XAttribute("ItemLongName", grouping.Key.ItemLongName));
                item.Add(new XAttribute("ItemLongName2", grouping.Key.ItemLongName2));
                item.Add(new XAttribute("ItemChitName", grouping.Key.ItemChitName));

                // A missing tax rate is written as 0.
                item.Add(new XAttribute("ItemTaxRate", grouping.Key.TaxRate ?? 0.0));
                item.Add(new XAttribute("Price", grouping.Key.Price));

                // Rows are not deduplicated, so a repeated row gives a repeated Category element.
                foreach (ItemCategory itemCategory in grouping)
                {
                    var itemMenuGroup = new XElement("Category");
                    item.Add(itemMenuGroup);
                    itemMenuGroup.Add(new XAttribute("CategoryId", itemCategory.CategoryId));
                    itemMenuGroup.Add(new XAttribute("CategoryName", itemCategory.CategoryName));
                }

                parent.Add(item);
            }

            return parent;
        }

        public string ToXmlString() => this.ToXml().ToString();
    }

    /// <summary>
    /// The names and TaxRate have internal setters, so only this assembly can fill them.
    /// </summary>
    public class ItemCategory
    {
        public int ItemId { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public double Price { get; set; }
        public string ItemShortName { get; internal set; }
        public string ItemChitName { get; internal set; }
        public string ItemLongName { get; internal set; }
        public string ItemLongName2 { get; internal set; }
        public double? TaxRate { get; internal set; }
    }
}

/*
 * Gathers one check's records (header, tenders, sales, turns, voids, items and lines) into a
 * message that serializes itself to XML. A caller builds it with the public constructor. It then
 * fills DOB, Employee and Checkid from a sale record, and SysDate from the first dated record. The
 * Update and Set methods take dictionary lists and write resolved names into the contained records
 * in place, so the lists passed to the constructor must be non-null before those run. ToXml then
 * serializes every public property through XmlSerializer, so names resolved earlier appear in the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AlohaRelay.Extensions;
using AlohaRelay.Model.Dbf.Dict;
using AlohaRelay.Model.Messages;
using EventAggregatorModel;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GNDData : IMessage, IEventAggregatorItem
    {
        /// <summary>
        /// Set only by SetSynchRequired; no method here clears it.
        /// </summary>
        [XmlIgnore]
        private bool isSynchRequired;

        public DateTime DOB { get; set; }
        public DateTime? SysDate { get; set; }
        public double Employee { get; set; }
        public string EmployeeName { get; set; }
        public double Checkid { get; set; }
        public bool ForceRelayReceivedOn { get; set; }
        public GChkInfo GChkInfo { get; set; }
        public List<GndTndr> GndTndrList { get; set; }
        public List<GndSale> GndSaleList { get; set; }
        public List<GndTurn> GndTurnList { get; set; }
        public List<GndVoid> GndVoidList { get; set; }
        public List<GndItem> GndItemList { get; set; }
        public List<GndLine> GndLineList { get; set; }

        /// <summary>
        /// Gives XmlSerializer the parameterless constructor it requires for this type; code
        /// outside the class uses the public constructor.
        /// </summary>
        private GNDData()
        {

        }

        /// <summary>
        /// Stores the list references as given, so the Update methods later change the caller's
        /// record objects. DOB, Employee, Checkid, SysDate and EmployeeName keep their defaults
        /// until the completion methods run.
        /// </summary>
        public GNDData(GChkInfo gChkInfo, List<GndTndr> gndTndrList, List<GndTurn> gndTurnList, List<GndSale> gndSaleList, List<GndVoid> gndVoidList, List<GndLine> gndLineList, List<GndItem> gndItemList)
        {
            GChkInfo = gChkInfo;
            GndTndrList = gndTndrList;
            GndTurnList = gndTurnList;
            GndSaleList = gndSaleList;
            GndVoidList = gndVoidList;
            this.GndLineList = gndLineList;
            this.GndItemList = gndItemList;
        }

        /// <summary>
        /// A null sale leaves DOB, Employee and Checkid unchanged; the sale's Check value becomes
        /// Checkid.
        /// </summary>
        public void CompleteFromGndSaleData(GndSale gndSale)
        {
            if (gndSale != null)
            {
                DOB = gndSale.DOB;
                Employee = gndSale.Employee;
                Checkid = gndSale.Check;
            }
            
        }

        /// <summary>
        /// Reads the lists passed in, not the object's own, in the order tenders, items, lines,
        /// voids, and takes the first non-null SysDate. For example, if no tender has a date and
        /// the second item does, that item's date wins. If none has one, SysDate keeps its previous
        /// value. Any null list throws from FirstOrDefault.
        /// </summary>
        public void SetSysDateValue(List<GndTndr> gndTndrList, List<GndItem> gndItemList, List<GndLine> gndLineList, List<GndVoid> gndVoidList)
        {
            DateTime? dateTime = gndTndrList.FirstOrDefault(t => t.SysDate != null)?.SysDate ??
                                 gndItemList.FirstOrDefault(i => i.SysDate != null)?.SysDate ??
                                 gndLineList.FirstOrDefault(l => l.SysDate != null)?.SysDate ??
                                 gndVoidList.FirstOrDefault(v => v.SysDate != null)?.SysDate;
            if (dateTime != null)
                SysDate = dateTime;
        }

        public XNode ToXml()
        {
            XDocument doc = new XDocument();
            // Mapping the empty prefix to the empty namespace keeps the xmlns:xsi and xmlns:xsd
            // declarations off the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(GNDData));

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };

            // The writer from CreateWriter fills doc, and disposing it flushes that content before
            // doc.Root is read.
            using (var writer = doc.CreateWriter())
            using (XmlWriter xw = XmlWriter.Create(writer, xmlWriterSettings))
            {
                xmlSerializer.Serialize(writer, this, ns);
            }

            // Returns the root element the serializer wrote, with public properties as child
            // elements; the private flag is not written.
            return doc.Root;
        }

        public string ToXmlString() => this.ToXml().ToString();

        public bool IsSynchRequired() => isSynchRequired;
        public void SetSynchRequired() => isSynchRequired = true;
        /// <summary>
        /// Overwrites every tender's Name. A null dictionary or a TypeId with no match yields
        /// "Tender".
        /// </summary>
        public void UpdateTenderNames(List<TDR> tenderDict)
        {
            foreach (var gndTndr in this.GndTndrList)
            {
                gndTndr.Name = tenderDict?.Find(d => d.Id.EqualTo(gndTndr.TypeId))?.Name ?? "Tender";
            }
        }

        /// <summary>
        /// Builds "Firstname Lastname" for the check's employee and for each void's Manager. When
        /// no entry matches, the result is "GENERAL " with a trailing space, because the space is
        /// always appended and the last name falls back to empty.
        /// </summary>
        public void SetEmployeeName(List<EMP> employeeDict)
        {
            StringBuilder employeeOrManager = new StringBuilder();
            employeeOrManager.Append(employeeDict?.Find(e => e.Id.EqualTo(this.Employee))?.Firstname ?? "GENERAL");
            employeeOrManager.Append(" ");
            employeeOrManager.Append(employeeDict?.Find(e => e.Id.EqualTo(this.Employee))?.Lastname ?? "");
            this.EmployeeName = employeeOrManager.ToString();
            foreach (var gndVoid in this.GndVoidList)
            {
                // Empties the shared builder so each manager name does not include the previous
                // one.
                employeeOrManager.Length = 0;
                employeeOrManager.Capacity = 0;
                employeeOrManager.Append(employeeDict?.Find(m => m.Id.EqualTo(gndVoid.Manager))?.Firstname ?? "GENERAL");
                employeeOrManager.Append(" ");
                employeeOrManager.Append(employeeDict?.Find(m => m.Id.EqualTo(gndVoid.Manager))?.Lastname ?? "");
                gndVoid.ManagerName = employeeOrManager.ToString();
            }
        }

        /// <summary>
        /// A null itemDict throws. Items with no matching ITM keep whatever ItemDetails they
        /// already had.
        /// </summary>
        public void UpdateProductNames(List<ITM> itemDict)
        {
            foreach (var gndItem in GndItemList)
            {
                var item = itemDict.FirstOrDefault(i => i.Id.EqualTo(gndItem.Item));
                if (item!=null)
                {
                    gndItem.ItemDetails = new ItemDetails
                    {
                        ItemChitName = item.ChitName,
                        ItemLongName = item.LongName,
                        ItemLongName2 = item.LongName2,
                        ItemShortName = item.ShortName
                    };
                }

            }
        }

        /// <summary>
        /// Only SEAT and ORDERMODE sale records get an OrderMode; unmatched ones keep their current
        /// value.
        /// </summary>
        public void UpdateOrderModes(List<ODR> orderModeDict)
        {
            foreach (var gndSale in this.GndSaleList.Where(s => s.Type == SaleType.SEAT || s.Type == SaleType.ORDERMODE))
            {
                var odr = orderModeDict.FirstOrDefault(i => i.Id.EqualTo(gndSale.TypeId));
                if (odr != null)
                {
                    gndSale.OrderMode = odr.Name;
                }
            }
        }

        /// <summary>
        /// Covers the three tax sale types; records with no matching TAX keep their TypeName.
        /// </summary>
        public void UpdateTaxesNames(List<TAX> taxDict)
        {
            foreach (var taxRecord in GndSaleList.Where(s=>s.Type==SaleType.TAXINFO || s.Type == SaleType.ADDTAX || s.Type == SaleType.TAX3))
            {
                var tax = taxDict.FirstOrDefault(i => i.Id.EqualTo(taxRecord.TypeId));
                if (tax != null)
                {
                    taxRecord.TypeName = tax.Name;
                }
            }
        }

        /// <summary>
        /// COMP sales look up names in compDict and PROMO sales in promDict. A missing dictionary
        /// or entry gives an empty TypeName.
        /// </summary>
        public void UpdateDiscountNames(List<CMP> compDict, List<PRO> promDict)
        {
            foreach (var discount in this.GndSaleList.Where(s=>s.Type == SaleType.COMP))
            {
                discount.TypeName = compDict?.Find(c => c.Id.EqualTo(discount.TypeId))?.Name ?? "";
            }

            foreach (var discount in this.GndSaleList.Where(s => s.Type == SaleType.PROMO))
            {
                discount.TypeName = promDict?.Find(c => c.Id.EqualTo(discount.TypeId))?.Name ?? "";
            }

            foreach (var gndLine in GndLineList)
            {
                // Type 2 lines take the promotion name and type 3 the comp name, matched with
                // exact double equality instead of EqualTo. Lines of other types keep their
                // DiscountName.
                switch (gndLine.Type)
                {
                    case 2:
                        gndLine.DiscountName = promDict?.Find(p => p.Id == gndLine.Typeid)?.Name ?? "";
                        break;
                    case 3:
                        gndLine.DiscountName = compDict?.Find(p => p.Id == gndLine.Typeid)?.Name ?? "";
                        break;
                }

            }

        }
    }
}

/*
 * Loads a set of .dbf tables through a file extractor and groups their rows into one GNDData per
 * check. Copying and reading are retried on OLE DB, I/O and security errors. ReadData must run
 * first. It clears the shared GndLogMessage status logs, copies the source files, then fills seven
 * lookup lists and seven transaction lists, using an empty list and a "Missing" note when a read
 * fails. GetDataToSend then builds and names the per-check objects, marks the last one for synch
 * and appends unmatched-lookup counts to the same logs. GetDataDate and Dispose read or empty the
 * lists that ReadData filled.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AlohaRelay.Model.Dbf.Data;
using AlohaRelay.Model.Dbf.Dict;
using static AlohaRelay.Model.Messages.AliveMessage;
using NLog;
using Polly;

namespace AlohaRelay.Services.GNDService
{
    /// <summary>
    /// Keeps the loaded rows in instance lists between ReadData and the later calls, so an instance
    /// holds one snapshot at a time, replaced by the next successful ReadData.
    /// </summary>
    public class GNDDatabase
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by the bulk copy and every table read, so each of those calls gets its own full
        /// set of retries.
        /// </summary>
        private readonly Policy _policy;
        private readonly IFileExtractor _fileExtractor;
        /// <summary>
        /// Lookup lists used to name things on each GNDData. They are null until ReadData assigns
        /// them, and stay null if the very first ReadData fails in CopyFiles.
        /// </summary>
        private List<TDR> TenderDict { get; set; }
        private List<EMP> EmployeeDict { get; set; }
        private List<CMP> CompDict { get; set; }
        private List<PRO> PromDict { get; set; }
        private List<ODR> OrderModeDict { get; set; }
        private List<ITM> ItemDict { get; set; }
        private List<TAX> TaxDict { get; set; }
        /// <summary>
        /// Transaction lists joined per check: GChkInfo and GndLine by Checkid, the others by
        /// Check.
        /// </summary>
        private List<GChkInfo> GChkInfoList { get; set; }
        private List<GndTndr> GndTndrList { get; set; }
        private List<GndSale> GndSaleList { get; set; }
        private List<GndTurn> GndTurnList { get; set; }
        private List<GndVoid> GndVoidList { get; set; }
        private List<GndItem> GndItemList { get; set; }
        private List<GndLine> GndLineList { get; set; }
        /// <summary>
        /// Copied unchanged onto every GNDData built in PrepareDataForSending.
        /// </summary>
        private bool ForceRelayReceivedOn { get; set; }

        public GNDDatabase(IFileExtractor fileExtractor, bool forceRelayReceivedOn)
        {
            _fileExtractor = fileExtractor;
            ForceRelayReceivedOn = forceRelayReceivedOn;

            // Retries 13 times after the first attempt, so a call gets up to 14 attempts with a
            // fixed 5 s wait, at most 65 s of waiting. Other exception types propagate at once.
            // ReadData runs one CopyFiles call and 14 table reads under this policy, so if every
            // call keeps failing it can wait 15 × 65 = 975 s.
            _policy = Policy.Handle<OleDbException>().Or<IOException>().Or<SecurityException>()
                .WaitAndRetry(13,
                    i =>
                    {
                        // i is the retry number, 1 to 13, logged before each wait.
                        _logger.Info($"Polly wait {i} time(s)");
                        return new TimeSpan(0, 0, 0, 5);
                    },
                    (ex, timespan) => _logger.Info($"Polly retry after Exception: {ex}"));
        }

        /// <summary>
        /// Only empties the lists and leaves them non-null, so a later GetDataToSend returns an
        /// empty result until ReadData runs again.
        /// </summary>
        internal void Dispose()
        {
            _logger.Debug("GNDDatabase Dispose called");
            ClearLists();
        }

        private void ClearLists()
        {
            GChkInfoList?.Clear();
            GndTndrList?.Clear();
            GndSaleList?.Clear(); 
            GndTurnList?.Clear();
            GndItemList?.Clear();
            GndVoidList?.Clear();
            GndLineList?.Clear();
            TenderDict?.Clear();
            EmployeeDict?.Clear();
            CompDict?.Clear();
            PromDict?.Clear();
            OrderModeDict?.Clear();
            ItemDict?.Clear();
            TaxDict?.Clear();
        }

        /// <summary>
        /// Reads one table type through the policy. It returns null when all attempts fail or a
        /// non-retried exception occurs, and ReadData treats null as a missing table.
        /// </summary>
        private List<T> ReadFile<T>(string sourcePath) where T : class
        {
            try
            {
                Type t = typeof(T);
                int counter = 0;
                return _policy.Execute(() =>
                {
                    // The closure counter lets the first attempt read directly. Each retry first
                    // asks the extractor to copy the file for that type's name, e.g. "GndItem",
                    // before reading again.
                    if (counter++ > 0)
                    {
                        _fileExtractor.CopyFileIfNotExist(sourcePath, t.Name);
                    }
                    return _fileExtractor.ReadFile<T>();
                });
            }
            catch (Exception ex)
            {
                // Reached once the policy rethrows its last exception. The error is logged here
                // and not passed on.
                _logger.Error(ex,$"GNDReader: Error during reading {typeof(T).Name}");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the copy succeeded and every table read returned a list. Any
        /// missing table turns the result false while still loading the others.
        /// </summary>
        public bool ReadData(string sourcePath)
        {
            bool result = true;
            // The alive message reports the latest read only.
            GndLogMessage.ClearLogs();
            try
            {
                // Copies the whole set before any read. If this still fails after the retries, the
                // outer catch skips every read, so the lists keep whatever an earlier call left.
                _policy.Execute(() =>_fileExtractor.CopyFiles(sourcePath));

                // Pattern repeated for every table: null becomes an empty list, the result becomes
                // false and "Missing" is logged. The count line is appended either way, so a
                // failed read leaves "CMP.dbf Missing;CMP.dbf 0 Available;".
                CompDict = ReadFile<CMP>(sourcePath);
                if (CompDict == null)
                {
                    CompDict = new List<CMP>();
                    result = false;
                    GndLogMessage.CompLog.Append("CMP.dbf Missing;");
                }
                _logger.Info("Read {Count} CMP dictionary entries", CompDict.Count);
                GndLogMessage.CompLog.Append($"CMP.dbf {CompDict.Count} Available;");

                TenderDict = ReadFile<TDR>(sourcePath);
                if (TenderDict == null)
                {
                    TenderDict = new List<TDR>();
                    result = false;
                    GndLogMessage.TenderLog.Append("TDR.dbf Missing;");
                }
                _logger.Info("Read {Count} Tender dictionary entries", TenderDict.Count);
                GndLogMessage.TenderLog.Append($"TDR.dbf {TenderDict.Count} Available;");

                EmployeeDict = ReadFile<EMP>(sourcePath);
                if (EmployeeDict == null)
                {
                    EmployeeDict = new List<EMP>();
                    result = false;
                    GndLogMessage.EmployeeLog.Append("EMP.dbf Missing;");
                }
                _logger.Info("Read {Count} Employee dictionary entries", EmployeeDict.Count);
                GndLogMessage.EmployeeLog.Append($"EMP.dbf {EmployeeDict.Count} Available;");

                PromDict = ReadFile<PRO>(sourcePath);
                if (PromDict == null)
                {
                    PromDict = new List<PRO>();
                    result = false;
                    GndLogMessage.PromotionLog.Append("PRO.dbf Missing;");
                }
                _logger.Info("Read {Count} Promotion dictionary entries", PromDict.Count);
                GndLogMessage.PromotionLog.Append($"PRO.dbf {PromDict.Count} Available;");


                OrderModeDict = ReadFile<ODR>(sourcePath);
                if (OrderModeDict == null)
                {
                    OrderModeDict = new List<ODR>();
                    result = false;
                    GndLogMessage.OrderLog.Append("ODR.dbf Missing;");
                }
                _logger.Info("Read {Count} Order modes dictionary entries", OrderModeDict.Count);
                GndLogMessage.OrderLog.Append($"ODR.dbf {OrderModeDict.Count} Available;");

                ItemDict = ReadFile<ITM>(sourcePath);
                if (ItemDict == null)
                {
                    ItemDict = new List<ITM>();
                    result = false;
                    GndLogMessage.ItemLog.Append("ITM.dbf Missing;");
                }
                _logger.Info("Read {Count} item dictionary entries", ItemDict.Count);
                GndLogMessage.ItemLog.Append($"ITM.dbf {ItemDict.Count} Available;");

                TaxDict = ReadFile<TAX>(sourcePath);
                if (TaxDict == null)
                {
                    TaxDict = new List<TAX>();
                    result = false;
                    GndLogMessage.TaxLog.Append("TAX.dbf Missing;");
                }
                _logger.Info("Read {Count} tax dictionary entries", TaxDict.Count);
                GndLogMessage.TaxLog.Append($"TAX.dbf {TaxDict.Count} Available;");


                // The transaction tables follow the same pattern. An empty substitute just
                // contributes no rows to any check.
                GChkInfoList = ReadFile<GChkInfo>(sourcePath);
                if (GChkInfoList == null)
                {
                    GChkInfoList = new List<GChkInfo>();
                    result = false;
                    GndLogMessage.GChkInfoLog.Append("GChkInfo.dbf Missing;");
                }
                _logger.Info("Read {Count} GChkInfo entries", GChkInfoList.Count);
                GndLogMessage.GChkInfoLog.Append($"GChkInfo.dbf {GChkInfoList.Count} Available;");


                GndSaleList = ReadFile<GndSale>(sourcePath);
                if (GndSaleList == null)
                {
                    GndSaleList = new List<GndSale>();
                    result = false;
                    GndLogMessage.GndSaleLog.Append("GndSale.dbf Missing;");
                }
                _logger.Info("Read {Count} GndSale entries", GndSaleList.Count);
                GndLogMessage.GndSaleLog.Append($"GndSale.dbf {GndSaleList.Count} Available;");


                GndTurnList = ReadFile<GndTurn>(sourcePath);
                if (GndTurnList == null)
                {
                    GndTurnList = new List<GndTurn>();
                    result = false;
                    GndLogMessage.GndTurnLog.Append("GndTurn.dbf Missing;");
                }
                _logger.Info("Read {Count} GndTurn entries", GndTurnList.Count);
                GndLogMessage.GndTurnLog.Append($"GndTurn.dbf {GndTurnList.Count} Available;");

                GndItemList = ReadFile<GndItem>(sourcePath);
                if (GndItemList == null)
                {
                    GndItemList = new List<GndItem>();
                    result = false;
                    GndLogMessage.GndItemLog.Append("GndItem.dbf Missing;");
                }
                _logger.Info("Read {Count} GndItem entries", GndItemList.Count);
                GndLogMessage.GndItemLog.Append($"GndItem.dbf {GndItemList.Count} Available;");

                GndVoidList = ReadFile<GndVoid>(sourcePath);
                if (GndVoidList == null)
                {
                    GndVoidList = new List<GndVoid>();
                    result = false;
                    GndLogMessage.GndVoidLog.Append("GndVoid.dbf Missing;");
                }
                _logger.Info("Read {Count} GndVoid entries", GndVoidList.Count);
                GndLogMessage.GndVoidLog.Append($"GndVoid.dbf {GndVoidList.Count} Available;");

                GndLineList = ReadFile<GndLine>(sourcePath);
                if (GndLineList == null)
                {
                    GndLineList = new List<GndLine>();
                    result = false;
                    GndLogMessage.GndLineLog.Append("GndLine.dbf Missing;");
                }
                _logger.Info("Read {Count} GndLine entries", GndLineList.Count);
                GndLogMessage.GndLineLog.Append($"GndLine.dbf {GndLineList.Count} Available;");

                GndTndrList = ReadFile<GndTndr>(sourcePath);
                if (GndTndrList == null)
                {
                    GndTndrList = new List<GndTndr>();
                    result = false;
                    GndLogMessage.GndTndrLog.Append("GndTndr.dbf Missing;");
                }
                _logger.Info("Read {Count} GndTndr entries", GndTndrList.Count);
                GndLogMessage.GndTndrLog.Append($"GndTndr.dbf {GndTndrList.Count} Available;");
            }
            catch (Exception e)
            {
                // Besides the general log, the exception message goes to GeneralGndLog so the
                // alive message shows the failure.
                _logger.Error(e,"GNDReader: Error during reading the data");
                result = false;
                GndLogMessage.GeneralGndLog.Append($"Error during reading GND: {e.Message};");
            }
            return result;
        }

        /// <summary>
        /// Rebuilds all GNDData from the current lists on every call. Nothing is cached between
        /// calls.
        /// </summary>
        public List<GNDData> GetDataToSend()
        {
            return PrepareDataForSending();
        }
        
        private List<GNDData> PrepareDataForSending()
        {
            _logger.Info("Preparing GND transactions");
            List<GNDData> result = new List<GNDData>();

            // Only checks present in GChkInfo or GndSale are produced. Rows in the other tables
            // whose check appears in neither are never sent.
            List<double> chkIds = PrepareChecksIds();
            foreach (double id in chkIds)
            {
                // Each check rescans every list, so the work grows with checks × rows. The
                // null-conditional operators yield null lists only if ReadData never assigned
                // them.
                var gchkInfo = GChkInfoList?.Where(x => x.Checkid == id).FirstOrDefault();
                var gndTndrList = GndTndrList?.Where(x => x.Check == id).ToList();
                var gndTurnList = GndTurnList?.Where(x => x.Check == id).ToList();
                var gndSaleList = GndSaleList?.Where(x => x.Check == id).ToList();
                var gndItemList = GndItemList?.Where(x => x.Check == id).ToList();
                var gndLineList = GndLineList?.Where(x => x.Checkid == id).ToList();
                var gndVoidList = GndVoidList?.Where(x => x.Check == id).ToList();
                var gndData = new GNDData(gchkInfo, gndTndrList, gndTurnList, gndSaleList, gndVoidList, gndLineList, gndItemList);
                // First sale row of this check, or null when the check appears only in GChkInfo.
                var sale = GndSaleList?.Where(x => x.Check == id).FirstOrDefault();
                gndData.CompleteFromGndSaleData(sale);
                gndData.UpdateTenderNames(TenderDict);
                gndData.SetEmployeeName(EmployeeDict);
                gndData.SetSysDateValue(gndTndrList, gndItemList, gndLineList, gndVoidList);
                gndData.UpdateOrderModes(OrderModeDict);
                gndData.UpdateTaxesNames(TaxDict);
                gndData.UpdateProductNames(ItemDict);
                gndData.UpdateDiscountNames(CompDict, PromDict);
                gndData.ForceRelayReceivedOn = ForceRelayReceivedOn;
                result.Add(gndData);
            }
            if (result.Any())
            {
                // Only the last object in the batch is marked for synch.
                result.Last()?.SetSynchRequired();
                // Runs after the Update calls because it counts names and details those calls were
                // expected to fill.
                CheckGndMatching(result);
            }
            
            return result;
        }

        /// <summary>
        /// Appends a NotMatched count to a log only when the count is above zero. The logs are
        /// cleared only by ReadData, so a log can read "TDR.dbf 40 Available;TDR.dbf 2
        /// NotMatched;", and a repeated GetDataToSend appends the counts again.
        /// </summary>
        private static void CheckGndMatching(List<GNDData> data)
        {
            // A tender whose Name is still the literal "Tender" is counted as unmatched.
            var notMatchedTender = data.SelectMany(d => d.GndTndrList).Count(t => t.Name == "Tender");

            if (notMatchedTender > 0)
            {
                GndLogMessage.TenderLog.Append($"TDR.dbf {notMatchedTender} NotMatched;");
            }

            // Employees and void managers are reported together. Two checks with a "GENERAL…"
            // employee plus one void with a "GENERAL…" manager give "EMP.dbf 3 NotMatched;".
            var notMatchedEmployee = data.Count(d => d.EmployeeName.StartsWith("GENERAL"));
            var notMatchedManager = data.SelectMany(d => d.GndVoidList).Count(v => v.ManagerName.StartsWith("GENERAL"));

            if (notMatchedEmployee + notMatchedManager > 0)
            {
                GndLogMessage.EmployeeLog.Append($"EMP.dbf {notMatchedEmployee + notMatchedManager} NotMatched;");
            }

            // Only SEAT and ORDERMODE sale rows are expected to carry an order mode. A sale of any
            // other type with an empty OrderMode is not counted.
            var notMatchedOrderMode = data.SelectMany(d => d.GndSaleList.Where(s => ((int)s.Type == SaleType.SEAT || (int)s.Type == SaleType.ORDERMODE) && string.IsNullOrEmpty(s.OrderMode))).Count();
            if (notMatchedOrderMode > 0)
            {
                GndLogMessage.OrderLog.Append($"ODR.dbf {notMatchedOrderMode} NotMatched;");
            }

            // TAXINFO, ADDTAX and TAX3 sales count as unmatched taxes when TypeName is empty after
            // UpdateTaxesNames.
            var notMatchedTax = data.SelectMany(d => d.GndSaleList.Where(s => (int)s.Type == SaleType.TAXINFO || (int)s.Type == SaleType.ADDTAX || (int)s.Type == SaleType.TAX3)).Count(t => string.IsNullOrEmpty(t.TypeName));
            if (notMatchedTax > 0)
            {
                GndLogMessage.TaxLog.Append($"TAX.dbf {notMatchedTax} NotMatched;");
            }

            // An item row counts as unmatched when no ItemDetails were attached.
            var notMatchedItem = data.SelectMany(d => d.GndItemList).Count(i => i.ItemDetails == null);
            if (notMatchedItem > 0)
            {
                GndLogMessage.ItemLog.Append($"ITM.dbf {notMatchedItem} NotMatched;");
            }

            // COMP and PROMO sales with an empty TypeName are reported under GndSale, not under CMP
            // or PRO.
            var notMatchedPromotions = data.SelectMany(d => d.GndSaleList).Where(s => (int)s.Type == SaleType.COMP || (int)s.Type == SaleType.PROMO).Count(s => string.IsNullOrEmpty(s.TypeName));
            if (notMatchedPromotions > 0)
            {
                GndLogMessage.GndSaleLog.Append($"GndSale.dbf {notMatchedPromotions} NotMatched;");
            }

            // Line rows of Type 2 or 3 with no DiscountName are reported under GndLine.
            var notMatchedDiscount = data.SelectMany(d => d.GndLineList).Where(l => l.Type == 2 || l.Type == 3).Count(l => string.IsNullOrEmpty(l.DiscountName));
            if (notMatchedDiscount > 0)
            {
                GndLogMessage.GndLineLog.Append($"GndLine.dbf {notMatchedDiscount} NotMatched;");
            }
        }

        /// <summary>
        /// Unions the check ids of GChkInfo and GndSale, keeping first-seen order, and drops 0.
        /// Example: GChkInfo ids [5, 5, 7] and GndSale checks [7, 9, 0] give [5, 7, 9]. Ids are
        /// doubles, so matching here and in the per-check filters is exact equality.
        /// </summary>
        private List<double> PrepareChecksIds()
        {
            List<double> ids = new List<double>();
            if (GChkInfoList != null)
            {
                ids.AddRange(GChkInfoList.Select(x => x.Checkid).Distinct().ToList());
            }
            if (GndSaleList != null)
            {
                ids.AddRange(GndSaleList.Select(x => x.Check).Distinct().ToList());
            }
            ids = ids.Distinct().ToList();
            ids.RemoveAll(x => x == 0);

            return ids;
        }

        /// <summary>
        /// Serializes one GNDData into an XDocument and returns its root element. The empty prefix
        /// and namespace pair keeps the default xsi and xsd declarations off that root.
        /// </summary>
        private XElement SerializeGNDData(GNDData gndData)
        {
            var xDoc = new XDocument();

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");

            var xmlSerializer = new XmlSerializer(typeof(GNDData));
            using (var xmlWriter = xDoc.CreateWriter())
            using (XmlWriter writer = XmlWriter.Create(xmlWriter, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                xmlSerializer.Serialize(xmlWriter, gndData, namespaces);
            }
            return xDoc.Root;
        }

        /// <summary>
        /// Takes the DOB of the first GChkInfo row, else of the first GndSale row, else
        /// DateTime.MinValue. Only that first row is consulted, and before ReadData, or after
        /// Dispose, the result is MinValue.
        /// </summary>
        public DateTime GetDataDate()
        {
            var result = (GChkInfoList?.FirstOrDefault())?.DOB;

            if (!result.HasValue)
            {
                result = GndSaleList?.FirstOrDefault()?.DOB;
                if (!result.HasValue)
                {
                    return DateTime.MinValue;
                }
            }
            return result.GetValueOrDefault();
        }
    }
}

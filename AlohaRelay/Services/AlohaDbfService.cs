/*
 * Loads dictionary files from a source folder into the shared MdfDatabase and publishes their
 * contents as batched item-category and promotion messages on the event aggregator. Init reads the
 * batch size, stores the caller's AutoResetEvent, subscribes to DbfFilesInfo notifications and
 * takes a first source path from an environment variable. UpdateSourcePath accepts a new path and
 * sets that event only when the synchronization interval has passed. SendDictionariesToController
 * refreshes the database and builds and publishes both message kinds only if the refresh reported
 * no errors. Errors from every stage go into one shared exception list, which is logged as a
 * single error message.
 */
using AlohaRelay.Config;
using AlohaRelay.Model;
using AlohaRelay.Model.Dbf.Dict;
using AlohaRelay.Model.Messages;
using EventAggregatorModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AlohaRelay.Services
{
    public class AlohaDbfService : IDisposable
    {
        private readonly EventAggregator _eventAggregator = EventAggregator.Instance;

        /// <summary>
        /// Interval in minutes, since it is only ever passed to TimeSpan.FromMinutes.
        /// </summary>
        private readonly int _dictionariesSynchronizationInterval;

        /// <summary>
        /// Stays at default(DateTime) until the first refresh runs with a non-empty path, so the
        /// first notification is always accepted.
        /// </summary>
        private DateTime _lastSynchronizationTime;
        private MdfDatabase _db;
        /// <summary>
        /// Replaced by the list that RefreshData returns, then appended to by both prepare methods,
        /// so one error message can report failures from both.
        /// </summary>
        private IList<Exception> _exceptions;

        /// <summary>
        /// Number of items per published message, used as the divisor when batching; zero makes
        /// that division throw, and the prepare methods catch it.
        /// </summary>
        private int _itemsPerMessage;
        private string _sourcePath;

        private Subscription<DbfFilesInfo> _subscriptionForNewFiles;
        private AutoResetEvent _handleNewFilesEvent;

        public AlohaDbfService(int dictionariesSynchronizationInterval) {
            _dictionariesSynchronizationInterval = dictionariesSynchronizationInterval;

            _db = MdfDatabase.Instance;
        }

        /// <summary>
        /// Must run before SendDictionariesToController, because the exception list and batch size
        /// are set only here.
        /// </summary>
        public void Init(AutoResetEvent dbfSynchronizerReady) {
            _exceptions = new List<Exception>();

            _itemsPerMessage = AlohaRelayConfiguration.Instance.MessageSize;

            // The event is assigned before subscribing, so a notification arriving at once finds
            // it set.
            _handleNewFilesEvent = dbfSynchronizerReady;
            SubscribeForNewFiles();

            // If the variable is unset or empty, _sourcePath stays null until a DbfFilesInfo
            // notification supplies one.
            var dictionaryDirectoryPath = Environment.GetEnvironmentVariable(AlohaRelayConfiguration.Instance.DbfDirEnvVarName);

            if (!String.IsNullOrEmpty(dictionaryDirectoryPath)) {
                _sourcePath = Path.Combine(dictionaryDirectoryPath, "Data");
            }
        }

        private void SubscribeForNewFiles() {
            _subscriptionForNewFiles = _eventAggregator.Subscribe<DbfFilesInfo>(UpdateSourcePath);
        }

        private void UpdateSourcePath(DbfFilesInfo dbfFilesInfo) {

			// With a 30-minute interval and a last refresh at 10:00 UTC, a notification at 10:20
			// is ignored and one at 10:31 is accepted. The time is updated only when a refresh
			// actually runs, so several notifications before then are all accepted.
			if (_lastSynchronizationTime == default(DateTime) 
				|| _lastSynchronizationTime < DateTime.UtcNow - TimeSpan.FromMinutes(_dictionariesSynchronizationInterval)) {
                _sourcePath = dbfFilesInfo.FilesDictionaryPath;
                _handleNewFilesEvent.Set();
            }
            else {
                // The rejected path is dropped, not queued, so those files are read only if a
                // later notification arrives after the interval.
                _logger.Debug("New files have been noticed, but next dictionaries refresh can occur only after {NextSynchronizationTime}"
                        , _lastSynchronizationTime + TimeSpan.FromMinutes(_dictionariesSynchronizationInterval));
            }
        }

        public void SendDictionariesToController() {
            if (!String.IsNullOrEmpty(_sourcePath)) {
                // Stamped before refreshing, so a refresh that fails still starts a new interval.
                _lastSynchronizationTime = DateTime.UtcNow;
                
                _logger.Info("Refreshing data from Dbf started");
                _exceptions = _db.RefreshData(_sourcePath);
                _logger.Info("Refreshing data from Dbf finished");

                // When the refresh reports errors, no messages are published and the old database
                // contents are not sent.
                if (_exceptions.Any()) {
                    ShowErrors("Error in ItemCategoryMessage refreshing mdf data");
                }
                else {
                    PrepareDictionaries();
                }
            }
            else {
                _logger.Warn("Source path for dbf dictionary files is null or empty");
            }
        }

        private void PrepareDictionaries() {
            _logger.Info("Send dictionaries to controller invoked");

            // Each prepare method catches its own exceptions, so promotions are still sent when
            // item categories fail.
            PrepareItemCategoryMessages();
            PreparePromotionMessages();

            if (_exceptions.Any()) {
                ShowErrors("Error when preparing object");
            }
        }

        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        private void ShowErrors(string message) {
            var errorMessage = new ErrorMessage(message, _exceptions);
            _logger.Error(errorMessage.ShowMessage());
        }

        private void PrepareItemCategoryMessages() {
            _logger.Debug("ItemCategoryMessage object preparing");

            try {
                var items = GetItemCategoryMessages();

                foreach (var item in items) {
                    // Messages are published one at a time, so an exception partway through leaves
                    // earlier batches already sent.
                    _eventAggregator.Publish<IMessage>(item);
                }

                _logger.Info("ItemCategoryMessage message sent");
            }
            catch (Exception exception) {
                _exceptions.Add(exception);
            }
        }

        private void PreparePromotionMessages() {
            _logger.Debug("PromotionMessage object preparing");

            try {
                var items = GetPromotionMessages();
                foreach (var item in items) {
                    _eventAggregator.Publish<IMessage>(item);
                }
                _logger.Info("PromotionMessage message sent");
            }
            catch (Exception exception) {
                _exceptions.Add(exception);
            }
        }

        private List<PromotionMessage> GetPromotionMessages() {

            // A button whose first parameter equals a promotion id as text links to that
            // promotion, and its remaining parameters are item ids. Grouping by item makes one
            // entry per item carrying every promotion and button id pair that names it.
            var dictionariesForPromotionMessages = from pro in _db.Pro
                                                        join btn in _db.Btn on pro.Id.ToString() equals btn.FirstParam

                                                        let promotionItems = (from itm in _db.Itm
                                                                              join parameters in btn.ParamsList.Skip(1) on itm.Id.ToString() equals parameters
                                                                              select new { Item = itm, Promotion = pro, PromotionVersion = btn.Id })
                                                        from itm in promotionItems
                                                        group itm by itm.Item into grouped
                                                        select new {
                                                            itmData = grouped.Key,
                                                            proData = grouped.Select(p => new { p.Promotion, p.PromotionVersion })
                                                        };

            // Batches count items, not promotions. With _itemsPerMessage 2 and five items, index /
            // 2 gives 0,0,1,1,2, which makes three messages. A message can still hold more than
            // two Promotion entries, because each item expands once per promotion.
            var groupedList = dictionariesForPromotionMessages
                .Select((p, index) => new { p, index })
                .GroupBy(a => a.index / _itemsPerMessage)
                .Select(grp => grp.Select(g => g.p).ToList())
                .ToList();

            var promotionMessages = new List<PromotionMessage>();
            foreach (var groupedItem in groupedList) {

                var promotionMessage = new PromotionMessage { Items = new List<Promotion>() };
                promotionMessages.Add(promotionMessage);
                foreach (var itemData in groupedItem) {
                    foreach (var proData in itemData.proData) {
                        // One Promotion per item and promotion pair. TaxRate is null when no tax
                        // row matches the item's TaxId.
                        promotionMessage.Items.Add(new Promotion
                            {
                                ItemId = (int)itemData.itmData.Id,
                                Price = (decimal)itemData.itmData.Price,
                                ShortName = itemData.itmData.ShortName,
                                ChitName = itemData.itmData.ChitName,
                                LongName = itemData.itmData.LongName,
                                LongName2 = itemData.itmData.LongName2,
                                PromotionId = (int)proData.Promotion.Id,
                                PromotionVersion = proData.PromotionVersion,
                                PromotionName = proData.Promotion.Name,
                                TaxRate = _db.Tax.FirstOrDefault(p =>  p.Id == itemData.itmData.TaxId)?.Rate
                            });
                    }
                }
            }

            return promotionMessages;
        }

        private List<ItemCategoryMessage> GetItemCategoryMessages() {
            // Inner joins drop items that have no category link, and an item linked to several
            // categories yields one row per category.
            var dictionariesForItemCategoryMessage = from itm in _db.Itm

                                                     join cit in _db.Cit on itm.Id equals cit.ItemId

                                                     join cat in _db.Cat on cit.Category equals cat.Id

                                                     select new ItemCategory {
                                                         ItemId = (int)itm.Id,
                                                         ItemShortName = itm.ShortName,
                                                         ItemChitName = itm.ChitName,
                                                         ItemLongName = itm.LongName,
                                                         ItemLongName2 = itm.LongName2,
                                                         Price = itm.Price,
                                                         CategoryId = (int)cat.Id,
                                                         CategoryName = cat.Name,
                                                         TaxRate = _db.Tax.FirstOrDefault(p => p.Id == itm.TaxId)?.Rate
                                                     };

            // Grouping by ItemId keeps all of an item's category rows in the same message. For
            // example, item 7 in categories 1 and 3 forms one group of two rows, and that group
            // counts as one item toward the batch size.
            var groupedList = dictionariesForItemCategoryMessage
                .ToList()
                .GroupBy(a => a.ItemId)
                .Select((p, index) => new { p, index })
                .GroupBy(a => a.index / _itemsPerMessage)
                .Select(grp => grp.Select(g => g.p).ToList())
                .ToList();

            // Each batch is flattened back into plain ItemCategory rows.
            var resultItemCategoryList = groupedList.Select(p => new ItemCategoryMessage { Items = p.SelectMany(q => q).ToList() });

            return resultItemCategoryList.ToList();
        }

        public void Dispose() {
            // Only the subscription is removed; the AutoResetEvent is left to the caller that
            // passed it to Init.
            _eventAggregator.UnSubscribe(_subscriptionForNewFiles);
        }
    }
}

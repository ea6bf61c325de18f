/*
 * Holds in-memory lists of seven DBF tables, loaded through DbfReaderService behind a shared Polly
 * retry policy. RefreshData first refreshes the source data from a path, then reads each table in
 * turn. Failures do not propagate: each failed step adds its exception to a shared list that the
 * call returns. A table that fails to load is left as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Security;
using AlohaRelay.Model.Dbf.Dict;
using AlohaRelay.Services.DbfReader;
using NLog;
using Polly;

namespace AlohaRelay.Services
{
    public class MdfDatabase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private static MdfDatabase instance;
        private readonly DbfReaderService _dbfReader;

        private IList<Exception> exceptions;

        private Policy _policy;

        public static MdfDatabase Instance => instance ?? (instance = new MdfDatabase());

        private MdfDatabase()
        {
            _dbfReader = new DbfReaderService();
            exceptions = new List<Exception>();
            // Retries only OLE DB, IO and security failures, up to 13 times with a fixed 5-second
            // wait, so one step can take 14 attempts and about 65 seconds before giving up. Other
            // exceptions fail on the first attempt.
            _policy = Polly.Policy
                .Handle<OleDbException>()
                .Or<IOException>()
                .Or<SecurityException>()
                .WaitAndRetry(13, i =>
                {
                    Logger.Info($"Polly wait {i} time(s).");
                    return new TimeSpan(0, 0, 0, 5);
                }, (e, t) =>
                {
                    Logger.Info($"Polly retry after Exception: {e}");
                });
        }

        /// <summary>
        /// The returned list is the same field instance, cleared at the start of each call. A
        /// caller keeping it sees its contents replaced on the next refresh. Table reads still run
        /// when the source refresh fails.
        /// </summary>
        public IList<Exception> RefreshData(string sourcePath)
        {
            exceptions.Clear();
            RefreshDbfData(sourcePath);

            Btn = ReadFile<BTN>() ?? new List<BTN>();
            Cat = ReadFile<CAT>() ?? new List<CAT>();
            Cit = ReadFile<CIT>() ?? new List<CIT>();
            Cmp = ReadFile<CMP>() ?? new List<CMP>();
            Itm = ReadFile<ITM>() ?? new List<ITM>();
            Pro = ReadFile<PRO>() ?? new List<PRO>();
            Tax = ReadFile<TAX>() ?? new List<TAX>();

            return exceptions;
        }

        private List<T> ReadFile<T>() where T : class
        {
            try
            {
                Type type = typeof(T);
                int counter = 0;
                return _policy.Execute(() =>
                {
                    // The first attempt reads directly. Each retry first asks the reader to copy
                    // the file named after the type, then reads again.
                    if (counter++ > 0)
                    {
                        _dbfReader.CopyFileIfNotExist(type.Name);
                    }
                    return _dbfReader.ReadFile<T>();
                });
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
            return null;
        }

        private void RefreshDbfData(string sourcePath)
        {
            try
            {
                _policy.Execute(() => _dbfReader.RefreshData(sourcePath));
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
        }

        public List<BTN> Btn { get; set; }

        public List<CAT> Cat { get; set; }

        public List<CIT> Cit { get; set; }

        public List<CMP> Cmp { get; set; }

        public List<ITM> Itm { get; set; }

        public List<PRO> Pro { get; set; }

        public List<TAX> Tax { get; set; }
    }
}

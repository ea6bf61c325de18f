/*
 * Mirrors a fixed set of dBASE tables from a source folder into a local data folder and reads them
 * into typed record lists. RefreshData must run first: it stores the source path, fixes the
 * destination under the application base directory, builds the Jet OLE DB connection string for
 * that folder and copies the files. CopyFileIfNotExist and ReadFile both depend on that state.
 * ReadFile builds a SELECT from properties marked with DataAttribute. A one-time AutoMapper map
 * per record type then turns each row into an object, passing string cells through FixWhiteSpaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AlohaRelay.Model.Dbf.Common;
using AutoMapper;
using NLog;

namespace AlohaRelay.Services.DbfReader
{
    public class DbfReaderService
    {
        #region Members

        /// <summary>
        /// Source folder, set only by RefreshData and null until then.
        /// </summary>
        private string _sourceBasePath;
        private string _destinationDbfDir;

        private string _dbfConnectionString;

        /// <summary>
        /// Defines which files are copied to the data folder
        /// </summary>
        private readonly List<string> _fileNamesToCopy = new List<string>
                                                          {
                                                              "btn.dbf",
                                                              "cat.dbf", 
                                                              "cit.dbf",
                                                              "cmp.dbf",
                                                              "itm.dbf",
                                                              "pro.dbf",
                                                              "tax.dbf"
                                                          };

        #endregion Members

        #region Methods

        private void CopyDataFiles()
        {
            // Deleting and recreating the folder drops tables left from an earlier refresh, so
            // only freshly copied files remain.
            if (Directory.Exists(_destinationDbfDir))
            {
                // Forcing a collection and running pending finalizers lets unreferenced readers or
                // connections release handles on files in the folder before the recursive delete.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Directory.Delete(_destinationDbfDir, true);                
            }

            Directory.CreateDirectory(_destinationDbfDir);

            // A file qualifies when its lowercased full path contains one of the listed names, so
            // a source file named ITM.DBF matches "itm.dbf".
            var sourceFiles =
                Directory.GetFiles(_sourceBasePath)
                         .Where(f => _fileNamesToCopy.Any(name => f.ToLower().Contains(name)));

            foreach (var file in sourceFiles)
            {
                var fileName = Path.GetFileName(file);
                File.Copy(file, Path.Combine(_destinationDbfDir, fileName), true);
            }
        }

        /// <summary>
        /// Copy requested file.
        /// </summary>
        /// <param name="fileName">File to copy</param>
        public void CopyFileIfNotExist(string fileName)
        {
            // Before RefreshData the source path is null, Directory.Exists returns false, and the
            // call quietly does nothing.
            if (!Directory.Exists(_sourceBasePath))
            {
                return;
            }
            // The name is lowercased and given the extension, e.g. "ITM" becomes "itm.dbf". Names
            // outside the copy list are ignored without error.
            fileName = fileName.ToLower() + ".dbf";
            string fileNameToCopy = _fileNamesToCopy.FirstOrDefault(f => f == fileName);

            if(!String.IsNullOrEmpty(fileNameToCopy))
            {
                string sourceFile;
                int tries = 0;
                // Polls the source folder up to eleven times, one second apart, waiting for the
                // file to appear. The sleep also runs once after a successful copy, so even a
                // found file costs at least a second.
                do
                {
                    sourceFile =
                        Directory.GetFiles(_sourceBasePath).FirstOrDefault(f => f.ToLower().Contains(fileNameToCopy));

                    if (!String.IsNullOrEmpty(sourceFile))
                    {
                        string file = Path.GetFileName(sourceFile);
                        File.Copy(sourceFile, Path.Combine(_destinationDbfDir, file), true);
                    }
                    Thread.Sleep(1000);
                    tries++;
                } while (String.IsNullOrEmpty(sourceFile) && tries < 11);

                // Reached only after all eleven attempts missed; the message names the source
                // folder, not the file.
                if (String.IsNullOrEmpty(sourceFile))
                {
                    throw new IOException(String.Format("Method Couldn't find source file({0}).", _sourceBasePath ?? String.Empty));
                }
            }                
        }

        public void RefreshData(string sourcePath)
        {
            _sourceBasePath = sourcePath;
            // The destination is always the same folder under the application base, so each
            // refresh replaces the previous copy.
            _destinationDbfDir =Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlohaRelay\dbf\Data");
            // Jet reads each .dbf in the folder as a table, which is why ReadFile can name a file
            // in its FROM clause.
            _dbfConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=dBASE IV;", _destinationDbfDir);
            CopyDataFiles();
        }

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read target file and return list of records
        /// </summary>
        /// <returns></returns>
        public List<T> ReadFile<T>() where T : class
        {
            // The table is the record type's name and the columns are its public writable
            // properties carrying DataAttribute. For a type Rec with such properties Id and Name,
            // the query is "SELECT Id, Name FROM Rec.dbf as Rec".
            var type = typeof(T);
// ReSharper disable once InconsistentNaming
            string dbName = type.Name;

            List<string> fields =
                typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(
                             p => p.CanWrite && p.GetCustomAttributes(typeof(DataAttribute), false).Length != 0)
                         .Select(p => p.Name)
                         .ToList();

            string buildFields = string.Join(", ", fields.ToArray());

            using (var conn = new OleDbConnection( _dbfConnectionString))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = String.Format("SELECT {0} FROM {1}.dbf as {2}", buildFields, dbName,dbName);
                    _logger.Debug(cmd.CommandText);
                    OleDbDataReader reader = cmd.ExecuteReader();
                    // The map is created only on the first read of each type; later calls reuse it
                    // and the field list captured then.
                    CreateMaps<T>(fields);

                    // Validates the entire static mapper configuration, so an invalid map for any
                    // type throws here on every read.
                    Mapper.AssertConfigurationIsValid();
                    
             
                    // Rows are pulled from the reader while the connection is still open, so the
                    // list is complete before the using blocks close it.
                    return Mapper.Map<IDataReader, List<T>>(reader);
                }
            }
        }

        /// <summary>
        /// We needs individual approach to cell data recieving because of strange handling of nulls in OleDbDataReader
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fields"></param>
        private static void CreateMaps<T>(List<string> fields) where T : class
        {
            // For each field, registers a resolver that looks up the column by name on every row
            // and returns its raw value. String values are passed through FixWhiteSpaces first.
            if (Mapper.FindTypeMapFor<IDataReader, T>() == null)
            {
                IMappingExpression<IDataReader, T> mapping = Mapper.CreateMap<IDataReader, T>();

                foreach (string field in fields)
                {
                    mapping.ForMember(field, m => m.MapFrom(dr =>
                        {
                            m.NullSubstitute(DBNull.Value);
                            var item = dr.GetValue(dr.GetOrdinal(field));
                            if (item is String)
                            {
                                item = FixWhiteSpaces(item as String);
                            }
                            return item;
                        }));
                }
            }
        }

        private static String FixWhiteSpaces(String item)
        {
            // Null and empty strings are returned unchanged.
            if (String.IsNullOrEmpty(item)) return item;
            // The verbatim patterns are two-character text sequences, a backslash followed by a
            // letter, not control characters. They are replaced before the lone-backslash rule
            // below, which would otherwise turn them into a space plus the letter.
            if (item.Contains(@"\n"))
            {
                item = item.Replace(@"\n", " ");
            }

            if (item.Contains(@"\N"))
            {
                item = item.Replace(@"\N", " ");
            }

            if (item.Contains(@"\t"))
            {
                item = item.Replace(@"\t", " ");
            }
            if (item.Contains(@"\m"))
            {
                item = item.Replace(@"\m", " ");
            }

            if (item.Contains("&"))
            {
                item = item.Replace("&", " ");
            }

            if (item.Contains(@""""))
            {
                item = item.Replace(@"""", " ");
            }
            if (item.Contains(@"\"))
            {
                item = item.Replace(@"\", " ");
            }

            // This is one replacement pass only, and the three-space rule wins when present, so a
            // run can still end longer than one space. Four spaces become two, and a string with
            // both a triple and a double run keeps its double run.
            if (item.Contains("   "))
            {
                item = item.Replace("   ", " ");
            }
            else if (item.Contains("  "))
            {
                item = item.Replace("  ", " ");
            }

            return item;
        }

        #endregion Methods
    }
}

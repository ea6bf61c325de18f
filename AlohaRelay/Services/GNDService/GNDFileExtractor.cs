/*
 * Stages the GND daily tables for reading. CopyFiles wipes and refills a fixed folder under the
 * application base from a given source folder and records a Jet OLE DB connection string for it.
 * CopyFileIfNotExist fetches one listed table into that folder by polling, and ReadFile loads one
 * table into typed records through AutoMapper. CopyFiles must run before ReadFile, since only
 * CopyFiles sets the connection string. Cell values are passed through unchanged, except that
 * database nulls become plain nulls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AlohaRelay.Model.Dbf.Data;
using AlohaRelay.Model.Dbf.Common;
using AutoMapper;
using NLog;

namespace AlohaRelay.Services.GNDService
{
    internal class GNDFileExtractor : IFileExtractor
    {
        /// <summary>
        /// Null until CopyFiles runs; ReadFile opens a connection with whatever value is here.
        /// </summary>
        private string _gndConnString;

        /// <summary>
        /// Defines which files and copied to GND Database
        /// </summary>
        private readonly List<string> _fileNamesToCopy = new List<string>
                                                          {
                                                              "pro.dbf",
                                                              "cmp.dbf", 
                                                              "emp.dbf",
                                                              "tdr.dbf",
                                                              "gchkinfo.dbf",
                                                              "gndtndr.dbf",
                                                              "gndsale.dbf",
                                                              "gndturn.dbf",
                                                              "gnditem.dbf",
                                                              "gndline.dbf",
                                                              "gndturn.dbf",
                                                              "gndvoid.dbf",
                                                              "odr.dbf",
                                                              "itm.dbf",
                                                              "tax.dbf"
                                                          };

        /// <summary>
        /// Copies all needed files to AlohaRelay folder. If Gnd folders doesn't exist  - it'll created.
        /// </summary>
        /// <param name="sourcePath"></param>
        public void CopyFiles(string sourcePath)
        {
            // The destination is fixed, so every call replaces the tables copied from the previous
            // source folder.
            string destinationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlohaRelay\dbf\Gnd");
            _gndConnString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=dBASE IV;", destinationPath);
            if (Directory.Exists(destinationPath))
            {
                // Finalizing unreachable objects first lets any leftover readers on the old copies
                // release their file handles, so the recursive delete can succeed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Directory.Delete(destinationPath, true);
            }
            
            Directory.CreateDirectory(destinationPath);
            // Files are selected when a listed name is a substring of the lowercased full path, so
            // casing in the source does not matter. Each matching file is copied under its own
            // name.
            var sourceFiles =
                Directory.GetFiles(sourcePath)
                         .Where(f => _fileNamesToCopy.Any(name => f.ToLower().Contains(name)));

            foreach (var file in sourceFiles)
            {
                var fileName = Path.GetFileName(file);
                File.Copy(file, Path.Combine(destinationPath, fileName), true);
            }
        }

        /// <summary>
        /// Copy requested file.
        /// </summary>
        /// <param name="sourcePath">Source path</param>
        /// <param name="fileName">File to copy</param>
        public void CopyFileIfNotExist(string sourcePath, string fileName)
        {
            // A missing source folder ends the call silently, without copying or throwing.
            if (!Directory.Exists(sourcePath))
            {
                return;
            }
            // Turns a table name into a listed file name, e.g. "GndSale" becomes "gndsale.dbf". A
            // name not in the list makes the call a no-op. This method does not create the
            // destination folder, so it must already exist.
            fileName = fileName.ToLower() + ".dbf";
            string destinationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"AlohaRelay\dbf\Gnd");
            string fileNameToCopy = _fileNamesToCopy.FirstOrDefault(f => f == fileName);

            if (!String.IsNullOrEmpty(fileNameToCopy))
            {
                string sourceFile;
                int tries = 0;
                // Up to eleven attempts one second apart. The loop stops on the first attempt that
                // finds a match, but still sleeps once after copying.
                do
                {
                    sourceFile =
                        Directory.GetFiles(sourcePath).FirstOrDefault(f => f.ToLower().Contains(fileNameToCopy));

                    if (!String.IsNullOrEmpty(sourceFile))
                    {
                        string file = Path.GetFileName(sourceFile);
                        File.Copy(sourceFile, Path.Combine(destinationPath, file), true);
                    }
                    Thread.Sleep(1000);
                    tries++;
                } while (String.IsNullOrEmpty(sourceFile) && tries < 11);

                if (String.IsNullOrEmpty(sourceFile))
                {
                    // Raised only after every attempt missed; the message names the source folder,
                    // not the file.
                    throw new IOException(String.Format("Method could not find source file({0})", sourcePath));
                }
            }
        }

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();



        /// <summary>
        /// Read target file and return list of records
        /// </summary>
        /// <returns></returns>
        public List<T> ReadFile<T>() where T : class
        {
            // The type name is used as the table and its writable public properties with
            // DataAttribute as the columns. A type Rec with Data properties Type and Amount gives
            // "SELECT Type, Amount FROM Rec.dbf as Rec".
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

            using (var conn = new OleDbConnection( _gndConnString))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = String.Format("SELECT {0} FROM {1}.dbf as {2}", buildFields, dbName,dbName);
                    _logger.Debug(cmd.CommandText);
                    OleDbDataReader reader = cmd.ExecuteReader();
                    // The map for a type is registered once, and the column list from that first
                    // call is reused afterwards.
                    CreateMaps<T>(fields);

                    // Checks the whole static configuration, so a bad map for any record type
                    // fails every read.
                    Mapper.AssertConfigurationIsValid();


                    // Rows are read while the connection is still open, so the returned list is
                    // complete before disposal.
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
            if (Mapper.FindTypeMapFor<IDataReader, T>() == null)
            {
                IMappingExpression<IDataReader, T> mapping = Mapper.CreateMap<IDataReader, T>();

                foreach (string field in fields)
                {
                    mapping.ForMember(field, m => m.MapFrom(dr => GetField(dr, field)));
                }
            }
        }

        /// <summary>
        /// Looks the column up by name on each row. DBNull becomes null, so reference and nullable
        /// properties receive null rather than a DBNull object.
        /// </summary>
        private static object GetField(IDataReader dr, string field)
        {
            var index = dr.GetOrdinal(field);
            return !dr.IsDBNull(index) ? dr.GetValue(index) : null;
        }
    }
}

/*
 * Builds on-disk test data and configuration for the relay tests. Write turns model rows into
 * dBASE III tables by reflecting over their Data-marked properties. CreateDbfFolder uses it to
 * fill a temporary root with a Data folder of dictionaries and a day folder named for BusinessDate
 * that holds two checks. RestartConfiguration clears the configuration files in the test base
 * directory, writes the given JSON, sets IBERDIR and drops the cached configuration singleton. The
 * assembly attribute runs tests one at a time because they share that singleton, those files, the
 * environment variable and the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AlohaRelay.Config;
using AlohaRelay.Model.Dbf.Common;
using AlohaRelay.Model.Dbf.Data;
using AlohaRelay.Model.Dbf.Dict;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlohaRelay.Tests
{
    /// <summary>
    /// Writes dBASE III tables from model rows, lays out a DBF folder with its Data folder and a ready
    /// GND day folder, and restarts the configuration singleton from a Configuration.json.
    /// </summary>
    internal static class DbfFixtures
    {
        /// <summary>
        /// Yesterday, taken once per test run. The day folder's name and every DOB and tender date
        /// in the fixture come from it, and the synch-date assertions compare against it in
        /// yyyy-MM-dd form.
        /// </summary>
        public static readonly DateTime BusinessDate = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Binding loopback port 0 lets the OS assign an unused port. The listener is stopped
        /// before the number is returned, so the caller can bind that port itself.
        /// </summary>
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Writes rows of T as a dBASE III table named after the type in lower case; for example,
        /// GChkInfo goes to gchkinfo.dbf. Only properties carrying DataAttribute become fields, in
        /// reflection order. With no rows the file holds just the header, the descriptors and the
        /// end marker.
        /// </summary>
        public static void Write<T>(string folder, params T[] rows)
        {
            var fields = typeof(T).GetProperties().Where(p => p.GetCustomAttribute<DataAttribute>() != null)
                .Select(p =>
                {
                    // Nullable properties are written as their underlying type. Strings become C
                    // fields of width 30, DateTime becomes D of width 8, bool becomes L of width
                    // 1, and every other type becomes N of width 12.
                    var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    return (Property: p, Type: type == typeof(string) ? 'C' : type == typeof(DateTime) ? 'D' : type == typeof(bool) ? 'L' : 'N',
                        Length: type == typeof(string) ? 30 : type == typeof(DateTime) ? 8 : type == typeof(bool) ? 1 : 12);
                }).ToList();
            // The version byte 0x03 is followed by the three last-update date bytes: year, month
            // and day.
            var data = new List<byte> { 0x03, 99, 1, 1 };
            // The record count is a 4-byte integer in the machine's BitConverter byte order, which
            // is little-endian on usual hosts.
            data.AddRange(BitConverter.GetBytes(rows.Length));
            // Header length is the 32-byte header, plus 32 bytes per field descriptor, plus 1
            // terminator byte; three fields give 33 + 96 = 129.
            data.AddRange(BitConverter.GetBytes((short)(33 + 32 * fields.Count)));
            // Record length counts one deletion-flag byte before the fields; one C field and one N
            // field give 1 + 30 + 12 = 43.
            data.AddRange(BitConverter.GetBytes((short)(1 + fields.Sum(f => f.Length))));
            // Brings the fixed header to 32 bytes: 1 + 3 + 4 + 2 + 2 + 20.
            data.AddRange(new byte[20]);
            foreach (var field in fields)
            {
                // Each descriptor is 32 bytes: an 11-byte null-padded name, the type, 4 reserved
                // bytes, the length, the decimal count and 14 reserved bytes.
                data.AddRange(Encoding.ASCII.GetBytes(field.Property.Name.PadRight(11, '\0')));
                data.Add((byte)field.Type);
                data.AddRange(new byte[4]);
                data.Add((byte)field.Length);
                // Numeric fields declare two decimals to match the F2 text written for each
                // record.
                data.Add((byte)(field.Type == 'N' ? 2 : 0));
                data.AddRange(new byte[14]);
            }
            // 0x0D ends the descriptor array, and the records start right after it.
            data.Add(0x0D);
            foreach (var row in rows)
            {
                // A space in the deletion-flag byte marks the record as live.
                data.Add((byte)' ');
                foreach (var field in fields)
                {
                    var value = field.Property.GetValue(row);
                    // Null gives an all-space field, dates are written as yyyyMMdd and booleans as
                    // T or F. Numbers get two decimals and are right-aligned in 12 characters, so
                    // 2.5 becomes eight spaces followed by "2.50".
                    var text = value switch
                    {
                        null => "",
                        DateTime date => date.ToString("yyyyMMdd"),
                        bool flag => flag ? "T" : "F",
                        string s => s,
                        _ => Convert.ToDouble(value).ToString("F2", CultureInfo.InvariantCulture).PadLeft(field.Length)
                    };
                    // Each value is padded on the right to its field width, so every record keeps
                    // the declared record length.
                    data.AddRange(Encoding.ASCII.GetBytes(text.PadRight(field.Length)));
                }
            }
            // 0x1A marks the end of the file.
            data.Add(0x1A);
            File.WriteAllBytes(Path.Combine(folder, typeof(T).Name.ToLowerInvariant() + ".dbf"), data.ToArray());
        }

        /// <summary>A DBF folder: Data holds the dictionaries, yesterday's day folder two checks.</summary>
        public static string CreateDbfFolder()
        {
            // Each call makes a fresh temp directory, so tests never read each other's tables.
            var root = Directory.CreateTempSubdirectory("dbf").FullName;
            var data = Directory.CreateDirectory(Path.Combine(root, "Data")).FullName;
            var day = Directory.CreateDirectory(Path.Combine(root, BusinessDate.ToString("yyyyMMdd"))).FullName;
            // ITM, TAX, PRO and CMP go to both Data and the day folder. CAT, CIT and BTN go only
            // to Data, and the tender, employee, order-mode and GND tables go only to the day
            // folder.
            foreach (var folder in new[] { data, day })
            {
                // Items 1 and 2 use TaxId 1 (rate 8), while item 3 uses TaxId 2 (rate 5).
                Write(folder, new ITM { Id = 1, ShortName = "Cola", LongName = "Cola 0.5", ChitName = "COLA", Price = 2.5, TaxId = 1 },
                    new ITM { Id = 2, ShortName = "Fries", LongName = "Fries", ChitName = "FRIES", Price = 3, TaxId = 1 },
                    new ITM { Id = 3, ShortName = "Burger", LongName = "Burger", ChitName = "BURGER", Price = 7, TaxId = 2 });
                Write(folder, new TAX { Id = 1, Name = "VAT", Rate = 8 }, new TAX { Id = 2, Name = "Reduced", Rate = 5 });
                Write(folder, new PRO { Id = 7, Name = "Lunch" });
                Write(folder, new CMP { Id = 1, Name = "Staff" });
            }
            Write(data, new CAT { Id = 1, Name = "Drinks" }, new CAT { Id = 2, Name = "Food" });
            Write(data, new CIT { Category = 1, ItemId = 1 }, new CIT { Category = 2, ItemId = 2 }, new CIT { Category = 2, ItemId = 3 });
            Write(data, new BTN { Id = 100, Text = "Lunch", Params = "7,0,2,0,3,0" });

            Write(day, new TDR { Id = 1, Name = "Cash" });
            Write(day, new EMP { Id = 5, Firstname = "Ann", Lastname = "Lee" });
            Write(day, new ODR { Id = 2, Name = "Dine in" });
            // These are two checks, 1001 and 1002, both by employee 5 on the business date. The
            // sale, tender and item rows below refer to these check numbers.
            Write(day, new GChkInfo { DOB = BusinessDate, Employee = 5, Checkid = 1001 }, new GChkInfo { DOB = BusinessDate, Employee = 5, Checkid = 1002 });
            Write(day, new GndSale { Check = 1001, Employee = 5, Type = 31, TypeId = 2, DOB = BusinessDate },
                new GndSale { Check = 1001, Employee = 5, Type = 2, TypeId = 1, Amount = 0.8, DOB = BusinessDate },
                new GndSale { Check = 1001, Employee = 5, Type = 5, TypeId = 1, Amount = 1, DOB = BusinessDate },
                new GndSale { Check = 1002, Employee = 5, Type = 6, TypeId = 7, Amount = 2, DOB = BusinessDate });
            Write(day, new GndTndr { Check = 1001, Employee = 5, Date = BusinessDate, SysDate = BusinessDate, TypeId = 1, Amount = 10 },
                new GndTndr { Check = 1002, Employee = 5, Date = BusinessDate, SysDate = BusinessDate, TypeId = 1, Amount = 5 });
            Write(day, new GndItem { Check = 1001, Item = 1, Price = 2.5, Quantity = 1 }, new GndItem { Check = 1002, Item = 3, Price = 7, Quantity = 1 });
            // Tables with no rows are still written, each with a header and a zero record count.
            Write<GndTurn>(day);
            Write<GndVoid>(day);
            Write<GndLine>(day);
            // The empty GNDDBF30.XXX file is created last, after every table in the day folder
            // exists.
            File.WriteAllText(Path.Combine(day, "GNDDBF30.XXX"), "");
            return root;
        }

        /// <summary>
        /// Starts the configuration singleton again from the given Configuration.json (none when null),
        /// with no backups, and points the DBF folder variable at <paramref name="dbfFolder"/>.
        /// </summary>
        public static AlohaRelayConfiguration RestartConfiguration(string json, string dbfFolder = null)
        {
            // The configuration files live next to the test binaries. Each restart therefore first
            // removes the previous test's Configuration.json, synch date file and backup folder.
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(baseDirectory, "Configuration.json"));
            File.Delete(Path.Combine(baseDirectory, "GNDSynch.txt"));
            if (Directory.Exists(Path.Combine(baseDirectory, "ConfigJsonBackup")))
            {
                Directory.Delete(Path.Combine(baseDirectory, "ConfigJsonBackup"), true);
            }
            if (json != null)
            {
                File.WriteAllText(Path.Combine(baseDirectory, "Configuration.json"), json);
            }
            // A null dbfFolder removes IBERDIR from the process environment. Only IBERDIR is set
            // here, so a JSON that renames the variable will not see this folder.
            Environment.SetEnvironmentVariable("IBERDIR", dbfFolder);
            // Clearing the private static _instance by reflection makes the next Instance call
            // load the configuration again instead of returning the cached object.
            typeof(AlohaRelayConfiguration).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var config = AlohaRelayConfiguration.Instance;
            config.ExternalIPSources = new[] { "" };
            return config;
        }
    }
}

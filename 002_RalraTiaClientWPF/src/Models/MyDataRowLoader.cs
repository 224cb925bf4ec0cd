/*
 * Loads delimited text files from local disk into MyDataRow objects, either filling an existing
 * collection or returning a new list. Column names come from the file's first row, or from
 * FieldHeaderOverride split on SplitChar; each name is converted with ToCamelCase and underscores
 * are turned into spaces. Both loaders wrap any read error with the number of rows read so far. A
 * blob storage client is kept, with its container set to the scenario ID.
 */
using CsvHelper;
using RalraTia.Core.Azure;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;

namespace RalraTia.Client.WPF.Models
{
    public class MyDataRowLoader
    {
        /// <summary>
        /// Blob client for the user endpoint; Container reads and writes its container name.
        /// </summary>
        BlobStorage fileStorage = new BlobStorage(Core.Config.Current, Core.Config.Current.UserBlobEndPoint);

        /// <summary>
        /// Used only to split FieldHeaderOverride; data rows are parsed by CsvReader with
        /// invariant-culture settings.
        /// </summary>
        public char SplitChar { get; set; } = '|';

        public MyDataRowLoader(string scenarioID)
        {
            this.Container = scenarioID;
        }

        public string Container
        {
            get { return fileStorage.ContainerName; }
            set { fileStorage.ContainerName = value; }
        }

        /// <summary>
        /// When set, these names are used and the file's first row is read as data, not as a
        /// header.
        /// </summary>
        public string? FieldHeaderOverride { get; set; }

        /// <summary>
        /// Replaces the contents of target with one MyDataRow per data row and returns the number
        /// of rows read, header included. Example: header plus 3 rows returns 4, and target holds
        /// 3. Throws if the file is missing.
        /// </summary>
        public int ProcessLocalFile(string FileName, SmartCollection<MyDataRow> target)
        {
            int i = 0;
            if (!File.Exists(FileName))
            { throw new Exception("Local file " + FileName + " was not found."); }

            bool FirstRow = true;
            var Fields = new Dictionary<int, string>();

            if (!string.IsNullOrEmpty(this.FieldHeaderOverride))
            {
                ParseHeader(FieldHeaderOverride, Fields);
                FirstRow = false;
            }

            // Notifications are held back during the load and resumed with a notify in finally,
            // even when reading throws.
            target.SuspendCollectionChangeNotification();
            target.Clear();
            try
            {
                using (var reader = new StreamReader(FileName))
                {
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        while (csv.Read())
                        {
                            if (FirstRow)
                            {
                                int j = 0;
                                // Marks the current record as the header so its cells become the
                                // column names, indexed from 0.
                                csv.ReadHeader();
                                foreach (var item in csv.HeaderRecord)
                                {
                                    Fields[j++] = item.ToCamelCase().Replace('_', ' ');
                                }
                                FirstRow = false;
                            }
                            else
                            {
                                var n = new MyDataRow();
                                // Reads as many cells as there are header names, by position.
                                for (int j = 0; j < Fields.Count; j++)
                                {
                                    n[Fields[j]] = csv.GetField(j);
                                }
                                target.Add(n);
                            }
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception($"Error on {i} Message: {ex.Message}", ex); }
            finally
            { target.ResumeCollectionChangeNotification(withNotify: true); }
            return i;
        }

        /// <summary>
        /// Same parsing as the overload above, but fills and returns a new list and does not report
        /// the row count.
        /// </summary>
        public IEnumerable<MyDataRow> ProcessLocalFile(string FileName)
        {
            int i = 0;
            List<MyDataRow> output = new();
            if (!File.Exists(FileName))
            { throw new Exception("Local file " + FileName + " was not found."); }

            bool FirstRow = true;
            var Fields = new Dictionary<int, string>();

            if (!string.IsNullOrEmpty(this.FieldHeaderOverride))
            {
                ParseHeader(FieldHeaderOverride, Fields);
                FirstRow = false;
            }

            output.Clear();
            try
            {
                using (var reader = new StreamReader(FileName))
                {
                    using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture, false))
                    {
                        while (csv.Read())
                        {
                            if (FirstRow)
                            {
                                int j = 0;
                                csv.ReadHeader();
                                foreach (var item in csv.HeaderRecord)
                                {
                                    Fields[j++] = item.ToCamelCase().Replace('_', ' ');
                                }
                                FirstRow = false;
                            }
                            else
                            {
                                var n = new MyDataRow();
                                for (int j = 0; j < Fields.Count; j++)
                                {
                                    n[Fields[j]] = csv.GetField(j);
                                }
                                output.Add(n);
                            }
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception($"Error on {i} Message: {ex.Message}", ex); }
            return output;
        }

        /// <summary>
        /// Splits the override on SplitChar, strips double quotes and normalizes each name as the
        /// file header is normalized, e.g. "\"order_id\"|qty" gives two names at indexes 0 and 1.
        /// </summary>
        private void ParseHeader(string line, Dictionary<int, string> Fields)
        {
            int i = 0;
            string[] split = line.Split(SplitChar);
            foreach (string s in split)
            { Fields[i] = split[i++].Replace("\"", "").ToCamelCase().Replace('_', ' '); }
        }

    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace _fenneTo.Utilities
{
    /// <summary>
    /// Holds one row of values keyed by header name, plus the whole table as text. Writing builds
    /// the text row by row; reading walks it line by line after LoadFromDisk.
    /// </summary>
    public class CsvTool
    {
        private string[] headers = new string[0];
        private Dictionary<string, string> rowValues = new Dictionary<string, string>();
        public int numColumns = 0;
        public string fullCsvFileText = "";
        public string newline = "\r\n";
        private StringReader stringReader = null;


        /// <summary>
        /// Leaves rowValues and any open reader as they are; ClearAndSetHeaders empties the row
        /// itself.
        /// </summary>
        public void Clear()
        {
            fullCsvFileText = "";
            numColumns = 0;
            headers = new string[0];
        }

        public void ClearAndSetHeaders(string[] inHeaders)
        {
            Clear();
            headers = inHeaders;
            rowValues.Clear();

            // Every header is followed by a comma, the last one too, so headers a and b give
            // "a,b,". Loading that line back splits it into three fields, so numColumns becomes 3
            // there.
            foreach (string h in headers)
            {
                fullCsvFileText = $"{fullCsvFileText}{h},";
                // A duplicate header name makes Add throw ArgumentException.
                rowValues.Add(h, "");
            }

            fullCsvFileText = fullCsvFileText + newline;
            numColumns = headers.Length;
        }

        public void SetValue(string columnName, string value)
        {
            // A name not among the headers adds a new entry, which RecordRow then writes as an
            // extra field.
            rowValues[columnName] = value;
        }

        public string GetStringValue(string columnName)
        {
            // Throws KeyNotFoundException for a name that is not a header.
            return rowValues[columnName];
        }

        public bool TryGetFloatValue(string columnName, out float outFloat)
        {
            string valueString = GetStringValue(columnName);
            // Parses with the current culture.
            if (float.TryParse(valueString, out outFloat))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryGetBoolValue(string columnName, out bool outBool)
        {
            string valueString = GetStringValue(columnName);
            if (bool.TryParse(valueString, out outBool))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void RecordRow()
        {
            // Values are not reset after writing, so a column that is not set again repeats its
            // previous value in the next row.
            // A value holding a comma, quote or line break is quoted, its quotes doubled.
            foreach (string v in rowValues.Values)
                fullCsvFileText = $"{fullCsvFileText}{(v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\"")},";
            fullCsvFileText = fullCsvFileText + newline;
        }

        //call ReadRow X number of times, then read all values using GetValue(), until you hit ReadRow returning false, which means there are no more rows
        //ex: while(csv.ReadRow())
        public bool ReadRow()
        {
            // Needs LoadFromDisk first, because stringReader is null until then.
            if (stringReader.Peek() < 0)
                return false;

            // Fields end at a comma and the row at a line break, except inside quotes.
            var splitUpStrings = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            int c;
            while ((c = stringReader.Read()) >= 0 && (quoted || (c != '\r' && c != '\n')))
            {
                if (c == '"' && (!quoted || stringReader.Peek() != '"'))
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    splitUpStrings.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append((char)(c == '"' ? stringReader.Read() : c));
            }
            if (c == '\r' && stringReader.Peek() == '\n')
                stringReader.Read();
            splitUpStrings.Add(field.ToString());
            // A row with a different field count ends reading here, even when later rows would
            // match.
            if (splitUpStrings.Count != numColumns)
                return false;

            for (int i = 0; i < numColumns; i++)
                rowValues[headers[i]] = splitUpStrings[i];

            return true;
        }

        public void SaveToDisk(string fileFullPath)
        {
            try
            {
                File.WriteAllText(fileFullPath, fullCsvFileText);
            }
            catch (IOException error)
            {
                LogUtils.LogError($"Error writing CSV file: {error.Message}");
            }
        }

        public bool LoadFromDisk(string fileFullPath)
        {
            try
            {
                // Only IOException is caught; other exceptions from reading or splitting
                // propagate.
                fullCsvFileText = File.ReadAllText(fileFullPath);

                //now set the rowvalues and other that needs to be set for reading from a file
                rowValues.Clear();
                stringReader?.Close();
                stringReader = new StringReader(fullCsvFileText);
                // The first line becomes the headers, and the reader is left at the first data row
                // for ReadRow.
                headers = stringReader.ReadLine().Split(',');
                foreach (string h in headers)
                    rowValues.Add(h, "");
                numColumns = headers.Length;
                return true;
            }
            catch (IOException error)
            {
                LogUtils.LogError($"Error reading CSV file: {error.Message}");
                return false;
            }
        }
    }
}

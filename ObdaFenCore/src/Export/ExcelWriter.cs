using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using XL = Microsoft.Office.Interop.Excel;

namespace ObdaFen.Core.Export
{
    /// <summary>
    /// A class that can highly customize Excel output.
    /// </summary>
    public class ExcelWriter
    {
        /// <summary>
        /// One spreadsheet application instance per writer; Quit must be called to end it, or the
        /// process stays alive.
        /// </summary>
        private XL.Application mExcelApp;
        private XL.Workbook mWorkbook;
        private XL.Worksheet mWorksheet;
        private string mHeader = "";
        private string mNotes = "";
        private bool mIncludeDateTime = true;
        /// <summary>
        /// This default is always overwritten by the constructor, so the time-of-day name only
        /// exists before construction finishes.
        /// </summary>
        private string mSheetName = DateTime.Now.ToShortTimeString();
        private int mStartRow = 1;

        /// <summary>
        /// Gets the name of the header to be placed in the file.
        /// </summary>
        public string Header { get { return mHeader; } }

        /// <summary>
        /// Gets any notes to be included in the spreadsheet.
        /// </summary>
        public string Notes { get { return mNotes; } }

        /// <summary>
        /// Determines whether to include date/time in the file.
        /// </summary>
        public bool IncludeDateTime { get { return mIncludeDateTime; } }

        /// <summary>
        /// Name of the sheet in the file.
        /// </summary>
        public string SheetName { get { return mSheetName; } }

        /// <summary>
        /// Gets the start row.
        /// </summary>
        public int StartRow { get { return mStartRow; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <param name="includeDateTime">Determines whether the date and time should be included at the top of the file.</param>
        /// <param name="header">Top of the file, name.</param>
        /// <param name="notes">Second row, notes.</param>
        /// <param name="sheetName">Name of the worksheet.</param>
        public ExcelWriter(string path, bool includeDateTime = true, string header = "", string notes = "", string sheetName = "")
        {
            mIncludeDateTime = includeDateTime;
            mNotes = notes;
            mHeader = header;
            mSheetName = sheetName;

            mExcelApp = new XL.Application();
            if (mExcelApp == null)
                throw new InvalidOperationException("Unable to instantiate excel application!");
            // An existing file is opened so its sheets are kept; otherwise a new workbook is
            // created from the single-sheet template.
            GetExcelWorkbook(path, File.Exists(path));

            if (mWorkbook == null)
                throw new InvalidOperationException(string.Format("Unable to {0} Excel workbook!", File.Exists(path) ? "open" : "create"));

            //add a new worksheet after the last one
            if (File.Exists(path))
            {
                // Adds the sheet after the current last sheet, so earlier sheets keep their order.
                mWorksheet = mWorkbook.Worksheets.Add(Type.Missing, mWorkbook.Worksheets[mWorkbook.Worksheets.Count], Type.Missing, Type.Missing) as XL.Worksheet;
                if (mWorksheet == null)
                    throw new InvalidOperationException("Error occurred adding a new Excel worksheet!");
                WriteHeader(ref mWorksheet, ref mStartRow);
            }
            else
            {
                // A fresh workbook from the worksheet template has exactly one sheet, which is
                // reused here.
                mWorksheet = mWorkbook.Worksheets[1] as XL.Worksheet;
                if (mWorksheet == null)
                    throw new Exception("Error occurred creating a new Excel worksheet!");

                WriteHeader(ref mWorksheet, ref mStartRow);
            }
        }

        /// <summary>
        /// Writes a time-to-data stamp in one row, using the specified columns.
        /// </summary>
        public void WriteMessageToColumns(ExcelMessageHeader? header, KeyValuePair<double, double>[] values, int row = 0, string col = "A", BackgroundWorker worker = null)
        {
            if (values != null)
            {
                int count = 0;
                // A row below 1 is not a valid cell reference, so the default row of 0 starts at
                // StartRow instead.
                if (row < 1)
                    row = mStartRow;
                string timeColumn = col, dataColumn = GetNextColumn(col), timeCell = string.Format("{0}{1}",timeColumn, row), dataCell = string.Format("{0}{1}", dataColumn, row);

                //write the header if one has been provided
                if (header.HasValue)
                {
                    mWorksheet.Range[timeCell].Value = header.Value.CompleteTimeHeader;
                    mWorksheet.Range[dataCell].Value = header.Value.CompleteDataHeader;
                    // Data starts on the row under the headings only when headings were written.
                    row++;
                }

                //read the values and write all data
                foreach (KeyValuePair<double, double> kvp in values)
                {
                    //report progress if needed, only report every 100th row
                    if (count++ % 100 == 0)
                        ReportProgress(ref worker, (count * 100) / (values.Length), string.Format("Writing {0}/{1}", count, values.Length));

                    timeCell = string.Format("{0}{1}", timeColumn, row);
                    // Row advances after building the second cell, so both cells of a pair share
                    // one row.
                    dataCell = string.Format("{0}{1}", dataColumn, row++);
                    mWorksheet.Range[timeCell].Value = kvp.Key;
                    mWorksheet.Range[dataCell].Value = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Writes a time-to-data stamp in one row, using the specified columns.
        /// </summary>
        public void WriteMessageToColumns(ExcelMessageHeader? header, List<KeyValuePair<double, double>> values, int row = 0, string col = "A", BackgroundWorker worker = null)
        {
            if (values != null)
            {
                int count = 0;
                if (row < 1)
                    row = mStartRow;
                string timeColumn = col, dataColumn = GetNextColumn(col), timeCell = string.Format("{0}{1}", timeColumn, row), dataCell = string.Format("{0}{1}", dataColumn, row);

                //write the header if one has been provided
                if (header.HasValue)
                {
                    mWorksheet.Range[timeCell].Value = header.Value.CompleteTimeHeader;
                    mWorksheet.Range[dataCell].Value = header.Value.CompleteDataHeader;
                    row++;
                }

                //read the values and write all data
                foreach (KeyValuePair<double, double> kvp in values)
                {
                    //report progress if needed, only report every 100th row
                    if (count++ % 100 == 0)
                        ReportProgress(ref worker, (count * 100) / (values.Count), string.Format("Writing {0}/{1}", count, values.Count));

                    timeCell = string.Format("{0}{1}", timeColumn, row);
                    dataCell = string.Format("{0}{1}", dataColumn, row++);
                    mWorksheet.Range[timeCell].Value = kvp.Key;
                    mWorksheet.Range[dataCell].Value = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Saves the Excel file and quits.
        /// </summary>
        public void SaveAndClose(string path)
        {
            if (mWorkbook != null)
            {
                // Saves to the given path without a password or access change; an existing file
                // there is handled by the application's own prompts.
                mWorkbook.SaveAs(path, Type.Missing, Type.Missing, Type.Missing, false, false,
                    XL.XlSaveAsAccessMode.xlNoChange, false, false, Type.Missing, Type.Missing, Type.Missing);

                // Marking the workbook saved stops Close from asking to save again.
                mWorkbook.Saved = true;
                mWorkbook.Close(false, Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Releases the workbook and sheet references before quitting so the application process
        /// can exit; call after SaveAndClose.
        /// </summary>
        public void Quit()
        {
            if (mExcelApp != null)
            {
                //release COM objects as well to reduce memory footprint
                if (mWorkbook != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mWorkbook);
                if (mWorksheet != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mWorksheet);

                mExcelApp.Quit();
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mExcelApp);
                // Forces a collection of the youngest generation so released runtime wrappers are
                // finalized promptly.
                System.GC.Collect(0, GCCollectionMode.Forced);
            }
        }

        /// <summary>
        /// Gets the next X columns from a specified column.
        /// </summary>
        public string NextColumn(string column, int skip = 0)
        {
            string ret = column;

            // The loop runs skip + 1 times, so skip 0 gives the next column: NextColumn("A", 2)
            // returns "D".
            for (int i = 0; i <= Math.Max(skip, 0); ++i)
            {
                ret = GetNextColumn(ret);
            }

            return ret;
        }

        private void GetExcelWorkbook(string fileName, bool existingWorkbook, bool readOnly = false)
        {
            if (existingWorkbook)
            {
                // Opens with the given read-only flag and no passwords, suppressing link updates
                // and adding the file to the recent list.
                mWorkbook = mExcelApp.Workbooks.Open(fileName, 1, readOnly, 5, "", "", true, XL.XlPlatform.xlWindows, "", true, false, 0, true, false, false);
                return;
            }

            mWorkbook = mExcelApp.Workbooks.Add(XL.XlWBATemplate.xlWBATWorksheet);
        }

        private void WriteHeader(ref XL.Worksheet wkSheet, ref int startRow)
        {
            if (!string.IsNullOrEmpty(Header))
            {
                // Header and notes sit in column A on rows 1 and 2; the date and time share row 1
                // in column B.
                wkSheet.Range["A1"].Value = Header;
                startRow++;
            }

            if (IncludeDateTime)
            {
                wkSheet.Range["B1"].Value = string.Format("{0} - {1}",DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
                // Each optional item pushes the data start down by one row; with all three present
                // StartRow becomes 4.
                startRow++;
            }

            if (!string.IsNullOrEmpty(Notes))
            {
                wkSheet.Range["A2"].Value = Notes;
                startRow++;
            }

            //set the new worksheet name
            if (!string.IsNullOrEmpty(SheetName))
            {
                //iterate through all worksheets and break when a duplicate name is found
                bool dupeName = false;
                XL.Worksheet sheet;
                // The loop stops before the last sheet, which is the sheet just added or the only
                // sheet, so it never matches its own default name.
                for (int i = 1; i < mWorkbook.Worksheets.Count; ++i)
                {
                    sheet = mWorkbook.Worksheets[i] as XL.Worksheet;
                    if (sheet != null && sheet.Name.Equals(SheetName))
                    {
                        dupeName = true;
                        break;
                    }
                }

                // On a duplicate the sheet keeps the name the application gave it rather than
                // throwing.
                if (!dupeName)
                    wkSheet.Name = SheetName;
            }

            // The post-increment value is discarded by the assignment, so StartRow keeps the value
            // counted above.
            startRow = (startRow > 1 ? startRow++ : startRow);
        }

        /// <summary>
        /// Allows for reporting the progress if our backgroundworker is allowing.
        /// </summary>
        /// <param name="worker">Backgroundworker reporting the update.</param>
        /// <param name="progress">Percentage of completion.</param>
        /// <param name="state">State of the operation.</param>
        private void ReportProgress(ref BackgroundWorker worker, int progress, string state = null)
        {
            // Without a worker, or one that does not report progress, nothing is sent; calling
            // ReportProgress on such a worker would throw.
            if (worker != null && worker.WorkerReportsProgress)
            {
                if (state != null)
                    worker.ReportProgress(progress, state);
                else
                    worker.ReportProgress(progress);
            }
        }

        /// <summary>
        /// Gets the next column in the string series.
        /// 
        /// Example:
        /// A--B
        /// Z--AA
        /// </summary>
        private string GetNextColumn(string col)
        {
            StringBuilder newCol = new StringBuilder();

            // Upper-casing lets lower-case input like "az" produce "BA".
            col = col.ToUpper();
            char[] chars = col.ToCharArray();

            // A trailing Z wraps to A and carries into the prefix: "AZ" gives "BA", "ZZ" gives
            // "AAA".
            if (chars.Last() == 'Z')
            {
                //carry over into the preceding letters
                string prefix = col.Substring(0, chars.Length - 1);
                newCol.Append(prefix.Length == 0 ? "A" : GetNextColumn(prefix));
                newCol.Append("A");
            }
            else
            {
                // Without a carry only the last letter changes; the earlier letters are copied
                // unchanged.
                for (int i = 0; i < (chars.Length - 1); ++i)
                    newCol.Append(chars[i]);

                newCol.Append((char)(chars.Last() + 1));
            }

            return newCol.ToString();
        }
    }
}

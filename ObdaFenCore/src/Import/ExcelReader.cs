/*
 * Starts an Excel instance through COM and reads one worksheet at a time from an opened workbook,
 * alongside helpers for A1-style cell references. Split parses a reference into column letters and
 * a row number, and the navigation, counting and comparison methods build on it, returning false
 * or 0 when a reference does not parse. FindColumnRange and FindRowRange step cell by cell with
 * those helpers and read the current worksheet to locate the first filled block. OpenWorkbook must
 * succeed before the searches or worksheet switching do anything. Close releases the worksheet,
 * the workbook and the application in that order.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;


namespace ObdaFen.Core.Import
{
	public class ExcelReader : IDisposable
	{
		/// <summary>
		/// Phases of a range search: first looking for a non-empty cell, then for the first empty
		/// cell after it.
		/// </summary>
		private enum AutoSearchState
		{
			SearchStart,
			SearchEnd
		}

		private Application mApp;
		private Workbook mWorkbook;
		private Worksheet mWorksheet;
		/// <summary>
		/// The 1-based position of mWorksheet, matching Excel's 1-based Worksheets indexing; it is
		/// 0 until a workbook opens.
		/// </summary>
		private int mWorksheetNumber = 0;

		public bool IsWorkbookOpen
		{
			get
			{
				return (mWorkbook != null);
			}
		}

		public int WorksheetCount
		{
			get
			{
				if (IsWorkbookOpen)
				{
					return mWorkbook.Worksheets.Count;
				}

				return 0;
			}
		}

		public ExcelReader()
		{
			// Creates the COM object from a fixed class id and casts it to the interop Application
			// type.
			Type t = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
			mApp = (Application)Activator.CreateInstance(t);
			mWorkbook = null;
			mWorksheet = null;

			if (mApp == null)
			{
				throw new Exception("Error getting handle to Excel application!");
			}
		}

		/// <summary>
		/// Splits at the first digit: the letters before it become the uppercased column, and the
		/// rest must parse as an int row. "b12" gives "B" and 12, while "12", "A1B" and "A 1" fail.
		/// On failure, column is null and row is 0.
		/// </summary>
		private bool Split(string cell, out String column, out int row)
		{
			if (!string.IsNullOrWhiteSpace(cell))
			{
				string rowText;

				foreach (char ch in cell)
				{
					if (Char.IsDigit(ch))
					{
						rowText = cell.Remove(0, cell.IndexOf(ch));
						column = cell.Remove(cell.IndexOf(ch), cell.Length - cell.IndexOf(ch)).ToUpper();

						if (column.Length > 0 && column.All(a => Char.IsLetter(a)) && int.TryParse(rowText, out row))
						{
							return true;
						}
						break;
					}
				}
			}

			row = 0;
			column = null;
			return false;
		}

		public bool GetNextColumn(string cell, out string next)
		{
			if(Split(cell, out string column, out int row))
			{
				// The last letter is stepped. When it passes 'Z', it becomes 'A' and the letters
				// before it are stepped in turn, so "Z5" gives "AA5" and "AZ5" gives "BA5".
				char nextLetter = (char)((int)column.Last() + 1);

				if(nextLetter > 'Z')
				{
					// For a one-letter column only "Z" reaches this point, giving "AA"; for longer
					// columns the stepped prefix replaces it.
					next = "AA";

					if (column.Length > 1 && GetNextColumn(column.Substring(0, column.Length - 1) + row, out string head) && Split(head, out string headColumn, out int headRow))
					{
						next = headColumn + "A";
					}

					next += row.ToString();
					return true;
				}
				else
				{
					next = string.Format("{0}{1}{2}", column.Substring(0, column.Length - 1), nextLetter, row);
					return true;
				}
			}

			next = cell;
			return false;
		}

		public bool GetPreviousColumn(string cell, out string previous)
		{
			if(Split(cell, out string column, out int row))
			{
				// Column A has no previous column, so the same reference is returned with success.
				if(column == "A")
				{
					previous = string.Format("A{0}", row);
					return true;
				}
				else
				{
					// The last letter steps back. When it drops below 'A', it becomes 'Z' and the
					// letters before it step back in turn, so "AA3" gives "Z3" and "BA3" gives "AZ3".
					char previousLetter = (char)((int)column.Last() - 1);

					if(previousLetter < 'A')
					{
						previous = "";
						string head = column.Substring(0, column.Length - 1);
						// A prefix of "A" is dropped, so "AA" becomes "Z"; any other prefix is
						// stepped back recursively.
						if (head != "A" && GetPreviousColumn(head + row, out string prev) && Split(prev, out string prevColumn, out int prevRow))
						{
							previous = prevColumn;
						}

						// Adding 'Z' to a string concatenates text, giving for example "Z3".
						previous += 'Z' + row.ToString();
						return true;
					}
					else
					{
						previous = string.Format("{0}{1}{2}", column.Substring(0, column.Length - 1), previousLetter, row);
						return true;
					}
				}
			}

			previous = cell;
			return false;
		}

		public bool GetNextRow(string cell, out string next)
		{
			if(Split(cell, out string column, out int row))
			{
				row++;
				next = string.Format("{0}{1}", column, row);
				return true;
			}

			next = cell;
			return false;
		}

		public bool GetPreviousRow(string cell, out string previous)
		{
			if(Split(cell, out string column, out int row))
			{
				// Row 1 stays at 1, so the result never goes below the first row.
				row = Math.Max(--row, 1);
				previous = string.Format("{0}{1}", column, row);
				return true;
			}

			previous = cell;
			return false;
		}

		public bool IsValidCell(string cell)
		{
			return Split(cell, out string column, out int row);
		}

		public int GetRowCount(string from, string to)
		{
			if (Split(from, out string fromColumn, out int fromRow) &&
					 Split(to, out string toColumn, out int toRow))
			{
				// Gives an inclusive count from the row numbers alone, so "A2" to "C5" gives 4,
				// and reversed arguments give zero or less.
				return toRow - fromRow + 1;
			}

			return 0;
		}
		
		public int GetColumnCount(string from, string to)
		{
			if (Split(from, out string fromColumn, out int fromRow) &&
					 Split(to, out string toColumn, out int toRow))
			{
				// "B1" to "D1" gives 3 - 1 + 1 = 3.
				return ColumnToNumber(to) - ColumnToNumber(from) + 1;
			}

			return 0;
		}

		public int CompareColumns(string from, string to)
		{
			if (Split(from, out string fromColumn, out int fromRow) &&
					 Split(to, out string toColumn, out int toRow))
			{
				// Columns are compared by their position, so a shorter column comes first.
				return ColumnToNumber(from).CompareTo(ColumnToNumber(to));
			}

			return 0;
		}

		public int CompareRows(string from, string to)
		{
			if (Split(from, out string fromColumn, out int fromRow) &&
					 Split(to, out string toColumn, out int toRow))
			{
				return fromRow.CompareTo(toRow);
			}

			return 0;
		}

		public int ColumnToNumber(string cell)
		{
			int number = 0;

			if(Split(cell, out string column, out int row))
			{
				for(int i = 0; i < column.Length; i++)
				{
					// Letters are read as base-26 digits with A as 1, so "AB" gives 1*26+2 = 28,
					// then 27 after the decrement. Column A is therefore 0, which is also the
					// result for an unparsable reference.
					number = number * 26 + (column[i] - 'A' + 1);
				}

				number--;
			}

			return number;
		}

		/// <summary>
		/// Scans down the column of cell for the first filled block: from is its first non-empty
		/// cell, and to is the last one before an empty cell. maxSearch caps the cells checked in
		/// the bounded loop, and a pending cancellation on worker returns false.
		/// </summary>
		public bool FindColumnRange(string cell, out string from, out string to, int maxSearch = 100, BackgroundWorker worker = null)
		{
			from = null;
			to = null;

			if (IsWorkbookOpen && Split(cell, out string column, out int row))
			{
				AutoSearchState searchState = AutoSearchState.SearchStart;

				if (mWorksheet.Range[cell].Value2 != null)
				{
					searchState = AutoSearchState.SearchEnd;
					from = cell;
				}

				// With maxSearch at 100, the start cell plus 99 rows below it are checked. For
				// example, if A1 and A2 are empty, A3 to A5 are filled and A6 is empty, the result
				// is from "A3" and to "A5".
				for (int searched = 1; searched < maxSearch; searched++)
				{
					if (worker != null)
					{
						if (worker.CancellationPending)
						{
							return false;
						}
					}

					if (GetNextRow(cell, out cell))
					{
						switch (searchState)
						{
							case AutoSearchState.SearchStart:
								if (mWorksheet.Range[cell].Value2 != null)
								{
									searchState = AutoSearchState.SearchEnd;
									from = cell;
								}
								break;
							case AutoSearchState.SearchEnd:
								if (mWorksheet.Range[cell].Value2 == null)
								{
									// The empty cell ends the block, so to is the row just above
									// it.
									return GetPreviousRow(cell, out to);
								}
								break;
						}
					}
				}

				// When the bounded loop ends inside a block, stepping continues with no limit
				// until an empty cell. If no start was found, the method returns false with from
				// still null.
				if (searchState == AutoSearchState.SearchEnd)
				{
					do
					{
						if (worker != null)
						{
							if (worker.CancellationPending)
							{
								return false;
							}
						}

						if (GetNextRow(cell, out cell))
						{
							if (mWorksheet.Range[cell].Value2 == null)
							{
								return GetPreviousRow(cell, out to);
							}
						}
					}
					while (mWorksheet.Range[cell].Value2 != null);
				}
			}

			return false;
		}

		/// <summary>
		/// Runs the same two-phase search as FindColumnRange, but steps rightward along the row of
		/// cell through GetNextColumn and GetPreviousColumn.
		/// </summary>
		public bool FindRowRange(string cell, out string from, out string to, int maxSearch = 100, BackgroundWorker worker = null)
		{
			from = null;
			to = null;

			if (IsWorkbookOpen && Split(cell, out string column, out int row))
			{
				AutoSearchState searchState = AutoSearchState.SearchStart;

				if (mWorksheet.Range[cell].Value2 != null)
				{
					searchState = AutoSearchState.SearchEnd;
					from = cell;
				}

				for (int searched = 1; searched < maxSearch; searched++)
				{
					if (worker != null)
					{
						if (worker.CancellationPending)
						{
							return false;
						}
					}

					if (GetNextColumn(cell, out cell))
					{
						switch (searchState)
						{
							case AutoSearchState.SearchStart:
								if (mWorksheet.Range[cell].Value2 != null)
								{
									searchState = AutoSearchState.SearchEnd;
									from = cell;
								}
								break;
							case AutoSearchState.SearchEnd:
								if (mWorksheet.Range[cell].Value2 == null)
								{
									return GetPreviousColumn(cell, out to);
								}
								break;
						}
					}
				}

				if (searchState == AutoSearchState.SearchEnd)
				{
					do
					{
						if (worker != null)
						{
							if (worker.CancellationPending)
							{
								return false;
							}
						}

						if (GetNextColumn(cell, out cell))
						{
							if (mWorksheet.Range[cell].Value2 == null)
							{
								return GetPreviousColumn(cell, out to);
							}
						}
					}
					while (mWorksheet.Range[cell].Value2 != null);
				}
			}

			return false;
		}

		public bool OpenWorkbook(string path)
		{
			if(string.IsNullOrWhiteSpace(path) || !File.Exists(path))
			{
				return false;
			}

			if (IsWorkbookOpen)
			{
				// The worksheet is released before its workbook, so no sheet reference outlives
				// the workbook.
				CloseWorksheet();
				CloseWorkbook();
			}

			// Type.Missing leaves each optional Open argument at Excel's default.
			mWorkbook = mApp.Workbooks.Open(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
				Type.Missing, Type.Missing);

			if (IsWorkbookOpen && WorksheetCount > 0)
			{
				mWorksheet = mWorkbook.Worksheets[1];
				mWorksheetNumber = 1;
				return true;
			}

			// A workbook without worksheets is closed again, so IsWorkbookOpen stays false.
			CloseWorkbook();
			return false;
		}

		public void NextWorksheet()
		{
			if (IsWorkbookOpen && WorksheetCount > 1)
			{
				CloseWorksheet();
				// Wraps around: with 3 sheets, 3 % 3 + 1 = 1 and 1 % 3 + 1 = 2. The old sheet is
				// released before the new one is fetched.
				mWorksheetNumber = mWorksheetNumber % WorksheetCount + 1;
				mWorksheet = mWorkbook.Worksheets[mWorksheetNumber];
			}
		}

		public void PreviousWorksheet()
		{
			if (IsWorkbookOpen && WorksheetCount > 1)
			{
				CloseWorksheet();
				// From sheet 1 this wraps to the last sheet, for example 3 of 3.
				mWorksheetNumber = (mWorksheetNumber - 1) <= 0 ? WorksheetCount : mWorksheetNumber - 1;
				mWorksheet = mWorkbook.Worksheets[mWorksheetNumber];
			}
		}

		private void CloseWorkbook()
		{
			if (mWorkbook != null)
			{
				// The Worksheets collection is a COM object of its own and is released separately.
				// Close(false) discards changes instead of saving them.
				Marshal.FinalReleaseComObject(mWorkbook.Worksheets);
				mWorkbook.Close(false, Type.Missing, Type.Missing);
				Marshal.FinalReleaseComObject(mWorkbook);
				mWorkbook = null;
			}
		}

		private void CloseWorksheet()
		{
			if (mWorksheet != null)
			{
				Marshal.FinalReleaseComObject(mWorksheet.Cells);
				Marshal.FinalReleaseComObject(mWorksheet);
				mWorksheet = null;
			}
		}

		/// <summary>
		/// Clearing mApp makes a second call, such as Close followed by Dispose, do nothing. The
		/// forced collection and finalizer wait free the remaining runtime-callable wrappers so the
		/// Excel process can exit.
		/// </summary>
		public void Close()
		{
			if (mApp != null)
			{
				CloseWorksheet();
				CloseWorkbook();
				mApp.Quit();
				Marshal.FinalReleaseComObject(mApp);
				mApp = null;

				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}

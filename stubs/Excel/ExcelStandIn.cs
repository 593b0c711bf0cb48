// Stand-in for the Excel host program behind Microsoft.Office.Interop.Excel: it keeps workbooks as cells in memory and saves them as XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using XL = Microsoft.Office.Interop.Excel;

namespace ExcelStandIn
{
    public class Application : XL.Application
    {
        private readonly Workbooks mWorkbooks = new Workbooks();

        public XL.Workbooks Workbooks { get { return mWorkbooks; } }

        public void Quit()
        {
            mWorkbooks.Clear();
        }
    }

    public class Workbooks : XL.Workbooks
    {
        private readonly List<Workbook> mWorkbooks = new List<Workbook>();

        /// <summary>A new workbook with one sheet, "Sheet1".</summary>
        public XL.Workbook Add(object Template)
        {
            var workbook = new Workbook();
            workbook.Sheets.Add(null, null, null, null);
            mWorkbooks.Add(workbook);
            return workbook;
        }

        /// <summary>Reads a workbook saved by Workbook.SaveAs.</summary>
        public XL.Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru,
            object Local, object CorruptLoad)
        {
            var workbook = new Workbook();
            foreach (var sheet in XDocument.Load(Filename).Root.Elements("Worksheet"))
            {
                var worksheet = (Worksheet)workbook.Sheets.Add(null, null, null, null);
                worksheet.Name = (string)sheet.Attribute("Name");
                foreach (var cell in sheet.Elements("Cell"))
                    worksheet.SetCell((string)cell.Attribute("Ref"), Convert.ChangeType(cell.Value, Type.GetType((string)cell.Attribute("Type")), CultureInfo.InvariantCulture));
            }
            mWorkbooks.Add(workbook);
            return workbook;
        }

        internal void Clear()
        {
            mWorkbooks.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return mWorkbooks.GetEnumerator();
        }
    }

    public class Workbook : XL.Workbook
    {
        private readonly Sheets mSheets = new Sheets();

        internal Sheets Sheets { get { return mSheets; } }

        public dynamic Worksheets { get { return mSheets; } }

        XL.Sheets XL._Workbook.Worksheets { get { return mSheets; } }

        public bool Saved { get; set; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XL.XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            new XDocument(new XElement("Workbook", mSheets.Items.Select(sheet => new XElement("Worksheet", new XAttribute("Name", sheet.Name),
                sheet.CellItems.Values.Select(cell => new XElement("Cell", new XAttribute("Ref", cell.Reference), new XAttribute("Type", cell.Value2.GetType().FullName),
                    Convert.ToString(cell.Value2, CultureInfo.InvariantCulture))))))).Save((string)Filename);
            Saved = true;
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class Sheets : XL.Sheets
    {
        private readonly List<Worksheet> mSheets = new List<Worksheet>();

        internal IEnumerable<Worksheet> Items { get { return mSheets; } }

        public int Count { get { return mSheets.Count; } }

        /// <summary>By 1-based index or by name.</summary>
        public object this[object Index]
        {
            get { return Index is string ? mSheets.FirstOrDefault(s => s.Name == (string)Index) : mSheets[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new sheet named SheetN, after the given sheet or else at the end.</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            var sheet = new Worksheet("Sheet" + (mSheets.Count + 1));
            int index = After is Worksheet ? mSheets.IndexOf((Worksheet)After) + 1 : mSheets.Count;
            mSheets.Insert(index, sheet);
            return sheet;
        }

        public object get__Default(object Index)
        {
            return this[Index];
        }

        public IEnumerator GetEnumerator()
        {
            return mSheets.GetEnumerator();
        }
    }

    public class Worksheet : XL.Worksheet
    {
        private readonly Cells mCells;

        internal Worksheet(string name)
        {
            Name = name;
            mCells = new Cells();
        }

        internal Dictionary<string, Range> CellItems { get { return mCells.Items; } }

        internal void SetCell(string reference, object value)
        {
            mCells.Get(reference).Value = value;
        }

        public string Name { get; set; }

        XL.Range XL._Worksheet.Cells { get { return mCells; } }

        /// <summary>Range["B3"]: the cell B3.</summary>
        public dynamic Range { get { return mCells; } }

        public XL.Range this[object Cell1, object Cell2] { get { return mCells.Get((string)Cell1); } }
    }

    /// <summary>All cells of a sheet, by reference such as "A1"; a cell without a value is null.</summary>
    public class Cells : XL.Range
    {
        internal readonly Dictionary<string, Range> Items = new Dictionary<string, Range>();

        internal Range Get(string reference)
        {
            Range cell;
            reference = reference.ToUpperInvariant();
            if (!Items.TryGetValue(reference, out cell))
            {
                cell = new Range(this, reference);
            }
            return cell;
        }

        internal void Store(Range cell)
        {
            if (cell.Value2 == null)
                Items.Remove(cell.Reference);
            else
                Items[cell.Reference] = cell;
        }

        public Range this[string reference] { get { return Get(reference); } }

        public object this[object RowIndex, object ColumnIndex]
        {
            get { return Get((string)RowIndex).Value2; }
            set { Get((string)RowIndex).Value2 = value; }
        }

        public object get_Value(object RangeValueDataType) { return null; }
        public void set_Value(object RangeValueDataType, object p1) { }
        public object Value2 { get { return null; } set { } }

        public IEnumerator GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }
    }

    /// <summary>One cell.</summary>
    public class Range : XL.Range
    {
        private readonly Cells mCells;
        private object mValue;

        internal Range(Cells cells, string reference)
        {
            mCells = cells;
            Reference = reference;
        }

        internal string Reference { get; private set; }

        public object Value
        {
            get { return mValue; }
            set { mValue = value; mCells.Store(this); }
        }

        public object Value2
        {
            get { return Value; }
            set { Value = value; }
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get { return Value; }
            set { Value = value; }
        }

        public object get_Value(object RangeValueDataType) { return Value; }
        public void set_Value(object RangeValueDataType, object p1) { Value = p1; }

        public IEnumerator GetEnumerator()
        {
            yield return this;
        }
    }
}

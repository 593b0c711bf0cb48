/*
 * Wraps one text row that is already split into columns and pulls the parts of a CAN message out
 * of it: timestamp, data length code, identifier, identifier type and data bytes. The column
 * properties say which column holds each part, and InterpretAsHex chooses hex or decimal parsing
 * for the identifier and the data. Each private getter first checks its column index against
 * Columns. When the index is out of range or the text does not parse, the getter returns false
 * with a default value. Enumerating the row yields the raw column strings.
 */
using ObdaFen.Common.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObdaFen.Common.IO {

  public sealed class CANMessageTextRow : IEnumerable<string>, INotifyPropertyChanged {

    /// <summary>
    /// Raw column text for the row. It is never null after the constructor runs.
    /// </summary>
    private string[] mColumns;

    #region Public Properties

    public int Columns {
      get { return mColumns.Length; }
    }

    /// <summary>
    /// Int auto-properties start at 0, so every column property points at the first column until it
    /// is set. A negative value marks the part as absent, because every getter rejects indexes
    /// below 0.
    /// </summary>
    public int TimestampColumn { get; set; }

    public int DlcColumn { get; set; }

    public int IdentifierColumn { get; set; }

    public int IdentifierTypeColumn { get; set; }

    public int DataColumn { get; set; }

    public bool InterpretAsHex { get; set; }

    #endregion

    #region Constructor

    public CANMessageTextRow(string[] columns) {
      // A null input becomes an empty array, so Columns is 0 and every getter returns false
      // instead of throwing.
      mColumns = columns != null ? columns : new string[] { };
    }

    #endregion

    #region Private Methods

    private bool GetTimestamp(out double timestamp) {
      if(TimestampColumn >= 0 && TimestampColumn < Columns) {
        return double.TryParse(mColumns[TimestampColumn], out timestamp);
      }
      timestamp = 0;
      return false;
    }

    private bool GetDlc(out int dlc) {
      if(DlcColumn >= 0 && DlcColumn < Columns) {
        // The DLC must parse and lie between 0 and 8 inclusive, so "9" fails.
        return mColumns[DlcColumn].TryParseInteger(out dlc) && dlc >= 0 && dlc <= 8;
      }
      dlc = 0;
      return false;
    }

    private bool GetIdentifier(out int identifier) {
      if(IdentifierColumn >= 0 && IdentifierColumn < Columns) {
        if(InterpretAsHex) {
          // Trailing x or X characters are removed before parsing, so "1A2x" parses as 1A2.
          if(!mColumns[IdentifierColumn].Trim().TrimEnd('x', 'X').TryParseIntegerAsHex(out identifier)) {
            identifier = 0;
            return false;
          }
        }
        else {
          if(!mColumns[IdentifierColumn].Trim().TrimEnd('x', 'X').TryParseInteger(out identifier)) {
            identifier = 0;
            return false;
          }
        }
        // Keeps only the low 30 bits of the identifier. For example, 0x40000123 becomes 0x123.
        identifier &= 0x3fffffff;
        if(!(identifier < 0)) {
          return true;
        }
      }
      identifier = 0;
      return false;
    }

    private bool GetIdentifierTypeColumn(out bool isExtended) {
      if(IdentifierTypeColumn >= 0 && IdentifierTypeColumn < Columns) {
        // When the type shares the identifier's column, the type is encoded in the identifier text
        // itself, either by a trailing x or by bit 31 of the parsed value.
        if(IdentifierTypeColumn == IdentifierColumn) {
          if(String.IsNullOrWhiteSpace(mColumns[IdentifierColumn])) {
            isExtended = false;
            return false;
          }
          if(mColumns[IdentifierColumn].Trim().ToLower().Last() == 'x') {
            isExtended = true;
            return true;
          }
          // Parsed here without GetIdentifier's 30-bit mask, which would clear the flag bit.
          if(InterpretAsHex ? mColumns[IdentifierColumn].Trim().TryParseIntegerAsHex(out Int32 identifier)
                            : mColumns[IdentifierColumn].Trim().TryParseInteger(out identifier)) {
            isExtended = (identifier & 0x80000000L) != 0L;
            return true;
          }
        }
        else {
          // With a separate type column, the message is extended only when the trimmed text equals
          // "x" in either case. Any other text, including empty text, means standard, and the
          // method still returns true.
          isExtended = mColumns[IdentifierTypeColumn].Trim().ToLower().Equals("x");
          return true;
        }
      }
      isExtended = false;
      return false;
    }

    private bool GetDataColumn(out byte[] data) {
      data = null;
      if(DataColumn >= 0 && DataColumn < Columns) {
        byte dataByte;
        // With a valid DLC, exactly dlc consecutive columns must parse as bytes. For example,
        // DataColumn 4 with dlc 8 and Columns 10 gives 12 > 10, so the call fails.
        if(GetDlc(out int dlc)) {
          if(DataColumn + dlc > Columns) {
            return false;
          }
          data = new byte[dlc];
          for(int x = 0; x < dlc; x++) {
            if(InterpretAsHex) {
              if(mColumns[DataColumn + x].TryParseByteAsHex(out dataByte)) {
                data[x] = dataByte;
              }
              else {
                data = null;
                return false;
              }
            }
            else {
              if(mColumns[DataColumn + x].TryParseByte(out dataByte)) {
                data[x] = dataByte;
              }
              else {
                data = null;
                return false;
              }
            }
          }
          return true;
        }
        else {
          // Without a usable DLC, the loop reads up to 8 consecutive columns and stops at the
          // first one that fails to parse. The array is then cut to the number of bytes read. If
          // no byte parses, the result is an empty array and the call still succeeds.
          data = new byte[8];
          int length = 0;
          for(int x = 0; x < Math.Min(8, Columns - DataColumn); x++) {
            if(InterpretAsHex) {
              if(mColumns[DataColumn + x].TryParseByteAsHex(out dataByte)) {
                data[x] = dataByte;
                length++;
              }
              else {
                break;
              }
            }
            else {
              if(mColumns[DataColumn + x].TryParseByte(out dataByte)) {
                data[x] = dataByte;
                length++;
              }
              else {
                break;
              }
            }
          }
          if(length == 0) {
            data = new byte[0];
            return true;
          }
          if(length < 8)
            data = data.Take(length).ToArray();
          return true;
        }
      }
      else {
        return false;
      }
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with the given name, but only when a handler is attached.
    /// </summary>
    private void UpdateProperty(string property) {
      if(PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }

    #endregion

    #region IEnumerable

    public IEnumerator<string> GetEnumerator() {
      return ((IEnumerable<string>)mColumns).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return mColumns.GetEnumerator();
    }

    #endregion
  }
}

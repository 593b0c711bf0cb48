/*
 * Turns a 1-based start byte, a 1-based start bit and a bit width into the zero-based byte range
 * and bit masks used to read an SPN value from a payload. The constructor computes every value
 * once and rejects out-of-range input with ArgumentOutOfRangeException. After that the struct only
 * exposes the values read-only.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

namespace ObdaFen.Protocols.J1939
{
  /// <summary>
  /// Contains the byte index of the bit position and length of a given value within a byte array.
  /// </summary>
  /// <remarks>
  /// StartBit must be an integer between 1 and 8. The StartBit is on the LSB side of the byte.
  /// Bits must be positive integers.
  /// </remarks>
  public struct J1939SpnPosition
  {
    #region Private members

    private Int32 mStartByte;
    private Int32 mStartBit;
    private Int32 mBitWidth;
    private Int32 mNumberOfBytes;
    private Int32 mFirstByteIndex;
    private Int32 mLastByteIndex;
    private Int32 mUpperBitsMask;
    private Int32 mLowerBitsMask;
    private Int32 mLowerBitShift;

    #endregion

    #region Getters

    public Int32 StartByte
    {
      get { return mStartByte; }
    }

    public Int32 StartBit
    {
      get { return mStartBit; }
    }

    public Int32 BitWidth
    {
      get { return mBitWidth; }
    }

    public Int32 NumberOfBytes
    {
      get { return mNumberOfBytes; }
    }

    public Int32 FirstByteIndex
    {
      get { return mFirstByteIndex; }
    }

    public Int32 LastByteIndex
    {
      get { return mLastByteIndex; }
    }

    public Int32 UpperBitsMask
    {
      get { return mUpperBitsMask; }
    }

    public Int32 LowerBitsMask
    {
      get { return mLowerBitsMask; }
    }

    public Int32 LowerBitShift
    {
      get { return mLowerBitShift; }
    }

    #endregion
    #region Constructors

    public J1939SpnPosition( Int32 startByte, Int32 startBit, Int32 bitWidth )
    {
      if( startByte < 1 ) { throw new ArgumentOutOfRangeException( "startByte", startByte, "Start byte must be strictly greater than 0!" ); }
      mStartByte = startByte;

      if( startBit < 1 || startBit > 8 ) { throw new ArgumentOutOfRangeException( "startBit", startBit, "Start bit must be between 1 and 8 inclusive!" ); }
      mStartBit = startBit;

      if( bitWidth < 1 ) { throw new ArgumentOutOfRangeException( "bitWidth", bitWidth, "Bit width must be strictly greater than 0!" ); }
      mBitWidth = bitWidth;

      // Rounds the width up to whole bytes: 12 bits need 2 bytes and 16 bits need exactly 2.
      mNumberOfBytes = ( mBitWidth % 8 == 0 ) ? mBitWidth / 8 : ( mBitWidth / 8 ) + 1;

      mFirstByteIndex = mStartByte - 1;

      mLastByteIndex = mFirstByteIndex + mNumberOfBytes - 1;

      // Values narrower than a byte sit inside one byte at the start bit. Example: start bit 5 and
      // width 3 give shift 4 and mask (0xFF >> 5) << 4 = 0x70. Widths of 8 or more start at bit 0
      // of the first byte and ignore StartBit for the shift.
      if( bitWidth < 8 )
      {
        mLowerBitShift = ( mStartBit - 1 );
        mLowerBitsMask = ( 0xFF >> ( 8 - mBitWidth ) ) << mLowerBitShift;
      }
      else
      {
        mLowerBitShift = 0;
        mLowerBitsMask = 0xFF;
      }

      // For widths above 8 that are not whole bytes, the last byte keeps only its leftover low
      // bits; width 12 leaves 4, so the mask is 0x0F. Widths of 8, 16 and other whole bytes, and
      // widths below 8, get 0xFF.
      Int32 upperBitMod = ( mBitWidth % 8 );
      if( mBitWidth > 8 && upperBitMod != 0 )
      {
        mUpperBitsMask = 0xFF >> ( 8 - upperBitMod );
      }
      else
      {
        mUpperBitsMask = 0xFF;
      }
    }

    #endregion

    #region Public methods

    public override String ToString()
    {
      // Formats start byte, start bit and width, e.g. "3.5 (3 bits)".
      return String.Format( "{0}.{1} ({2} bits)", StartByte, StartBit, BitWidth );
    }

    #endregion
  }
}

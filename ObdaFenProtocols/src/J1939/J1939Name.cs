/*
 * Holds a 64-bit J1939 NAME and decodes it into its separate fields. The NAME can come from a raw
 * UInt64, from eight payload bytes, or from field values packed into an 8-byte image. Every path
 * ends in the private Name setter, which stores the value, decodes each field with its mask and
 * shift, and raises PropertyChanged for each field and then for Name. Static TryParse helpers
 * check text input against each field's range before it reaches the field constructor. Byte 0 of
 * any array in or out always holds the least significant byte of the NAME.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;

namespace ObdaFen.Protocols.J1939
{
  public class J1939Name : INotifyPropertyChanged
  {
    #region Constants

    /// <summary>
    /// Bit layout of the NAME, from the top: bit 63 flag, bits 60-62 industry group, 56-59 vehicle
    /// system instance, 49-55 vehicle system, 40-47 function, 35-39 function instance, 32-34 ECU
    /// instance, 21-31 manufacturer code, 0-20 identity number. Bit 48 lies in no mask, so it stays
    /// in Name but feeds no field.
    /// </summary>
    private const UInt64 ARBITRARY_ADDRESS_CAPABLE_MASK = 1UL << 63;
    private const UInt64 INDUSTRY_GROUP_MASK = 7UL << 60;
    private const Int32 INDUSTRY_GROUP_SHIFT = 60;
    private const UInt64 VEHICLE_SYSTEM_INSTANCE_MASK = 15UL << 56;
    private const Int32 VEHICLE_SYSTEM_INSTANCE_SHIFT = 56;
    private const UInt64 VEHICLE_SYSTEM_MASK = 127UL << 49;
    private const Int32 VEHICLE_SYSTEM_SHIFT = 49;
    private const UInt64 FUNCTION_MASK = 255UL << 40;
    private const Int32 FUNCTION_SHIFT = 40;
    private const UInt64 FUNCTION_INSTANCE_MASK = 31UL << 35;
    private const Int32 FUNCTION_INSTANCE_SHIFT = 35;
    private const UInt64 ECU_INSTANCE_MASK = 7UL << 32;
    private const Int32 ECU_INSTANCE_SHIFT = 32;
    private const UInt64 MANUFACTURER_CODE_MASK = 2047UL << 21;
    private const Int32 MANUFACTURER_CODE_SHIFT = 21;
    private const UInt64 IDENTITY_NUMBER_MASK = 2097151UL;

    #endregion

    #region Members

    /// <summary>
    /// Raw NAME; the field members below are written only through the Name setter, so they always
    /// match this value.
    /// </summary>
    private UInt64 mName;
    private Boolean mArbitraryAddressCapable;
    private Int32 mIndustryGroup;
    private Int32 mVehicleSystemInstance;
    private Int32 mVehicleSystem;
    private Int32 mFunction;
    private Int32 mFunctionInstance;
    private Int32 mECUInstance;
    private Int32 mManufacturerCode;
    private Int32 mIdentityNumber;

    #endregion

    #region Interface

    #region Setters

    /// <summary>
    /// Accepts a decimal string or a hex string with a lowercase "0x" prefix, such as "0x5", and
    /// succeeds only for 0 to 7. Every TryParse helper below follows the same steps with its own
    /// upper bound, and on failure resets the out value to 0.
    /// </summary>
    public static Boolean TryParseIndustryGroup( String value, out Int32 industryGroup )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        // Hex path: HexNumber reads "0xFFFFFFFF" as -1, so the lower-bound check is still needed.
        // An uppercase "0X" prefix is not taken as hex.
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out industryGroup ) )
          {
            if( industryGroup >= 0 && industryGroup <= 7 ) { return true; }
          }
        }
        // Reached when there is no hex prefix or the hex value failed. A "0x" string that failed
        // the hex path also fails here, because the decimal parse rejects the x. This parse uses
        // the current culture.
        if( Int32.TryParse( value, out industryGroup ) )
        {
          if( industryGroup >= 0 && industryGroup <= 7 ) { return true; }
        }
      }
      industryGroup = 0;
      return false;
    }

    public static Boolean TryParseVehicleSystemInstance( String value, out Int32 vehicleSystemInstance )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vehicleSystemInstance ) )
          {
            if( vehicleSystemInstance >= 0 && vehicleSystemInstance <= 15 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out vehicleSystemInstance ) )
        {
          if( vehicleSystemInstance >= 0 && vehicleSystemInstance <= 15 ) { return true; }
        }
      }
      vehicleSystemInstance = 0;
      return false;
    }

    public static Boolean TryParseVehicleSystem( String value, out Int32 vehicleSystem )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vehicleSystem ) )
          {
            // 126 is the upper bound here even though the 7-bit field can hold 127.
            if( vehicleSystem >= 0 && vehicleSystem <= 126 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out vehicleSystem ) )
        {
          if( vehicleSystem >= 0 && vehicleSystem <= 126 ) { return true; }
        }
      }
      vehicleSystem = 0;
      return false;
    }

    public static Boolean TryParseFunction( String value, out Int32 function )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out function ) )
          {
            if( function >= 0 && function <= 255 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out function ) )
        {
          if( function >= 0 && function <= 255 ) { return true; }
        }
      }
      function = 0;
      return false;
    }

    public static Boolean TryParseFunctionInstance( String value, out Int32 functionInstance )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out functionInstance ) )
          {
            if( functionInstance >= 0 && functionInstance <= 31 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out functionInstance ) )
        {
          if( functionInstance >= 0 && functionInstance <= 31 ) { return true; }
        }
      }
      functionInstance = 0;
      return false;
    }

    public static Boolean TryParseECUInstance( String value, out Int32 ecuInstance )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ecuInstance ) )
          {
            if( ecuInstance >= 0 && ecuInstance <= 7 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out ecuInstance ) )
        {
          if( ecuInstance >= 0 && ecuInstance <= 7 ) { return true; }
        }
      }
      ecuInstance = 0;
      return false;
    }

    public static Boolean TryParseManufacturerCode( String value, out Int32 manufacturerCode )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out manufacturerCode ) )
          {
            if( manufacturerCode >= 0 && manufacturerCode <= 2047 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out manufacturerCode ) )
        {
          if( manufacturerCode >= 0 && manufacturerCode <= 2047 ) { return true; }
        }
      }
      manufacturerCode = 0;
      return false;
    }

    public static Boolean TryParseIdentityNumber( String value, out Int32 identityNumber )
    {
      if( !String.IsNullOrWhiteSpace( value ) )
      {
        if( value.StartsWith( "0x" ) && value.Length > 2 )
        {
          if( Int32.TryParse( value.Substring( 2, value.Length - 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out identityNumber ) )
          {
            // 2097151 is 0x1FFFFF, the largest 21-bit value.
            if( identityNumber >= 0 && identityNumber <= 2097151 ) { return true; }
          }
        }
        if( Int32.TryParse( value, out identityNumber ) )
        {
          if( identityNumber >= 0 && identityNumber <= 2097151 ) { return true; }
        }
      }
      identityNumber = 0;
      return false;
    }

    #endregion

    #region Getters

    public UInt64 Name
    {
      get { return mName; }
      // Single entry point for every constructor; decodes each field from the new value in turn.
      // Example: 1UL << 63 sets ArbitraryAddressCapable to true and every other field to 0.
      private set
      {
        mName = value;
        ArbitraryAddressCapable = ( mName & ARBITRARY_ADDRESS_CAPABLE_MASK ) != 0 ? true : false;
        IndustryGroup = (Int32)( ( mName & INDUSTRY_GROUP_MASK ) >> INDUSTRY_GROUP_SHIFT );
        VehicleSystemInstance = (Int32)( ( mName & VEHICLE_SYSTEM_INSTANCE_MASK ) >> VEHICLE_SYSTEM_INSTANCE_SHIFT );
        VehicleSystem = (Int32)( ( mName & VEHICLE_SYSTEM_MASK ) >> VEHICLE_SYSTEM_SHIFT );
        Function = (Int32)( ( mName & FUNCTION_MASK ) >> FUNCTION_SHIFT );
        FunctionInstance = (Int32)( ( mName & FUNCTION_INSTANCE_MASK ) >> FUNCTION_INSTANCE_SHIFT );
        ECUInstance = (Int32)( ( mName & ECU_INSTANCE_MASK ) >> ECU_INSTANCE_SHIFT );
        ManufacturerCode = (Int32)( ( mName & MANUFACTURER_CODE_MASK ) >> MANUFACTURER_CODE_SHIFT );
        // Identity number occupies the low 21 bits, so no shift is needed.
        IdentityNumber = (Int32)( mName & IDENTITY_NUMBER_MASK );
        UpdateProperty( "Name" );
      }
    }

    public Boolean ArbitraryAddressCapable
    {
      get { return mArbitraryAddressCapable; }
      private set
      {
        mArbitraryAddressCapable = value;
        UpdateProperty( "ArbitraryAddressCapable" );
      }
    }

    public Int32 IndustryGroup
    {
      get { return mIndustryGroup; }
      private set
      {
        mIndustryGroup = value;
        UpdateProperty( "IndustryGroup" );
      }
    }

    public Int32 VehicleSystemInstance
    {
      get { return mVehicleSystemInstance; }
      private set
      {
        mVehicleSystemInstance = value;
        UpdateProperty( "VehicleSystemInstance" );
      }
    }

    public Int32 VehicleSystem
    {
      get { return mVehicleSystem; }
      private set
      {
        mVehicleSystem = value;
        UpdateProperty( "VehicleSystem" );
      }
    }

    public Int32 Function
    {
      get { return mFunction; }
      private set
      {
        mFunction = value;
        UpdateProperty( "Function" );
      }
    }

    public Int32 FunctionInstance
    {
      get { return mFunctionInstance; }
      private set
      {
        mFunctionInstance = value;
        UpdateProperty( "FunctionInstance" );
      }
    }

    public Int32 ECUInstance
    {
      get { return mECUInstance; }
      private set
      {
        mECUInstance = value;
        UpdateProperty( "ECUInstance" );
      }
    }

    public Int32 ManufacturerCode
    {
      get { return mManufacturerCode; }
      private set
      {
        mManufacturerCode = value;
        UpdateProperty( "ManufacturerCode" );
      }
    }

    public Int32 IdentityNumber
    {
      get { return mIdentityNumber; }
      private set
      {
        mIdentityNumber = value;
        UpdateProperty( "IdentityNumber" );
      }
    }

    #endregion
    #region Constructors

    /// <summary>
    /// Any 64-bit value is accepted and decoded as is.
    /// </summary>
    public J1939Name( UInt64 name )
    {
      this.Name = name;
    }

    /// <summary>
    /// Packs the fields into a zeroed 8-byte little-endian image, then reads it as a UInt64. Each
    /// Pack call masks its value to the field width, so out-of-range input is truncated rather than
    /// rejected; industryGroup 9, for example, becomes 1. Pack calls that share a byte keep the
    /// bits of the other fields, so their order does not matter.
    /// </summary>
    public J1939Name( Int32 industryGroup
                    , Int32 vehicleSystem
                    , Int32 vehicleSystemInstance
                    , Int32 function
                    , Int32 functionInstance
                    , Int32 ecuInstance
                    , Int32 manufacturerCode
                    , Int32 identityNumber
                    , Boolean arbitraryAddressCapable = false )
    {
      Byte[] bytes = new Byte[ 8 ];
      PackIndustryGroup( bytes, industryGroup );
      PackVehicleSystem( bytes, vehicleSystem );
      PackVehicleSystemInstance( bytes, vehicleSystemInstance );
      PackFunction( bytes, function );
      PackFunctionInstance( bytes, functionInstance );
      PackECUInstance( bytes, ecuInstance );
      PackManufacturerCode( bytes, manufacturerCode );
      PackIdentityNumber( bytes, identityNumber );
      PackArbitraryAddressCapable( bytes, arbitraryAddressCapable );
      // BitConverter reads in host order, so reversing on a big-endian host keeps byte 0 as the
      // least significant byte.
      if( !BitConverter.IsLittleEndian )
      {
        this.Name = BitConverter.ToUInt64( bytes.Reverse().ToArray(), 0 );
      }
      else
      {
        this.Name = BitConverter.ToUInt64( bytes.ToArray(), 0 );
      }
    }

    /// <summary>
    /// Payload must be exactly eight bytes with byte 0 least significant; null or any other length
    /// throws.
    /// </summary>
    public J1939Name( Byte[] payload )
    {
      if( payload == null ) { throw new ArgumentNullException( "payload", "Payload argument must not be null!" ); }
      if( payload.Length != 8 ) { throw new ArgumentException( "J1939Name object requires the payload argument to contain exactly 8 elements!", "payload" ); }
      if( !BitConverter.IsLittleEndian )
      {
        this.Name = BitConverter.ToUInt64( payload.Reverse().ToArray(), 0 );
      }
      else
      {
        this.Name = BitConverter.ToUInt64( payload.ToArray(), 0 );
      }
    }

    #endregion

    #region Un-pack

    /// <summary>
    /// Unpack helpers use the same layout as the Name setter but work on the 8-byte image, where
    /// byte 7 holds bits 56-63 and byte 0 holds bits 0-7.
    /// </summary>
    private Boolean GetArbitraryAddressCapable( Byte[] data )
    {
      return ( data[ 7 ] & 0x80 ) != 0;
    }

    /// <summary>
    /// Only sets the flag and never clears it, so the bit reflects the argument only when the array
    /// starts at zero, as it does in the field constructor.
    /// </summary>
    private void PackArbitraryAddressCapable( Byte[] data, Boolean arbitraryAddressCapable )
    {
      if( arbitraryAddressCapable )
      {
        data[ 7 ] |= 0x80;
      }
    }

    private Int32 GetIndustryGroup( Byte[] data )
    {
      // Group sits in bits 4-6 of byte 7: a byte of 0xD3 masks to 0x50, which shifts down to 5.
      return ( data[ 7 ] & 0x70 ) >> 4;
    }

    private void PackIndustryGroup( Byte[] data, Int32 industryGroup )
    {
      // Mask 0x8F keeps the flag bit and the vehicle system instance bits of byte 7 while the
      // 3-bit group goes into bits 4-6.
      data[ 7 ] = (Byte)( ( data[ 7 ] & 0x8F ) | ( ( industryGroup & 0x07 ) << 4 ) );
    }

    private Int32 GetVehicleSystemInstance( Byte[] data )
    {
      return ( data[ 7 ] & 0x0F );
    }

    private void PackVehicleSystemInstance( Byte[] data, Int32 vehicleSystemInstance )
    {
      data[ 7 ] = (Byte)( ( data[ 7 ] & 0xF0 ) | ( vehicleSystemInstance & 0x0F ) );
    }

    private Int32 GetVehicleSystem( Byte[] data )
    {
      return ( data[ 6 ] & 0xFE ) >> 1;
    }

    private void PackVehicleSystem( Byte[] data, Int32 vehicleSystem )
    {
      // Vehicle system takes the upper 7 bits of byte 6, and bit 0 (NAME bit 48) keeps its
      // previous value.
      data[ 6 ] = (Byte)( ( data[ 6 ] & 0x01 ) | ( ( vehicleSystem & 0x7F ) << 1 ) );
    }

    private Int32 GetFunction( Byte[] data )
    {
      return data[ 5 ];
    }

    private void PackFunction( Byte[] data, Int32 function )
    {
      data[ 5 ] = (Byte)( function & 0xFF );
    }

    private Int32 GetFunctionInstance( Byte[] data )
    {
      return ( data[ 4 ] & 0xF8 ) >> 3;
    }

    private void PackFunctionInstance( Byte[] data, Int32 functionInstance )
    {
      // Function instance and ECU instance share byte 4, with 5 bits on top and 3 below. Example:
      // function instance 2 and ECU instance 5 give (2 << 3) | 5 = 0x15.
      data[ 4 ] = (Byte)( ( data[ 4 ] & 0x07 ) | ( ( functionInstance & 0x1F ) << 3 ) );
    }

    private Int32 GetECUInstance( Byte[] data )
    {
      return ( data[ 4 ] & 0x07 );
    }

    private void PackECUInstance( Byte[] data, Int32 ecuInstance )
    {
      data[ 4 ] = (Byte)( ( data[ 4 ] & 0xF8 ) | ( ecuInstance & 0x07 ) );
    }

    private Int32 GetManufacturerCode( Byte[] data )
    {
      // Manufacturer code spans two bytes: bits 3-10 are in byte 3 and bits 0-2 are in the top of
      // byte 2.
      return ( data[ 3 ] << 3 ) + ( ( data[ 2 ] & 0xE0 ) >> 5 );
    }

    private void PackManufacturerCode( Byte[] data, Int32 manufacturerCode )
    {
      // Example: 0x123 puts 3 << 5 = 0x60 into the top bits of byte 2 and 0x122 >> 3 = 0x24 into
      // byte 3. Reading back gives (0x24 << 3) + 3 = 0x123.
      data[ 2 ] = (Byte)( ( data[ 2 ] & 0x1F ) | ( ( manufacturerCode & 0x07 ) << 5 ) );
      data[ 3 ] = (Byte)( ( manufacturerCode & 0x7FE ) >> 3 );
    }

    private Int32 GetIdentityNumber( Byte[] data )
    {
      return data[ 0 ] + ( data[ 1 ] << 8 ) + ( ( data[ 2 ] & 0x1F ) << 16 );
    }

    /// <summary>
    /// Identity number fills bytes 0 and 1 plus the low 5 bits of byte 2, leaving the manufacturer
    /// code bits in byte 2 intact.
    /// </summary>
    private void PackIdentityNumber( Byte[] data, Int32 identityNumber )
    {
      identityNumber &= 0x1FFFFF;
      data[ 0 ] = (Byte)( identityNumber & 0xFF );
      data[ 1 ] = (Byte)( ( identityNumber & 0xFF00 ) >> 8 );
      data[ 2 ] = (Byte)( ( data[ 2 ] & 0xE0 ) | ( ( identityNumber & 0x1F0000 ) >> 16 ) );
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Inverse of the byte-array constructor: eight bytes, least significant NAME byte first, on
    /// any host.
    /// </summary>
    public Byte[] GetNameBytes()
    {
      if( !BitConverter.IsLittleEndian )
      {
        return BitConverter.GetBytes( mName ).Reverse().ToArray();
      }
      return BitConverter.GetBytes( mName ).ToArray();
    }

    /// <summary>
    /// A numerically smaller NAME counts as higher priority; equal NAMEs return false in both
    /// directions.
    /// </summary>
    public Boolean IsHigherPriorityThan( J1939Name name )
    {
      return this.Name < name.Name;
    }

    public Boolean IsHigherPriorityThan( ulong name )
    {
      return this.Name < name;
    }

    public override String ToString()
    {
      // Always prints 16 uppercase hex digits; for example, 1UL << 63 prints as
      // 0x8000000000000000.
      return String.Format( "0x{0:X16}", this.mName );
    }

    #endregion

    #endregion
    #region INotifyPropertyChanged members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged only when a handler is attached.
    /// </summary>
    private void UpdateProperty( string propertyName )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }

    #endregion
  }
}

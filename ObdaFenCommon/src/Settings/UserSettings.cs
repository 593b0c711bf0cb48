using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using ObdaFen.Common.IO;

namespace ObdaFen.Common.Settings
{
    /// <summary>
    /// Keeps named settings in one dictionary and round-trips them through XML. Each value's
    /// runtime type picks its "Type" attribute on save, and that attribute picks the parse on load.
    /// A new value type therefore needs a branch in Save(XmlWriter), a case in Load(XmlReader), and
    /// identical "Type" text in both. Types with no branch are saved through ToString() as "String"
    /// and come back as strings; a DateTime set through the indexer, for example, loads back as its
    /// text.
    /// </summary>
    public sealed class UserSettings : IXmlSerializable, IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Defines the latest version number for the file org format
        /// </summary>
        public const int LATEST_VERSION = 1;

        /// <summary>
        /// Comment class for XML output
        /// </summary>
        private struct Comment
        {
            public string Value;

            /// <summary>
            /// Wrapping the text in a private type lets Save tell comments apart from string
            /// settings by runtime type. Callers can add one only through WriteComment.
            /// </summary>
            public Comment(string value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Defines the XmlReader settings for this class
        /// </summary>
        /// <returns></returns>
        private static XmlReaderSettings GetDefaultReaderSettings()
        {
            // IgnoreWhitespace is required by the array readers in Load, which throw on any node
            // that is neither an Element nor an EndElement; the indented output would otherwise
            // produce whitespace nodes there. IgnoreComments drops the entries written by
            // WriteComment.
            return new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                CloseInput = true
            };
        }

        private static XmlWriterSettings GetDefaultWriterSettings()
        {
            // Indent puts whitespace between elements; reading it back relies on IgnoreWhitespace
            // in the reader settings.
            return new XmlWriterSettings()
            {
                Indent = true,
                CloseOutput = true
            };
        }

        /// <summary>
        /// Data format version (use for future revisions of this tool); note that Save() does not alter this value
        /// </summary>
        int mVersion;

        string mName;
        /// <summary>
        /// Holds settings and comments alike, keyed by name. Values are stored boxed, so their
        /// runtime type decides both the "Type" Save writes and which Read method can unbox them.
        /// </summary>
        Dictionary<string, object> mData;

        /// <summary>
        /// Not written to the file; it must be set again after loading before encrypted values are
        /// read.
        /// </summary>
        string mEncryptionPassword;

        private const string IDENTIFIER_KEY = "39222EF4-F026-44D4-B279-0BEA8D5B78AF";

        private const string DEFAULT_ENCRYPTION_KEY = "<default-encryption-key>";

        private const string DEFAULT_PASSWORD = "<default-password>";

        /// <summary>
        /// Initializes a blank user settings collection
        /// </summary>
        public UserSettings()
        {
            // Load replaces this only when the file has a Version attribute.
            mVersion = 1;

            // Initialize a default collection
            mData = new Dictionary<string, object>();

            // Apply the default encryption password
            mEncryptionPassword = DEFAULT_PASSWORD;

            // Apply an empty name
            mName = string.Empty;
        }

        /// <summary>
        /// Initializes an initialized user settings collection from a file
        /// </summary>
        public UserSettings(string fileName) : this() // <-- Create a default blank, then load the data from a file
        {
            // The blank state from this() comes first, so Load only adds to an empty collection. A
            // failed load throws out of the constructor.
            Load(fileName);
        }

        /// <summary>
        /// File format version
        /// </summary>
        public int Version { get { return mVersion; } }

        /// <summary>
        /// User defined name of the settings
        /// </summary>
        public string Name { get { return mName; } set { mName = value; } }

        /// <summary>
        /// Number of saved settings items in this file
        /// </summary>
        public int Count { get { return mData.Count; } }

        /// <summary>
        /// True if this contains any saved user settings
        /// </summary>
        public bool IsEmpty { get { return mData.Count == 0; } }

        /// <summary>
        /// Returns whether a setting with the specified name exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Exists(string name)
        {
            // A null name throws ArgumentNullException from the dictionary.
            return mData.ContainsKey(name);
        }

        /// <summary>
        /// Gets or sets the user configuration setting by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object this[string name]
        {
            // Throws KeyNotFoundException for a name that was never written.
            get { return mData[name]; }
            // Takes any object, without the null handling the typed Write overloads apply. What
            // Save does with the value depends only on its runtime type.
            set { mData[name] = value; }
        }

        /// <summary>
        /// Gets the specified user configuration setting's defined type by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Type GetItemType(string name)
        {
            // A setting stored as null, such as a null int?, has no runtime type, so calling
            // GetType on it throws NullReferenceException. A comment entry reports the private
            // Comment type.
            return mData[name].GetType();
        }

        /// <summary>
        /// Set the password to use when reading and writing encrypted values
        /// </summary>
        public string EncryptionPassword { get { return mEncryptionPassword; } set { mEncryptionPassword = value; } }

        /// <summary>
        /// Saves the user configuration file to the specified path
        /// </summary>
        /// <param name="fileName">The user config file path</param>
        public void Save(string fileName)
        {
            // XmlSerializer writes the root UserSettings element and calls WriteXml for its
            // content. XmlWriter.Create replaces any existing file at this path.
            using (XmlWriter writer = XmlWriter.Create(fileName, GetDefaultWriterSettings()))
                new XmlSerializer(typeof(UserSettings)).Serialize(writer, this);
        }

        /// <summary>
        /// Writes the user configuration to the specified stream
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        public void Save(Stream stream)
        {
            // CloseOutput is set, so disposing the writer closes the caller's stream as well.
            using (XmlWriter writer = XmlWriter.Create(stream, GetDefaultWriterSettings()))
                new XmlSerializer(typeof(UserSettings)).Serialize(writer, this);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, string value)
        {
            // Null is folded into an empty string, so a string setting never holds null and Save
            // always writes it.
            if (string.IsNullOrEmpty(value))
                value = string.Empty;

            // Same effect as assigning through the indexer; Add on its own would throw
            // ArgumentException on a repeated name.
            if(Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<string> values)
        {
            // The sequence is stored as given, not copied. Save enumerates it at save time, and a
            // Read*Array method returns it only if it is a List of that element type.
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value (encrypts data using the provided password, and a simple salt)
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void WriteSecure(string name, string value)
        {
            // Null or empty input is stored as an empty string without being encrypted. The value
            // is encrypted now with the current EncryptionPassword; changing the password later
            // does not re-encrypt it. The password itself is never saved to the file.
            string encryptedValue = (string.IsNullOrEmpty(value)) ? string.Empty : Encryption.Encrypt(value, EncryptionPassword);
            
            Write(name, encryptedValue);
        }

        /// <summary>
        /// Write the specified value (encrypts data using the provided password, and a simple salt)
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void WriteSecure(string name, IEnumerable<string> values)
        {
            // The stored object is whatever Encryption.Encrypt returns for the list, and Save
            // picks its "Type" from that object's runtime type.
            if (Exists(name))
                mData[name] = Encryption.Encrypt(values, EncryptionPassword);
            else
                mData.Add(name, Encryption.Encrypt(values, EncryptionPassword));
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, bool value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, bool? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<bool> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, int value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, int? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<int> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, uint value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, uint? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<uint> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, byte value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, byte? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<byte> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, sbyte value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, sbyte? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<sbyte> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, ushort value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, ushort? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<ushort> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, short value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, short? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<short> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, long value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, long? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<long> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, ulong value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, ulong? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<ulong> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, float value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, float? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<float> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, double value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, double? value)
        {
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting values</param>
        public void Write(string name, IEnumerable<double> values)
        {
            if (Exists(name))
                mData[name] = values;
            else
                mData.Add(name, values);
        }

        /// <summary>
        /// Writes the specified enumeration value to the user config file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The user config element name</param>
        /// <param name="value">The value to write to the user config file</param>
        public void Write<T>(string name, T value)
        {
            // Stores the ToString() text, not the value, so it loads back as a string and must be
            // read with ReadString or ReadEnum. Overload resolution picks this method for any
            // argument with no exactly matching non-generic overload, a List<int> included, since
            // T then matches with no conversion at all.
            if (Exists(name))
                mData[name] = value.ToString();
            else
                mData.Add(name, value.ToString());
        }

        /// <summary>
        /// Write the specified value
        /// </summary>
        /// <param name="name">The setting name</param>
        /// <param name="value">The setting value</param>
        public void Write(string name, UserSettings value)
        {
            // Stores the reference, so later changes to value show up in this collection and in
            // its saved output.
            if (Exists(name))
                mData[name] = value;
            else
                mData.Add(name, value);
        }

        /// <summary>
        /// Adds a read-only comment to the settings collection
        /// </summary>
        /// <param name="comment">The XML comment</param>
        public void WriteComment(string comment)
        {
            // A new GUID string is used as the key, so each comment is its own entry and never
            // replaces a setting or an earlier comment. Comment entries count toward Count and
            // IsEmpty and show up when enumerating, with that GUID as their name.
            mData.Add(Guid.NewGuid().ToString(), new Comment(comment));
        }

        /// <summary>
        /// Reads a user configuration setting as a string of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public string ReadString(string name)
        {
            // The setting must hold a string, otherwise the cast throws InvalidCastException.
            return (string)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a string array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<string> ReadStringArray(string name)
        {
            return (List<string>)mData[name];
        }

        /// <summary>
        /// Reads an encrypted user configuration setting as a string using the provided password/encryption key
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public string ReadSecure(string name)
        {
            // Decrypts with the EncryptionPassword in effect at this call, which may differ from
            // the one WriteSecure used. The cast throws InvalidCastException if the setting does
            // not hold a string.
            return Encryption.Decrypt((string)mData[name], EncryptionPassword);
        }
        
        /// <summary>
        /// Reads an encrypted user configuration setting as a string array using the provided password/encryption key
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<string> ReadSecureArray(string name)
        {
            // Either cast throws InvalidCastException when the stored object or the decrypted
            // result is not of the expected type.
            return (List<string>)Encryption.Decrypt((IEnumerable<string>)mData[name], EncryptionPassword);
        }

        /// <summary>
        /// Reads a user configuration setting as a boolean of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public bool ReadBoolean(string name)
        {
            return (bool)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable boolean of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public bool? ReadNullableBool(string name)
        {
            return (bool?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a boolean array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<bool> ReadBoolArray(string name)
        {
            return (List<bool>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a sbyte of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public SByte ReadSByte(string name)
        {
            return (SByte)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable sbyte of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public SByte? ReadNullableSByte(string name)
        {
            return (SByte?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a sbyte array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<SByte> ReadSByteArray(string name)
        {
            return (List<SByte>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a byte of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public byte ReadByte(string name)
        {
            return (byte)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable byte of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public byte? ReadNullableByte(string name)
        {
            return (byte?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a byte array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<byte> ReadByteArray(string name)
        {
            return (List<byte>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a short of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public short ReadShort(string name)
        {
            return (short)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable short of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public short? ReadNullableShort(string name)
        {
            return (short?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a short array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<short> ReadShortArray(string name)
        {
            return (List<short>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ushort of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public ushort ReadUShort(string name)
        {
            return (ushort)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ushort of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public ushort? ReadNullableUShort(string name)
        {
            return (ushort?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ushort array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<ushort> ReadUShortArray(string name)
        {
            return (List<ushort>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as an int of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public int ReadInt(string name)
        {
            // The cast unboxes, so the stored type must be exactly int. A value written as long 5
            // or short 5 throws InvalidCastException here, even though 5 fits in an int.
            return (int)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable int of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public int? ReadNullableInt(string name)
        {
            // A stored null returns null, and a stored int returns its value, because a boxed int
            // unboxes to int?.
            return (int?)mData[name];
        }
        
        /// <summary>
        /// Reads a user configuration setting as an int array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<int> ReadIntArray(string name)
        {
            // Succeeds only when the stored object is a List<int>, as Load produces. A sequence
            // passed to Write as an int[] or another IEnumerable<int> is stored as that object and
            // fails this cast.
            return (List<int>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a uint of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public uint ReadUInt(string name)
        {
            return (uint)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a uint of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public uint? ReadNullableUInt(string name)
        {
            return (uint?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a uint array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<uint> ReadUIntArray(string name)
        {
            return (List<uint>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a long of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public long ReadLong(string name)
        {
            // Example: Write("n", 5) stores an int, and ReadLong("n") then throws, because a boxed
            // int does not unbox to long.
            return (long)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a nullable long of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public long? ReadNullableLong(string name)
        {
            return (long?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a long array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<long> ReadLongArray(string name)
        {
            return (List<long>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ulong of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public ulong ReadULong(string name)
        {
            return (ulong)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ulong of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public ulong? ReadNullableULong(string name)
        {
            return (ulong?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a ulong array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<ulong> ReadULongArray(string name)
        {
            return (List<ulong>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a float of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public float ReadFloat(string name)
        {
            return (float)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a float of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public float? ReadNullableFloat(string name)
        {
            return (float?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a float array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<float> ReadFloatArray(string name)
        {
            return (List<float>)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a double of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public double ReadDouble(string name)
        {
            return (double)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a double of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting value</returns>
        public double? ReadNullableDouble(string name)
        {
            return (double?)mData[name];
        }

        /// <summary>
        /// Reads a user configuration setting as a double array of the specified setting name
        /// </summary>
        /// <param name="name">The user configuration setting name</param>
        /// <returns>The setting values</returns>
        public List<double> ReadDoubleArray(string name)
        {
            return (List<double>)mData[name];
        }

        /// <summary>
        /// Reads the specified enumeration value from the user config file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The user config element name</param>
        public T ReadEnum<T>(string name)
        {
            // Parses the stored text back, case-sensitively. Write<T> stored value.ToString(), so
            // an enum value Red is stored as "Red", saved with Type "String", and parsed back
            // here. A flags combination written as "A, B" also parses.
            return (T)Enum.Parse(typeof(T), mData[name].ToString());
        }

        /// <summary>
        /// Reads the specified UserSettings value from the user config file
        /// </summary>
        /// <param name="name">The user config element name</param>
        public UserSettings ReadUserSettings(string name)
        {
            // A nested collection loaded from a file was created by XmlSerializer and carries the
            // default EncryptionPassword.
            return (UserSettings)mData[name];
        }

        /// <summary>
        /// Loads the user config file at the provided file path
        /// </summary>
        /// <param name="fileName">The path of the user config file to load</param>
        public void Load(string fileName)
        {
            // CloseInput in the reader settings makes disposing the reader close the FileStream
            // opened here.
            using (XmlReader reader = XmlReader.Create(File.OpenRead(fileName), GetDefaultReaderSettings()))
            {
                // The first node must be the XML declaration. An empty file makes Read return
                // false at once, and a file that starts directly with the root element is rejected
                // as well, even if it is otherwise valid XML.
                if (!reader.Read() || reader.NodeType != XmlNodeType.XmlDeclaration)
                    throw new FileFormatException(string.Format("Invalid file format! Missing declaration."));

                Load(reader);
            } // END USING
        }

        /// <summary>
        /// Loads the user configuration from the specified stream
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        public void Load(Stream stream)
        {
            // CloseInput is set, so the caller's stream is closed when this returns, also when
            // loading fails, and cannot be read further afterwards.
            using (XmlReader reader = XmlReader.Create(stream, GetDefaultReaderSettings()))
            {
                if (!reader.Read() || reader.NodeType != XmlNodeType.XmlDeclaration)
                    throw new FileFormatException(string.Format("Invalid file format! Missing declaration."));

                Load(reader);
            } // END USING
        }

        /// <summary>
        /// Runs through WriteXml after XmlSerializer has already opened the root UserSettings
        /// element, so only attributes and children are written here and the serializer closes the
        /// root. Entries are written in Dictionary enumeration order, which Dictionary does not
        /// promise to be insertion order.
        /// </summary>
        private void Save(XmlWriter writer)
        {

            // Create root attributes
            writer.WriteAttributeString("Name", mName );
            // Writes mVersion as constructed or loaded; saving never raises it.
            writer.WriteAttributeString("Version", Version.ToString());

            // Write each value in the dictionary
            foreach (KeyValuePair<string, object> entry in mData)
            {
                // A null value has no runtime type to choose a "Type" from, so the entry is left
                // out. A nullable setting written as null is therefore absent after reloading, and
                // Exists returns false for it.
                if (entry.Value == null)
                    continue;

                // Comments become XML comments, and the reader settings ignore comments, so they
                // are written but never read back. After a Load the collection holds none of them.
                if (entry.Value.GetType() == typeof(Comment))
                {
                    writer.WriteComment(((Comment)entry.Value).Value);
                    continue;
                }

                writer.WriteStartElement("Setting");
                writer.WriteAttributeString("Name", entry.Key);

                // Each branch matches the exact runtime type, so a setting is written under the
                // type it was stored with. An int 5 is written as Type "Int" and loads back as
                // int, never widened.
                if (entry.Value.GetType() == typeof(bool))
                {
                    writer.WriteAttributeString("Type", "Bool");
                    // bool.ToString() writes "True" or "False", which bool.TryParse in Load
                    // accepts.
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(bool?))
                {
                    writer.WriteAttributeString("Type", "Bool?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<bool>)
                {
                    // One Element child is written per item. The item count is not stored; Load
                    // rebuilds the list from the children.
                    writer.WriteAttributeString("Type", "Bool[]");

                    foreach (bool item in (IEnumerable<bool>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(sbyte))
                {
                    writer.WriteAttributeString("Type", "SByte");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(sbyte?))
                {
                    writer.WriteAttributeString("Type", "SByte?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<sbyte>)
                {
                    writer.WriteAttributeString("Type", "SByte[]");

                    foreach (sbyte item in (IEnumerable<sbyte>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(byte))
                {
                    writer.WriteAttributeString("Type", "Byte");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(byte?))
                {
                    writer.WriteAttributeString("Type", "Byte?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<byte>)
                {
                    writer.WriteAttributeString("Type", "Byte[]");

                    foreach (byte item in (IEnumerable<byte>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(short))
                {
                    writer.WriteAttributeString("Type", "Short");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(short?))
                {
                    writer.WriteAttributeString("Type", "Short?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<short>)
                {
                    writer.WriteAttributeString("Type", "Short[]");

                    foreach (short item in (IEnumerable<short>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(ushort))
                {
                    writer.WriteAttributeString("Type", "UShort");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(ushort?))
                {
                    writer.WriteAttributeString("Type", "UShort?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<ushort>)
                {
                    writer.WriteAttributeString("Type", "UShort[]");

                    foreach (ushort item in (IEnumerable<ushort>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(int))
                {
                    writer.WriteAttributeString("Type", "Int");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(int?))
                {
                    writer.WriteAttributeString("Type", "Int?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<int>)
                {
                    writer.WriteAttributeString("Type", "Int[]");

                    foreach (int item in (IEnumerable<int>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(uint))
                {
                    writer.WriteAttributeString("Type", "UInt");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(uint?))
                {
                    writer.WriteAttributeString("Type", "UInt?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<uint>)
                {
                    writer.WriteAttributeString("Type", "UInt[]");

                    foreach (uint item in (IEnumerable<uint>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(long))
                {
                    writer.WriteAttributeString("Type", "Long");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(long?))
                {
                    writer.WriteAttributeString("Type", "Long?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<long>)
                {
                    writer.WriteAttributeString("Type", "Long[]");

                    foreach (long item in (IEnumerable<long>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(ulong))
                {
                    writer.WriteAttributeString("Type", "ULong");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(ulong?))
                {
                    writer.WriteAttributeString("Type", "ULong?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<ulong>)
                {
                    writer.WriteAttributeString("Type", "ULong[]");

                    foreach (ulong item in (IEnumerable<ulong>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(float))
                {
                    writer.WriteAttributeString("Type", "Float");
                    // Written with the current culture. Load parses with the current culture too,
                    // so a file written where the decimal separator is a comma and read where it
                    // is a period reads "1,5" as 15.
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(float?))
                {
                    writer.WriteAttributeString("Type", "Float?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<float>)
                {
                    writer.WriteAttributeString("Type", "Float[]");

                    foreach (float item in (IEnumerable<float>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value.GetType() == typeof(double))
                {
                    writer.WriteAttributeString("Type", "Double");
                    // Same culture rule as Float. On .NET Framework double.ToString() writes at
                    // most 15 significant digits, so a value needing 17 can load back slightly
                    // different.
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value.GetType() == typeof(double?))
                {
                    writer.WriteAttributeString("Type", "Double?");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }
                else if (entry.Value is IEnumerable<double>)
                {
                    writer.WriteAttributeString("Type", "Double[]");

                    foreach (double item in (IEnumerable<double>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value is IEnumerable<string>)
                {
                    // A plain string is not an IEnumerable<string>, so it does not enter this
                    // branch and falls through to the final "String" case.
                    writer.WriteAttributeString("Type", "String[]");

                    foreach (string item in (IEnumerable<string>)entry.Value)
                    {
                        writer.WriteStartElement("Element");

                        writer.WriteAttributeString("Value", item.ToString());

                        writer.WriteEndElement();
                    }
                }
                else if (entry.Value is UserSettings)
                {
                    // The nested collection is written as a child element of this Setting rather
                    // than as a Value attribute. A collection that contains itself, directly or
                    // through another nested collection, makes this recursion never end.
                    writer.WriteAttributeString("Type", "UserSettings");

                    // Serialize the desired class
                    XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));
                    serializer.Serialize(writer, entry.Value);
                }
                else
                {
                    // Plain strings, the text stored by Write<T>, encrypted values and any
                    // unmatched type all end up here and load back as strings.
                    writer.WriteAttributeString("Type", "String");
                    writer.WriteAttributeString("Value", entry.Value.ToString());
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads into this instance without clearing it. Settings from the reader overwrite
        /// same-named entries and everything already stored is kept, so loading twice merges rather
        /// than replaces. When an exception aborts the load, the settings read before it stay in
        /// the collection. The root element name must equal the class name, so renaming the class
        /// makes existing files fail the check below.
        /// </summary>
        private void Load(XmlReader reader)
        {
            // Move to and verify the root element
            if (reader.MoveToContent() != XmlNodeType.Element || reader.Name != GetType().Name.ToString())
            {
                // MoveToContent skips the declaration to reach the root element. Name is the
                // qualified name, so a root written with a prefix fails this check.
                throw new FileFormatException(string.Format("Invalid file format! Root node does not match expected \"{0}\"", GetType().Name.ToString()));
            }
            // Read in an attributes
            else if  (reader.HasAttributes)
            {
                // int.TryParse assigns mVersion even when it fails, so a rejected Version leaves
                // it at 0 when the exception is thrown. A root without a Version attribute keeps
                // the value the instance already had, which is 1 for a new instance.
                if (reader.MoveToAttribute("Version") && !int.TryParse(reader.GetAttribute("Version"), out mVersion))
                    throw new InvalidDataException(string.Format("{0} \"Version\" attribute contains an invalid version number!", GetType().Name.ToString()));

                // Read name attribute if available
                if (reader.MoveToAttribute("Name"))
                    mName = reader.GetAttribute("Name");
            }

            // While we can read the subtree, read the application configuration settings
            while (reader.Read())
            {
                // Only element nodes are acted on; end tags and any other node the reader still
                // returns are passed over.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Unknown elements are only warned about. Continue skips just this node,
                        // not its content, so the loop then visits its children one by one, and a
                        // Setting nested inside one is loaded as if it sat at top level.
                        if (reader.Name != "Setting")
                        {
                            System.Diagnostics.Trace.TraceWarning(string.Format("Invalid user setting node \"{0}\" found at line {1}!", reader.Name, reader.Settings.LineNumberOffset));
                            continue;
                        }
                        else if (!reader.HasAttributes)
                            throw new InvalidDataException(string.Format("An invalid child node, \"{0}\", on line {1} position {2} is missing attributes!", reader.Name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                        // Type and Name are both required. They are read later through
                        // GetAttribute, which works by name whichever attribute the reader is
                        // positioned on.
                        if (!reader.MoveToAttribute("Type"))
                            throw new InvalidDataException(string.Format("An invalid child node, \"{0}\", on line {1} position {2} is missing a \"Type\" attribute!", reader.Name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                        if (!reader.MoveToAttribute("Name"))
                            throw new InvalidDataException(string.Format("An invalid child node, \"{0}\", on line {1} position {2} is missing a \"Name\" attribute!", reader.Name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                        // Save writes an empty array as a self-closing Setting with no Element
                        // children, so its list is read without stepping into the next node.
                        bool emptySetting = reader.MoveToElement() && reader.IsEmptyElement;
                        reader.MoveToAttribute("Name");

                        // A missing Value throws here only when IsEmptyElement is also true. Array
                        // and nested settings carry their data in child elements instead of a
                        // Value attribute.
                        if (!reader.MoveToAttribute("Value") && reader.IsEmptyElement)
                            throw new InvalidDataException(string.Format("An invalid child node, \"{0}\", on line {1} position {2} is missing a \"Value\" attribute!", reader.Name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                        // The Type text is matched case-sensitively and must equal what Save
                        // writes; anything else reaches the default case and aborts the whole
                        // load.
                        switch (reader.GetAttribute("Type"))
                        {
                            case "String":
                                // An absent Value attribute gives null here, and Write stores it
                                // as an empty string.
                                Write(reader.GetAttribute("Name"), reader.GetAttribute("Value"));
                                break;

                            case "String[]":
                                {
                                    // The name is captured before the loop, because once the
                                    // reader moves on to the items GetAttribute("Name") refers to
                                    // the current item, not to the Setting.
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<string>();
                                    if (emptySetting) { Write(name, (IEnumerable<string>)value); break; }

                                    // Save writes each item as a self-closing Element, which
                                    // produces no EndElement node, so the first EndElement reached
                                    // is the close of the Setting itself. Items must stay
                                    // self-closing, since an item with its own end tag ends the
                                    // list at that tag. Whitespace nodes never arrive here because
                                    // the reader is created with IgnoreWhitespace; without it the
                                    // writer's indentation would fail the Element check below and
                                    // throw.
                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        // The reader is on the item's Value attribute, moved there
                                        // by the check above; GetAttribute still reads it by name.
                                        value.Add(reader.GetAttribute("Value"));
                                    }

                                    // The cast selects Write(string, IEnumerable<string>). Without
                                    // it, the generic Write<T> binds more exactly to List<string>
                                    // and would store the list's ToString() text instead of its
                                    // items. The same holds for every array case below.
                                    Write(name, (IEnumerable<string>)value);
                                }
                                break;

                            case "Bool":
                                // bool.TryParse accepts "True" or "False" in any casing, with
                                // surrounding whitespace. "1" or "yes" throws.
                                if (!bool.TryParse(reader.GetAttribute("Value"), out bool valueBool))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueBool);
                                break;

                            case "Bool?":
                                // Any casing of "null" stores a null. Any other text must parse as
                                // a bool.
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!bool.TryParse(reader.GetAttribute("Value"), out bool valueNullableBool))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    // A parsed value is stored as a plain bool. Once boxed it
                                    // looks the same as a non-nullable setting, so ReadBoolean and
                                    // ReadNullableBool both accept it.
                                    Write(reader.GetAttribute("Name"), valueNullableBool);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (bool?)null);
                                break;

                            case "Bool[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<bool>();
                                    if (emptySetting) { Write(name, (IEnumerable<bool>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        // Each item is parsed on its own, and one bad item aborts
                                        // the whole load, not just this setting.
                                        if (!bool.TryParse(reader.GetAttribute("Value"), out bool valueBoolArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueBoolArrayElement);
                                    }

                                    Write(name, (IEnumerable<bool>)value);
                                }
                                break;

                            case "SByte":
                                // sbyte holds -128 to 127, so "128" fails and throws instead of
                                // wrapping.
                                if (!sbyte.TryParse(reader.GetAttribute("Value"), out sbyte valueSbyte))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueSbyte);
                                break;

                            case "SByte?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!sbyte.TryParse(reader.GetAttribute("Value"), out sbyte valueNullableSByte))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableSByte);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (sbyte?)null);
                                break;

                            case "SByte[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<sbyte>();
                                    if (emptySetting) { Write(name, (IEnumerable<sbyte>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!sbyte.TryParse(reader.GetAttribute("Value"), out sbyte valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<sbyte>)value);
                                }
                                break;

                            case "Byte":
                                // byte holds 0 to 255; both "-1" and "256" throw.
                                if (!byte.TryParse(reader.GetAttribute("Value"), out byte valueByte))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueByte);
                                break;

                            case "Byte?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!byte.TryParse(reader.GetAttribute("Value"), out byte valueNullableByte))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableByte);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (byte?)null);
                                break;

                            case "Byte[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<byte>();
                                    if (emptySetting) { Write(name, (IEnumerable<byte>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!byte.TryParse(reader.GetAttribute("Value"), out byte valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<byte>)value);
                                }
                                break;

                            case "Short":
                                // short holds -32768 to 32767; "40000" throws.
                                if (!short.TryParse(reader.GetAttribute("Value"), out short valueShort))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueShort);
                                break;

                            case "Short?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!short.TryParse(reader.GetAttribute("Value"), out short valueNullableShort))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableShort);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (short?)null);
                                break;

                            case "Short[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<short>();
                                    if (emptySetting) { Write(name, (IEnumerable<short>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!short.TryParse(reader.GetAttribute("Value"), out short valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<short>)value);
                                }
                                break;

                            case "UShort":
                                // ushort holds 0 to 65535; any negative value throws.
                                if (!ushort.TryParse(reader.GetAttribute("Value"), out ushort valueUShort))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueUShort);
                                break;

                            case "UShort?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!ushort.TryParse(reader.GetAttribute("Value"), out ushort valueNullableUShort))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableUShort);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (ushort?)null);
                                break;

                            case "UShort[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<ushort>();
                                    if (emptySetting) { Write(name, (IEnumerable<ushort>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!ushort.TryParse(reader.GetAttribute("Value"), out ushort valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<ushort>)value);
                                }
                                break;

                            case "Int":
                                // "2147483648", one past int.MaxValue, throws rather than
                                // overflowing.
                                if (!int.TryParse(reader.GetAttribute("Value"), out int valueInt))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueInt);
                                break;

                            case "Int?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!int.TryParse(reader.GetAttribute("Value"), out int valueNullableInt))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableInt);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (int?)null);
                                break;

                            case "Int[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<int>();
                                    if (emptySetting) { Write(name, (IEnumerable<int>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!int.TryParse(reader.GetAttribute("Value"), out int valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<int>)value);
                                }
                                break;

                            case "UInt":
                                // uint accepts up to 4294967295; "-1" throws.
                                if (!uint.TryParse(reader.GetAttribute("Value"), out uint valueUInt))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueUInt);
                                break;

                            case "UInt?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!uint.TryParse(reader.GetAttribute("Value"), out uint valueNullableUInt))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableUInt);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (uint?)null);
                                break;

                            case "UInt[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<uint>();
                                    if (emptySetting) { Write(name, (IEnumerable<uint>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!uint.TryParse(reader.GetAttribute("Value"), out uint valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<uint>)value);
                                }
                                break;

                            case "Long":
                                // long accepts -9223372036854775808 to 9223372036854775807.
                                if (!long.TryParse(reader.GetAttribute("Value"), out long valueLong))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueLong);
                                break;

                            case "Long?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!long.TryParse(reader.GetAttribute("Value"), out long valueNullableLong))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableLong);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (long?)null);
                                break;

                            case "Long[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<long>();
                                    if (emptySetting) { Write(name, (IEnumerable<long>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!long.TryParse(reader.GetAttribute("Value"), out long valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<long>)value);
                                }
                                break;

                            case "ULong":
                                // ulong accepts up to 18446744073709551615; any negative value
                                // throws.
                                if (!ulong.TryParse(reader.GetAttribute("Value"), out ulong valueULong))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueULong);
                                break;

                            case "ULong?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!ulong.TryParse(reader.GetAttribute("Value"), out ulong valueNullableULong))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableULong);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (ulong?)null);
                                break;

                            case "ULong[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<ulong>();
                                    if (emptySetting) { Write(name, (IEnumerable<ulong>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!ulong.TryParse(reader.GetAttribute("Value"), out ulong valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<ulong>)value);
                                }
                                break;

                            case "Float":
                                // Parsed with the current culture, matching how Save formatted it.
                                if (!float.TryParse(reader.GetAttribute("Value"), out float valueFloat))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueFloat);
                                break;

                            case "Float?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!float.TryParse(reader.GetAttribute("Value"), out float valueNullableFloat))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableFloat);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (float?)null);
                                break;

                            case "Float[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<float>();
                                    if (emptySetting) { Write(name, (IEnumerable<float>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!float.TryParse(reader.GetAttribute("Value"), out float valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<float>)value);
                                }
                                break;

                            case "Double":
                                // Parsed with the current culture, matching how Save formatted it.
                                if (!double.TryParse(reader.GetAttribute("Value"), out double valueDouble))
                                    throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                Write(reader.GetAttribute("Name"), valueDouble);
                                break;

                            case "Double?":
                                if (reader.GetAttribute("Value").ToLowerInvariant() != "null")
                                {
                                    if (!double.TryParse(reader.GetAttribute("Value"), out double valueNullableDouble))
                                        throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid \"Value\" attribute!", reader.GetAttribute("Name"), reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                    Write(reader.GetAttribute("Name"), valueNullableDouble);
                                }
                                else
                                    Write(reader.GetAttribute("Name"), (double?)null);
                                break;

                            case "Double[]":
                                {
                                    var name = reader.GetAttribute("Name");
                                    var value = new List<double>();
                                    if (emptySetting) { Write(name, (IEnumerable<double>)value); break; }

                                    while (reader.Read())
                                    {
                                        // If there isn't another node to read    break
                                        if (reader.NodeType == XmlNodeType.EndElement) break;
                                        // Otherwise see if we have a valid Element node and an Value attribute, if not, keep trying
                                        else if (reader.NodeType != XmlNodeType.Element || reader.Name != "Element" || !reader.MoveToAttribute("Value"))
                                            throw new InvalidDataException(string.Format("Element with name \"{0}\", on line {1} position {2} contains an invalid Element node!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        if (!double.TryParse(reader.GetAttribute("Value"), out double valueArrayElement))
                                            throw new InvalidDataException(string.Format("Setting element with name \"{0}\", on line {1} position {2} contains an invalid Element node \"Value\" attribute!", name, reader.Settings.LineNumberOffset, reader.Settings.LinePositionOffset));

                                        value.Add(valueArrayElement);
                                    }

                                    Write(name, (IEnumerable<double>)value);
                                }
                                break;

                            case "UserSettings":
                                {
                                    // Read before the reader leaves the Setting element, since
                                    // after moving into the child GetAttribute refers to the
                                    // child.
                                    var name = reader.GetAttribute("Name");

                                    // MoveToElement leaves the attribute the checks above moved
                                    // to, and Read steps to the first child, which Save writes as
                                    // the nested UserSettings element.
                                    if (!reader.MoveToElement() || !reader.Read())
                                        throw new InvalidDataException(string.Format("Failed to load setting \"{0}\".", name));

                                    XmlSerializer serializer = new XmlSerializer(typeof(UserSettings));

                                    // ReadSubtree limits the nested Load to that one element, so
                                    // its read loop stops at the child's end instead of running on
                                    // through the parent's remaining settings. The nested instance
                                    // is built by the serializer through the parameterless
                                    // constructor, so it has the default EncryptionPassword, not
                                    // this instance's.
                                    Write(name, (UserSettings)serializer.Deserialize(reader.ReadSubtree()));
                                }
                                break;

                            default:
                                {
                                    var name = reader.GetAttribute("Name");

                                    // Aborts on the first unknown Type; settings read before it
                                    // stay in the collection.
                                    throw new InvalidDataException(string.Format("Failed to load setting \"{0}\".", name));
                                }
                        }
                        break;
                }
            }
        }

        #region IXmlSerializable Members

        /// <summary>
        /// IXmlSerializable expects null here; the format is checked in Load instead.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema() { return null; }

        /// <summary>
        /// Called by XmlSerializer with the reader at the root UserSettings element. There is no
        /// declaration check because a nested collection is read from the middle of a document.
        /// </summary>
        public void ReadXml(XmlReader reader) { Load(reader); }

        /// <summary>
        /// XmlSerializer opens and closes the root element around this call.
        /// </summary>
        public void WriteXml(XmlWriter writer) { Save(writer); }
        #endregion

        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Enumerates the live dictionary, including comment entries under their GUID keys. Writing
        /// a setting during enumeration makes the enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return mData.GetEnumerator(); }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        #endregion

    } // END CLASS

}

using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Store of parameter names and handles mapping id to parameter name.
    /// </summary>
    class Parameters
    {
        #region Private members

        /// <summary>
        /// Position of the parameters where they end in file.
        /// </summary>
        private long _endOfMappingsPosition;

        private List<ToolParameterName> _parameterNames = new List<ToolParameterName>();

        /// <summary>
        /// Lets the parameter names (and their device names, a settings view's among them) be read back, and no other type.
        /// </summary>
        private static readonly SerializationBinder _binder = new KnownTypesSerializationBinder(typeof(Parameters).Assembly,
            typeof(ToolParameterName).Assembly, typeof(Sid.Descriptors.ParameterName).Assembly, typeof(Localize.LocalizedString).Assembly);

        /// <summary>
        /// Stream to write recovery information to
        /// </summary>
        private BinaryWriter _recoveryWriter;
        #endregion

        /// <summary>
        /// Reads the parameter block from a file.
        /// </summary>
        public Parameters(BinaryReader reader, BinaryWriter recoveryWriter, Header header)
        {
            _recoveryWriter = recoveryWriter;

            if (header.ParameterInfoLocation == 0)
            {
                return;
            }

            // Fill names with deserialized objects
            reader.BaseStream.Position = header.ParameterInfoLocation;
            _endOfMappingsPosition = reader.ReadInt64();

            while (reader.BaseStream.Position < _endOfMappingsPosition)
            {
                IFormatter deserializer = new BinaryFormatter { Binder = _binder };
                object read = deserializer.Deserialize(reader.BaseStream);
                _parameterNames.Add((ToolParameterName)read);
            }

            // Recovery data
            Backup();
        }

        /// <summary>
        /// Recover data log from the recover file.
        /// </summary>
        /// <param name="recoveryReader">binary reader object to the recovery file stream.</param>
        private Parameters(BinaryReader recoveryReader)
        {
            while (recoveryReader.BaseStream.Position < recoveryReader.BaseStream.Length)
            {
                IFormatter deserializer = new BinaryFormatter { Binder = _binder };
                _parameterNames.Add((ToolParameterName)deserializer.Deserialize(recoveryReader.BaseStream));
            }
        }

        public static Parameters Recover(BinaryReader recoveryReader )
        {
            return new Parameters(recoveryReader);
        }

        /// <summary>
        /// Gets the id of a certain parameter.
        /// </summary>
        /// <param name="name">name of the parameter.</param>
        /// <returns>id of the parameter, -1 if not found.</returns>
        public int GetParameterId(ToolParameterName name)
        {
            if (_parameterNames.Contains(name))
            {
                return _parameterNames.IndexOf(name);
            }

            return -1;
        }

        /// <summary>
        /// Gets the name of the given parameter id.
        /// </summary>
        /// <param name="id">parameter id.</param>
        /// <returns>name of the parameter.</returns>
        public ToolParameterName GetParameterName(int id)
        {
            return _parameterNames[id];
        }

        /// <summary>
        /// Adds an id-name pair to the store.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>id of the name.</returns>
        public int CreateParameterId(ToolParameterName name)
        {
            _parameterNames.Add(name);

            Backup();

            // Return the its index
            return _parameterNames.IndexOf(name);
        }

        /// <summary>
        /// True if store contains the name.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>True of store contains name.</returns>
        public bool Contains(ToolParameterName name)
        {
            return _parameterNames.Contains(name);
        }

        /// <summary>
        /// Writes the store to a file.
        /// </summary>
        /// <param name="writer">writer to a file stream.</param>
        /// <param name="header">handle of the file header.</param>
        public void Write(BinaryWriter writer, Header header)
        {
            header.ParameterInfoLocation = writer.BaseStream.Position;

            // Skip the Parameter Info Locator
            writer.BaseStream.Position = header.ParameterInfoLocation;
            writer.Write(_endOfMappingsPosition);

            WriteParameters(writer);

            // Write the position
            _endOfMappingsPosition = writer.BaseStream.Position;

            // Write the Parameter Info Locator
            writer.BaseStream.Position = header.ParameterInfoLocation;
            writer.Write(_endOfMappingsPosition);
        }

        /// <summary>
        /// Writes the store to the recovery file stream.
        /// </summary>
        public void Backup()
        {
            _recoveryWriter.BaseStream.SetLength(0);   
            _recoveryWriter.BaseStream.Position = 0;
            WriteParameters(_recoveryWriter);
            _recoveryWriter.Flush();
        }

        private void WriteParameters(BinaryWriter writer)
        {
            foreach (ToolParameterName parameter in _parameterNames)
            {
                IFormatter serializer = new BinaryFormatter();
                serializer.Serialize(writer.BaseStream, parameter);
            }
        }
    }
}

/*
 * Reads an array by reusing ReadValue's transfer steps. It then decodes the fetched bytes as
 * consecutive elements of the descriptor's type until the stream is used up, and stores them as
 * one TextValue built from the element array.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Xcp.Operation
{
    internal class ReadArray : ReadValue
    {
        private readonly IDataTypeDescriptor _dataTypeDescriptor;

        public ReadArray(uint address, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished) 
            : base(address, dataTypeDescriptor, finished) { _dataTypeDescriptor = dataTypeDescriptor; }

        protected override void SetValue(DataStream stream)
        {
            var values = new List<TextValue>();
            // An empty stream yields a TextValue over an empty array.
            while (stream.Position < stream.Length)
                values.Add(_dataTypeDescriptor.ReadValueFromStream(stream));
            Value = new TextValue(values.ToArray());
        }
    }
}

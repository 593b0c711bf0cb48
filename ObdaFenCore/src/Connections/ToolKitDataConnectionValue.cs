/*
 * Wraps a source and its value, stamped with local time when created.
 */
using System;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Core.Connections
{
    public class ToolKitDataConnectionValue : IDataConnectionValue
    {
        public ToolKitDataConnectionValue(IDataSource source, IConvertible value)
        {
            DataSource = source;
            Value = value;
            // Local clock at construction; callers can overwrite it later through the setter.
            TimeStamp = DateTime.Now;
        }

        public IDataSource DataSource { get; set; }

        public IConvertible Value { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}

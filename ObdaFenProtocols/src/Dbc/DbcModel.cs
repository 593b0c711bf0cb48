// The DBC object model (nodes BU_, messages BO_, signals SG_) that DbcDatabase builds from a .dbc file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObdaFen.Protocols.Dbc
{
    public enum AttributeType
    {
        Int,
        String,
        Enumeration
    }

    public enum AttributeAssociation
    {
        None,
        Node,
        Message,
        Signal
    }

    public abstract class DbcAttributedItem
    {
        private readonly List<DbcAttribute> mAttributes = new List<DbcAttribute>();

        public IEnumerable<DbcAttribute> Attributes { get { return mAttributes; } }

        public void AddAttribute(DbcAttribute attribute)
        {
            mAttributes.Add(attribute);
        }

        public bool ContainsAttribute(string name)
        {
            return mAttributes.Any(attribute => attribute.Name == name);
        }

        public DbcAttribute GetAttribute(string name)
        {
            return mAttributes.FirstOrDefault(attribute => attribute.Name == name);
        }

        public T GetAttributeOfTypeOrDefault<T>(string name, T defaultValue)
        {
            DbcAttribute attribute = GetAttribute(name);
            return (attribute != null && attribute.Value is T) ? (T)attribute.Value : defaultValue;
        }
    }

    public class DbcNode : DbcAttributedItem
    {
        public string Name { get; private set; }
        public string Comment { get; set; }

        public DbcNode(string name, string comment)
        {
            Name = name;
            Comment = comment;
        }
    }

    public class DbcMessage : DbcAttributedItem, IEnumerable<DbcSignal>
    {
        private const string BO_REGEX = @"^BO_\s+(\d+)\s+(\w+)\s*:\s*(\d+)\s+(\w+)";

        private readonly List<DbcSignal> mSignals = new List<DbcSignal>();

        public string Name { get; private set; }
        public int Identifier { get; private set; }
        public int Length { get; private set; }
        public string Transmitter { get; private set; }
        public string Comment { get; set; }
        public DbcDatabase Database { get; private set; }
        public DbcFile FileReference { get; private set; }
        public IEnumerable<DbcSignal> Signals { get { return mSignals; } }

        public DbcSignal this[string name] { get { return mSignals.FirstOrDefault(signal => signal.Name == name); } }

        public DbcMessage(string name, int identifier, int length, string transmitter, DbcDatabase database, DbcFile file)
        {
            Name = name; Identifier = identifier; Length = length; Transmitter = transmitter; Database = database; FileReference = file;
        }

        public static DbcMessage ParseDbcMessage(string text, DbcDatabase database, DbcFile file)
        {
            Match match = Regex.Match(text.Trim(), BO_REGEX);
            if (!match.Success)
                throw new FormatException(string.Format("Invalid message definition!\n{0}", text));
            return new DbcMessage(match.Groups[2].Value, DbcParser.ToIdentifier(match.Groups[1].Value),
                int.Parse(match.Groups[3].Value), match.Groups[4].Value, database, file);
        }

        public void AddSignal(DbcSignal signal)
        {
            mSignals.Add(signal);
        }

        public IEnumerator<DbcSignal> GetEnumerator()
        {
            return mSignals.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DbcSignal : DbcAttributedItem
    {
        private const string SG_REGEX = @"^SG_\s+(\w+)\s*(\w*)\s*:\s*(\d+)\|(\d+)@([01])([+-])\s*\(([^,]+),([^)]+)\)\s*\[([^|]+)\|([^\]]+)\]\s*""([^""]*)""\s*(.*)$";

        public string Name { get; private set; }
        public string Multiplexer { get; private set; }
        public int StartBit { get; private set; }
        public int BitLength { get; private set; }
        public bool IsLittleEndian { get; private set; }
        public bool IsSigned { get; private set; }
        public double Gain { get; private set; }
        public double Offset { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public string Units { get; private set; }
        public string[] Receivers { get; private set; }
        public string Comment { get; set; }
        public DbcMessage Message { get; private set; }

        public static DbcSignal ParseDbcSignal(string text, DbcMessage message)
        {
            Match match = Regex.Match(text.Trim(), SG_REGEX);
            if (!match.Success)
                throw new FormatException(string.Format("Invalid signal definition!\n{0}", text));
            var signal = new DbcSignal
            {
                Name = match.Groups[1].Value,
                Multiplexer = match.Groups[2].Value,
                StartBit = int.Parse(match.Groups[3].Value),
                BitLength = int.Parse(match.Groups[4].Value),
                IsLittleEndian = match.Groups[5].Value == "1",
                IsSigned = match.Groups[6].Value == "-",
                Gain = ParseDouble(match.Groups[7].Value),
                Offset = ParseDouble(match.Groups[8].Value),
                Minimum = ParseDouble(match.Groups[9].Value),
                Maximum = ParseDouble(match.Groups[10].Value),
                Units = match.Groups[11].Value,
                Receivers = match.Groups[12].Value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries),
                Message = message
            };
            // The unit is read as the "Units" attribute when the signal becomes a J1939 signal.
            if (signal.Units.Length > 0)
                signal.AddAttribute(new DbcAttribute("Units", null, signal.Units, AttributeAssociation.Signal, signal));
            return signal;
        }

        private static double ParseDouble(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}

// Splits a .dbc file into the statements DbcDatabase builds its model from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdaFen.Protocols.Dbc
{
    public class DbcMessageText
    {
        private readonly List<string> mSignals = new List<string>();

        public string MessageText { get; private set; }
        public int Count { get { return mSignals.Count; } }
        public string this[int index] { get { return mSignals[index]; } }

        public DbcMessageText(string messageText)
        {
            MessageText = messageText;
        }

        public void AddSignal(string signalText)
        {
            mSignals.Add(signalText);
        }
    }

    public class DbcParser
    {
        private const string CM_BO_REGEX = @"^CM_\s+BO_\s+(\d+)\s+""(.*)""\s*;";
        private const string CM_SG_REGEX = @"^CM_\s+SG_\s+(\d+)\s+(\w+)\s+""(.*)""\s*;";

        private readonly DbcFile mFile;
        private readonly List<DbcMessageText> mMessages = new List<DbcMessageText>();
        private readonly List<string> mNodes = new List<string>();
        private readonly List<string> mAttributeDefinitions = new List<string>();
        private readonly List<string> mDefaultAttributeValues = new List<string>();
        private readonly List<string> mAttributes = new List<string>();
        private readonly Dictionary<int, string> mMessageComments = new Dictionary<int, string>();
        private readonly Dictionary<string, string> mSignalComments = new Dictionary<string, string>();

        public DbcParser(DbcFile file)
        {
            mFile = file;
        }

        public int MessageCount { get { return mMessages.Count; } }
        public DbcMessageText this[int index] { get { return mMessages[index]; } }

        internal static int ToIdentifier(string text)
        {
            return (int)(UInt64.Parse(text, CultureInfo.InvariantCulture) & 0x3FFFFFFF);
        }

        public void Load()
        {
            DbcMessageText current = null;
            foreach (string statement in ReadStatements(File.ReadAllLines(mFile.FullPath)))
            {
                Match match;
                if (statement.StartsWith("BO_ "))
                    mMessages.Add(current = new DbcMessageText(statement));
                else if (statement.StartsWith("SG_ "))
                {
                    if (current == null)
                        throw new FormatException(string.Format("Signal outside of a message!\n{0}", statement));
                    current.AddSignal(statement);
                }
                else if (statement.StartsWith("BU_"))
                    mNodes.AddRange(statement.Substring(3).TrimStart(':').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                else if (statement.StartsWith("BA_DEF_DEF_"))
                    mDefaultAttributeValues.Add(statement);
                else if (statement.StartsWith("BA_DEF_ "))
                    mAttributeDefinitions.Add(statement);
                else if (statement.StartsWith("BA_ "))
                    mAttributes.Add(statement);
                else if ((match = Regex.Match(statement, CM_BO_REGEX, RegexOptions.Singleline)).Success)
                    mMessageComments[ToIdentifier(match.Groups[1].Value)] = match.Groups[2].Value;
                else if ((match = Regex.Match(statement, CM_SG_REGEX, RegexOptions.Singleline)).Success)
                    mSignalComments[SignalKey(ToIdentifier(match.Groups[1].Value), match.Groups[2].Value)] = match.Groups[3].Value;
            }
        }

        private static IEnumerable<string> ReadStatements(IEnumerable<string> lines)
        {
            StringBuilder pending = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (pending != null)
                {
                    pending.Append('\n').Append(line);
                    if (!IsOpen(pending.ToString()))
                    {
                        yield return pending.ToString();
                        pending = null;
                    }
                }
                else if (line.Length > 0)
                {
                    if ((line.StartsWith("CM_") || line.StartsWith("BA_")) && IsOpen(line))
                        pending = new StringBuilder(line);
                    else
                        yield return line;
                }
            }
            if (pending != null)
                yield return pending.ToString();
        }

        private static bool IsOpen(string statement)
        {
            return statement.Count(c => c == '"') % 2 == 1 || !statement.TrimEnd().EndsWith(";");
        }

        private static string SignalKey(int identifier, string name)
        {
            return identifier.ToString(CultureInfo.InvariantCulture) + "/" + name;
        }

        public string GetMessageComment(int identifier)
        {
            string comment;
            return mMessageComments.TryGetValue(identifier, out comment) ? comment : null;
        }

        public string GetSignalComment(int identifier, string name)
        {
            string comment;
            return mSignalComments.TryGetValue(SignalKey(identifier, name), out comment) ? comment : null;
        }

        public IEnumerable<string> GetNodes() { return mNodes; }
        public IEnumerable<string> GetAttributeDefinitions() { return mAttributeDefinitions; }
        public IEnumerable<string> GetDefaultAttributeValues() { return mDefaultAttributeValues; }
        public IEnumerable<string> GetAttributes() { return mAttributes; }
    }
}

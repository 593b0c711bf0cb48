/*
 * Accumulates read and write security levels from one or more Security elements for a single
 * context, which appears only in trace messages. Each Parse call can only raise the levels, and
 * the write level is kept at least as high as the read level.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace Obtanix.Sid
{
    internal class SecurityParser
    {
        public int WriteLevel { get; private set; }
        public int ReadLevel { get; private set; }

        private readonly string _context;

        public SecurityParser(string context)
        {
            _context = context;
        }

        public void Parse(XmlNode securityNode)
        {
            string operation = string.Empty;
            // A missing Level attribute leaves 0, which never lowers a level because both updates
            // take a maximum.
            int level = 0;

            foreach (XmlNode attribute in securityNode.Attributes)
            {
                if (attribute.Name.Equals("Operation"))
                {
                    operation = attribute.Value;
                }
                else if (attribute.Name.Equals("Level"))
                {
                    level = XmlConvert.ToInt32(attribute.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected security attribute ({0}) in {1} in SID file.", 
                                    attribute.Name, _context), "SID Parser");
                }
            }

            if (operation.Equals("Read"))
            {
                // Example: Read 3 then Write 1 gives read 3 and write 3, and a later Read 5 lifts
                // both to 5.
                ReadLevel = Math.Max(ReadLevel, level);
                WriteLevel = Math.Max(ReadLevel, WriteLevel);
            }
            else if (operation.Equals("Write"))
            {
                WriteLevel = Math.Max(WriteLevel, Math.Max(ReadLevel, level));
            }
            else
            {
                Trace.WriteLine(string.Format("Unsupported Security Operation ({0}) in ({1}) in SID file.", 
                                operation, _context), "SID Parser");
            }
        }
    }
}

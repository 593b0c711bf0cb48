using System;

namespace ObdaFen.Common.DiagService
{
    /// <summary>
    /// The IF_DATA block of an A2L measurement: the interface it names and its text, kept as read.
    /// </summary>
    [Serializable]
    public struct IfDataMeasurement
    {
        public string Name { get; private set; }

        public string Content { get; private set; }

        public IfDataMeasurement(string name, string content) : this()
        {
            Name = name;
            Content = content;
        }
    }
}

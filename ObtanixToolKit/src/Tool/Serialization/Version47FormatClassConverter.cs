/*
 * Reads the data of the old localized event-status commands and exposes it as a dictionary from
 * each command of the stored EventStatusDescriptor to localized text. Each command name is paired
 * with one of two stored localization indexes, chosen by whether the command applies to all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Serialization
{
    [Serializable]
    class Version47FormatClassConverter : ISerializable
    {
        private EventStatusDescriptor _descriptor;
        private string _commandLocIndex;
        private string _commandAllLocIndex;

        protected Version47FormatClassConverter(SerializationInfo info, StreamingContext context)
        {
            // GetString throws if either entry is missing from the stored data.
            _commandLocIndex = info.GetString("_commandLocIndex");
            _commandAllLocIndex = info.GetString("_commandAllLocIndex");
            _descriptor = info.Get<EventStatusDescriptor>("_descriptor");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            
        }

        public Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> Commands
        {
            get
            {
                Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> list = 
                    new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();

                // A descriptor with no commands yields an empty dictionary. Each read builds a new
                // dictionary, and Dictionary.Add throws if the same command appears twice.
                if (_descriptor.Commands != null)
                {
                    foreach (EventStatusDescriptor.CommandDescriptor command in _descriptor.Commands)
                    {
                        if(command.IsCommandAll)
                        {
                            list.Add(command, new LocalizedString(command.Name, _commandAllLocIndex));
                        }
                        else
                        {
                            list.Add(command, new LocalizedString(command.Name, _commandLocIndex));
                        }
                    }
                }

                return list;
            }
        }
    }
}

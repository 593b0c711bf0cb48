/*
 * Edits a settings file against parameter descriptors, calling back when editing finishes.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    public interface ISettingsEditor
    {
        void EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished);
    }
}

// Logic manager settings as the structures a version 2 conversion library sees, by LogicFieldEnumerator field name.
using System;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SourceLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public SourceLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 Field(string name)
        {
            return new LogicManagerFieldSetting1(_setting, name, false);
        }
    }

    public class TargetLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public TargetLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        }

        public IBasicSetting1 Field(string name)
        {
            return new LogicManagerFieldSetting1(_setting, name, true);
        }
    }

    /// <summary>
    /// One element of a logic manager value: the delays as decimals, operators and inputs as integers.
    /// A write replaces that element and writes the whole value.
    /// </summary>
    internal class LogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly LogicManagerParameter _setting;
        private readonly LogicFieldEnumerator _field;
        private readonly bool _writable;

        public LogicManagerFieldSetting1(LogicManagerParameter setting, string name, bool writable)
        {
            _setting = setting;
            _field = (LogicFieldEnumerator)Enum.Parse(typeof(LogicFieldEnumerator), name);
            _writable = writable;
        }

        public IConvertible Value
        {
            get
            {
                TextValue element = _setting.Value.TextValue[(uint)_field];
                return _field <= LogicFieldEnumerator.DelayOff ? (IConvertible)element.AsDecimal() : element.AsInt();
            }
            set
            {
                if (!_writable)
                {
                    throw new InvalidOperationException("Cannot set source setting value!!!");
                }
                TextValue current = _setting.Value != null ? _setting.Value.TextValue : _setting.Descriptor.InitialValue;
                string[] elements = Array.ConvertAll(current.Elements, element => element.AsString());
                elements[(uint)_field] = value.ToString(CultureInfo.InvariantCulture);
                _setting.Value = new LogicManagerValue(new TextValue(elements), _setting.Descriptor);
            }
        }
    }
}

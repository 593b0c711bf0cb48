/*
 * Keeps one same-named property in sync both ways between a source that raises PropertyChanged and
 * a target that raises an EventHandler event named after the property plus "Changed", finding both
 * ends by reflection. Binding subscribes to both events when built and unsubscribes on Dispose;
 * BindingCollection builds one Binding per property name and disposes them together. Each handler
 * reads both values, copies across only when they differ, and sets a shared flag so the setter's
 * own change event does not copy the value back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    public class Binding : IDisposable
    {
        private string _propertyName;
        private object _target;
        private INotifyPropertyChanged _source;
        /// <summary>
        /// Set while either handler is writing a value; the other handler returns early on seeing
        /// it, so one write cannot set off the reverse copy.
        /// </summary>
        private bool _notifyingPropertyChanged;

        /// <summary>
        /// The target must expose an event named propertyName + "Changed" and both objects a
        /// property named propertyName, or the reflection lookups in Bind find nothing and
        /// construction fails.
        /// </summary>
        public Binding(string propertyName, object target, INotifyPropertyChanged source)
        {
            _propertyName = propertyName;
            _target = target;
            _source = source;

            Bind();
        }

        public void Dispose()
        {
            _target.GetType().GetEvent(_propertyName + "Changed").RemoveEventHandler(_target, new EventHandler(TargetPropertyChanged));
            _source.PropertyChanged -= new PropertyChangedEventHandler(SourcePropertyChanged);
        }

        private void Bind()
        {
            _target.GetType().GetEvent(_propertyName + "Changed").AddEventHandler(_target, new EventHandler(TargetPropertyChanged));
            _source.PropertyChanged += new PropertyChangedEventHandler(SourcePropertyChanged);
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notices for other properties, and those with a null name, are ignored.
            if (e.PropertyName != _propertyName || _notifyingPropertyChanged)
                return;

            try
            {
                _notifyingPropertyChanged = true;

                object sourceVal = GetPropertyValue(_source);
                object targetVal = GetPropertyValue(_target);

                // Only update the target if the property has changed.
                if (!AreEqual(sourceVal, targetVal))
                {
                    // As in the target path, the finally below clears the flag even if the
                    // setter throws.
                    _target.GetType().GetProperty(_propertyName).SetValue(_target, sourceVal, null);
                }
            }
            finally
            {
                _notifyingPropertyChanged = false;
            }
        }

        private void TargetPropertyChanged(object sender, EventArgs e)
        {
            if (_notifyingPropertyChanged)
                return;

            try
            {
                _notifyingPropertyChanged = true;

                object targetVal = GetPropertyValue(_target);
                object sourceVal = GetPropertyValue(_source);

                // Only update the source if the property has changed.
                if (!AreEqual(targetVal, sourceVal))
                {
                    _source.GetType().GetProperty(_propertyName).SetValue(_source, targetVal, null);
                }
            }
            finally
            {
                _notifyingPropertyChanged = false;
            }
        }

        /// <summary>
        /// Looks the property up by name with the source property's type as the required return
        /// type, so a same-named target property of another type is not found.
        /// </summary>
        private object GetPropertyValue(object obj)
        {
            // Property type could be inherited.
            PropertyInfo info = obj.GetType().GetProperty(_propertyName, _source.GetType().GetProperty(_propertyName).PropertyType);
            return info.GetValue(obj, null);
        }

        /// <summary>
        /// Same reference or both null counts as equal. Two lists match when their counts agree and
        /// each element pair matches recursively, so separate lists {1, 2} and {1, 2} are equal.
        /// Otherwise Equals on the first value decides, so null against a value is unequal.
        /// </summary>
        private bool AreEqual(object obj1, object obj2)
        {
            if (obj1 == obj2)
                return true;

            if (obj1 is IList && obj2 is IList)
                return AreEqualLists((IList)obj1, (IList)obj2);

            return (obj1 != null && obj1.Equals(obj2));
        }

        private bool AreEqualLists(IList list1, IList list2)
        {
            if (list1.Count != list2.Count)
                return false;

            for (int i = 0; i < list1.Count; i++)
            {
                if (!AreEqual(list1[i], list2[i]))
                    return false;
            }

            return true;
        }
    }

    public class BindingCollection : IDisposable
    {
        private readonly List<IDisposable> _bindings = new List<IDisposable>();

        public BindingCollection(INotifyPropertyChanged source, object target, params string[] properties)
        {
            foreach (string property in properties)
            {
                _bindings.Add(new Binding(property, target, source));
            }
        }

        /// <summary>
        /// Clearing after disposing means a second Dispose call finds no bindings left.
        /// </summary>
        public void Dispose()
        {
            foreach (IDisposable binding in _bindings)
            {
                binding.Dispose();
            }
            _bindings.Clear();
        }
    }
}

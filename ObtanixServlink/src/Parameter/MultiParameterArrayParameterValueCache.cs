using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
  /// <summary>
  /// Presents a multi-parameter array as one parameter whose elements are separate per-element
  /// parameters from the parameter document.
  /// </summary>
  internal class MultiParameterArrayParameterValueCache : IArrayParameterValueCache
  {
    #region Instance fields
    /// <summary>
    /// The descriptor
    /// </summary>
    private readonly ParameterDescriptor _descriptor;

    /// <summary>
    /// The array elements
    /// </summary>
    private IBasicParameter[] _parameters;

    /// <summary>
    /// The session
    /// </summary>
    private ISession _session;

    /// <summary>
    /// Updated delegate
    /// </summary>
    private Action<IUpdateValue> _valueUpdated;

    /// <summary>
    /// Write finished delegate
    /// </summary>
    private WriteFinishedDelegate _uiWriteFinished;

    // Writing can involve currentProtocol write requests but multiple values can be changed
    private uint _pendingWritesCount;

    private List<IUpdateValue> _pendingUpdateParameters = new List<IUpdateValue>();

    private bool _writeSucceeded = true;
    #endregion Instance fields

    public MultiParameterArrayParameterValueCache(ISession session, IParameterDocument paramDocument, ParameterDescriptor descriptor)
    {
      _descriptor = descriptor;

      InitializeParameters(this.DataTypeDescriptor.ElementDescriptors, paramDocument);
      this.Session = session;
    }

    private void InitializeParameters(System.Collections.ArrayList elementDescriptors, IParameterDocument paramDocument)
    {
      _parameters = new IBasicParameter[elementDescriptors.Count];

      // move through the descriptors and build up parameters for all the elements
      int elementIndex = 0;
      RangeLimitDescriptor maxLimit = _descriptor.Maximum;
      RangeLimitDescriptor minLimit = _descriptor.Minimum;
      // Elements are named Name[0], Name[1] and so on, by position in the descriptor list.
      foreach (MultiParamArrayElementDescriptor elementDescriptor in elementDescriptors)
      {
        // Writable arrays get range limits for each element from the array descriptor; read-only
        // arrays keep the array's own limits.
        if (!_descriptor.IsReadOnly)
        {
          minLimit = this.DataTypeDescriptor.ElementRangeLimit(_descriptor.Minimum);
          maxLimit = this.DataTypeDescriptor.ElementRangeLimit(_descriptor.Maximum);
        }

        // Reqpesent each element of the array as it's own parameter. This allows us to reuse all the parameter infrastructure for multiparameterarrays 

        ParameterDescriptor elementParamDescriptor = new ParameterDescriptor(_descriptor.Name.EscapedName + "[" + elementIndex + "]", elementDescriptor.CommunicationProperties, null,
                                                              _descriptor.Access, true, elementDescriptor.DataType, _descriptor.ReadSecurityLevel, _descriptor.WriteSecurityLevel,
                                                              null, minLimit, maxLimit, null, null, elementDescriptor.NonVolatileGroupId);

        _parameters[elementIndex] = paramDocument.Parameter(elementParamDescriptor);

        if (_parameters[elementIndex] == null)
        {
          // Each element must already exist in the parameter document; construction fails
          // otherwise.
          throw new Exception("Array element parameter " + elementParamDescriptor.Name + " could not be found.");
        }

        ++elementIndex;
      }
    }

    public void Dispose()
    {
      AbortReadRequest();

      AbortWriteRequest();
    }

    #region Public interface
    public event Action<IUpdateValue> ValueUpdated
    {
      add
      {
        // A delegate that is already subscribed is not added again, so it does not get the same
        // event twice.
        if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), value) >= 0)
        {// don't add the same delegate a second time, no need to present it with redundant events
          return;
        }

        _valueUpdated += value;

        // A new subscriber gets the current value at once when every element is valued.
        if (IsValued)
        {
          value(this);
        }
      }

      remove
      {
        _valueUpdated -= value;

        // When the last listener goes, polling of the elements stops.
        if (_valueUpdated == null)
        {
          BeUnvalued();
        }
      }
    }

    public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
    {
      if (_valueUpdated != null && Array.IndexOf(_valueUpdated.GetInvocationList(), valueUpdated) >= 0)
      {// don't add the same delegate a second time, no need to present it with redundant events
        return;
      }

      _valueUpdated += valueUpdated;
    }

    public TextValue GetElementValue(uint index)
    {
      return this.TextValues[index];
    }

    public TextValue TextValue
    {
      get
      {
        if (!IsValued)
        {
          throw new System.InvalidOperationException("Parameter is not valued");
        }
        return new TextValue(this.TextValues);
      }
      set
      {
        throw new Exception("The method or operation is not implemented.");
      }
    }

    public TextValue[] TextValues
    {
      get
      {
        return Array.ConvertAll(_parameters, param => param.TextValue);
      }
    }

    public void BeUnvalued()
    {
      AbortReadRequest();
    }

    /// <summary>
    /// Unsubscribes from every element and forgets the pending update list; the elements are
    /// touched only when the session is connected.
    /// </summary>
    public void AbortReadRequest()
    {
      // Session will be null if we are already disposed.

      if (_session != null && _session.IsConnected)
      {
        foreach (IBasicParameter parameter in _parameters)
        {
          parameter.ValueUpdated -= ParameterValueUpdated;
        }
      }

      _pendingUpdateParameters.Clear();
    }

    public void AbortWriteRequest()
    {
      // Session will be null if we are already disposed.

      if (_session != null && _session.IsConnected)
      {
        foreach (IBasicParameter parameter in _parameters)
        {
          parameter.AbortWriteRequest();
        }
      }

      _uiWriteFinished = null;

      _pendingWritesCount = 0;
    }

    public bool WriteAllowed
    {
      get { return _session != null && _session.IsConnected && !IsWriting; }
    }

    public bool IsWriting
    {
      get { return _pendingWritesCount != 0; }
    }

    /// <summary>
    /// newValues is written to elements beginIndex through beginIndex+Length-1; the range must fit
    /// in the element array.
    /// </summary>
    public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
    {
      if (this.IsWriting)
      {
        throw new InvalidOperationException(string.Empty);
      }

      for (int i = 0; i < newValues.Length; i++)
      {
        _parameters[i + beginIndex].WriteValue(newValues[i], SubordinateWriteFinished, priority, writeLock);
      }

      // a write request will only occur if the values are different, so we don't know how many writes we should expect, 
      // this counter will be updated to the minimum number of expected write subfunctions (overestimates).
      _pendingWritesCount = (uint)newValues.Length;

      _uiWriteFinished = writeFinished;
    }

    public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
    {
      if (this.IsWriting)
      {
        throw new InvalidOperationException(string.Empty);
      }

      for (int i = 0; i < newValues.Length; i++)
      {
        _parameters[i + beginIndex].WriteValue2(newValues[i], SubordinateWriteFinished, priority, writeLock);
      }

      // a write request will only occur if the values are different, so we don't know how many writes we should expect, 
      // this counter will be updated to the minimum number of expected write subfunctions (overestimates).
      _pendingWritesCount = (uint)newValues.Length;

      _uiWriteFinished = writeFinished;
    }

    /// <summary>
    /// The array counts as valued only when every element is valued; an empty array counts as
    /// valued.
    /// </summary>
    public bool IsValued
    {
      get
      {
        foreach (IBasicParameter parameter in _parameters)
        {
          if (!parameter.IsValued)
          {
            return false;
          }
        }

        return true;
      }
    }
    #endregion Public interface

    #region Private implementation


    /// <summary>
    /// Callback to indicate an array element value was updated
    /// </summary>
    /// <param name="parameter"></param>
    private void ParameterValueUpdated(IUpdateValue parameter)
    {
      // Listeners are told only once all elements are valued, so a partial array is never
      // reported.
      _pendingUpdateParameters.Remove(parameter);

      if (IsValued && _valueUpdated != null)
      {
        _valueUpdated(this);
      }
    }

    /// <summary>
    /// Return the size
    /// </summary>
    private int Size
    {
      get
      {
        return ((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size;
      }
    }

    /// <summary>
    /// Gets/Sets session the array elements were created from.
    /// </summary>
    public DataAccess.ISession Session
    {
      get { return _session; }
      set
      {
        _session = value as ISession;

        AbortReadRequest();
      }
    }

    /// <summary>
    /// Returns if restricted read.
    /// </summary>
    public bool IsReadRestricted
    {
      get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
    }

    /// <summary>
    /// Returns if restricted write
    /// </summary>
    public bool IsWriteRestricted
    {
      get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
    }

    public bool IsMultiParameterArray { get { return true; } }

    public bool HasChanges { get; private set; }

    public void ClearChanges()
    {}

    public event Action Changed;

    private bool IsUpdating
    {
      get { return _pendingUpdateParameters.Count > 0; } 
    }

    public void UpdateValue()
    {
      UpdateValue(DataAccess.UpdateGroup.DefaultPriority);
    }

    /// <summary>
    /// A new update is ignored while any element is still pending, whatever its priority.
    /// </summary>
    public void UpdateValue(int priority)
    {
      if (IsUpdating)
      {
        return;
      }

      foreach (IBasicParameter parameter in _parameters)
      {
        _pendingUpdateParameters.Add(parameter);

        parameter.ValueUpdated += ParameterValueUpdated;

        parameter.UpdateValue(priority);
      }
    }

    public DateTime ValueUpdatedTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

    private MultiParameterArrayDescriptor DataTypeDescriptor 
    {
      get { return (MultiParameterArrayDescriptor)_descriptor.DataTypeDescriptor; }
    }

    /// <summary>
    /// Subordinate write finished.
    /// </summary>
    /// <param name="succeeded"></param>
    private void SubordinateWriteFinished(bool succeeded)
    {
      // The count is unsigned; a decrement at zero wraps round to uint.MaxValue.
      _pendingWritesCount--;

      // NOTE: This changes succeeded for the overall array.  We don't retry on the array level or report
      // retry status to the UI.
      _writeSucceeded &= succeeded;

      if (_pendingWritesCount == 0 && _uiWriteFinished != null)
      {
        // The callback is cleared before it is called, so a new write started from inside it is
        // not wiped.
        WriteFinishedDelegate callback = _uiWriteFinished;
        _uiWriteFinished = null;

        callback(_writeSucceeded);

        // Reset for the next array write after the outcome has been reported.
        _writeSucceeded = true;
      }
    }
    #endregion Private implementation
  }
}

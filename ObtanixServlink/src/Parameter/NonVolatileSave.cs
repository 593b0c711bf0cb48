/*
 * Saves a list of non-volatile groups to the device one after another. Each group id is written as
 * text through a function write whose type depends on the function descriptor's kind. The
 * completion callback of each write starts the next one, and once past the last id the finish
 * delegate is called. A write failure, or the session being disposed or reconnecting, calls the
 * failure delegate.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using System.ComponentModel;
using Obtanix.Sid;
using System.Globalization;

namespace Obtanix.Servlink.Parameter
{
  internal class NonVolatileSave : System.IDisposable
  {
    private const int READY_VALUE = 0;

    /// <summary>
    /// Saved in array order, with one function write in flight at a time.
    /// </summary>
    private readonly uint[] _groupIds;

    // called when the save finishes
    private System.Action _saveFinishedDelegate;

    private SaveFailedDelegate _saveFailedDelegate;

    /// <summary>
    /// Starts at -1 so that the first SaveNextGroup moves it to index 0.
    /// </summary>
    private int _currentlySavingGroupIdIndex = -1;

    /// <summary>
    /// The in-flight function write, disposed by Dispose.
    /// </summary>
    private IDisposable _functionWrite;

    private IFunctionDescriptor _functionDescriptor;

    private IParameterDocument _paramDocument;

    private ISynchronizeInvoke _synchronizeObject;

    private DataAccess.ISession _session;

    /// <summary>
    /// This class presents a method of storing the ram image to nonvolatile storage on the device. Call this after output values have changed.
    /// </summary>
    /// <param name="saveFinishedDelegate">When the entire operation is complete, this is called.</param>
    /// <param name="saveFailedDelegate">If any part of the operation fails, this is called.</param>
    public NonVolatileSave(IFunctionDescriptor functionDescriptor, uint[] groupIds, System.Action saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, IParameterDocument paramDocument, ISynchronizeInvoke synchronizeObject, DataAccess.ISession session)
    {
      _saveFinishedDelegate = saveFinishedDelegate;
      _saveFailedDelegate = saveFailedDelegate;
      _functionDescriptor = functionDescriptor;
      _groupIds = groupIds;
      _paramDocument = paramDocument;
      _synchronizeObject = synchronizeObject;
      _session = session;

      // Disposed and Reconnecting both report a lost connection.
      _session.Disposed += ConnectionLost;
      _session.Reconnecting += ConnectionLost;

      // The first write starts inside the constructor. With an empty groupIds array, the finish
      // delegate runs before the constructor returns.
      SaveNextGroup();
    }

    public void Dispose()
    {
      // Disposes any in-flight write and detaches from the session's events.
      if (_functionWrite != null)
      {
        _functionWrite.Dispose();
        _functionWrite = null;
      }

      ClearListeners();
    }

    private void ClearListeners()
    {
      if (_session != null)
      {
        _session.Disposed -= ConnectionLost;
        _session.Reconnecting -= ConnectionLost;
      }
    }

    private void WriteFailed(string error)
    {
      // Listeners are detached first so that later session events do not report a second failure;
      // no further groups are attempted.
      ClearListeners();

      _saveFailedDelegate(error);
    }

    private void WriteFinished()
    {
      SaveNextGroup();
    }

    private void SaveNextGroup()
    {
      _currentlySavingGroupIdIndex++;
      // For example, with groupIds {4, 7}, index 0 writes "4", its completion writes "7" at index
      // 1, and the next call reaches index 2, which is not less than 2, so the finish delegate
      // runs.
      if (_currentlySavingGroupIdIndex >= _groupIds.Length)
      {
        // Session listeners stay attached after success until Dispose is called.
        _saveFinishedDelegate();
        return;
      }

      // The group id is sent as text. The first two kinds format it with the invariant culture,
      // while the legacy 2 and 3 kinds pass the string alone. A descriptor of any other kind
      // starts no write and calls neither delegate.
      if (_functionDescriptor is FunctionDescriptor)
      {
        _functionWrite = new FunctionWrite((FunctionDescriptor)_functionDescriptor, new TextValue[] { new TextValue(_groupIds[_currentlySavingGroupIdIndex].ToString(), CultureInfo.InvariantCulture) },
                                            WriteFinished, WriteFailed, _paramDocument, _synchronizeObject);
      }
      else if (_functionDescriptor is LegacyFunction1Descriptor)
      {
        _functionWrite = new LegacyFunction1Write((LegacyFunction1Descriptor)_functionDescriptor, new TextValue[] { new TextValue(_groupIds[_currentlySavingGroupIdIndex].ToString(), CultureInfo.InvariantCulture) },
                                                    WriteFinished, WriteFailed, _paramDocument, _synchronizeObject);
      }
      else if (_functionDescriptor is LegacyFunction2Descriptor)
      {
        _functionWrite = new LegacyFunction2Write((LegacyFunction2Descriptor)_functionDescriptor, new TextValue(_groupIds[_currentlySavingGroupIdIndex].ToString()),
                                                    WriteFinished, WriteFailed, _paramDocument, _synchronizeObject);
      }
      else if (_functionDescriptor is LegacyFunction3Descriptor)
      {
        _functionWrite = new LegacyFunction3Write((LegacyFunction3Descriptor)_functionDescriptor, new TextValue(_groupIds[_currentlySavingGroupIdIndex].ToString()),
                                                    WriteFinished, WriteFailed, _paramDocument, _synchronizeObject);
      }
    }

    private void ConnectionLost(DataAccess.ISession session)
    {
      // Reports failure only; it does not detach listeners or dispose the in-flight write.
      _saveFailedDelegate("Connection with the device was lost.  The device settings were partially saved and may need to be resaved.");
    }
  }
}

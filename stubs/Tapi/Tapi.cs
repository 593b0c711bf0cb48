// Stand-in for the Windows TAPI (telephony API) line/call wrapper: TAPI initializes, but no line (modem) is present.
using System;

namespace Obtanix.Servlink.Telephone
{
    public sealed class TapiManager
    {
        public TapiManager(string applicationName)
        {
        }

        public bool IsDisposed { get; private set; }

        public bool Initialize()
        {
            return !IsDisposed;
        }

        public void Shutdown()
        {
            IsDisposed = true;
        }

        public TapiLine GetLineByName(string lineName, bool exactMatch)
        {
            return null;
        }

        public static string[] GetDataModemLineNames()
        {
            return new string[0];
        }
    }

    public sealed class TapiLine : IDisposable
    {
        public event EventHandler<CallStateEventArgs> CallStateChanged;
        public event EventHandler<LineInfoChangeEventArgs> Changed;

        public bool IsOpen { get; private set; }

        public void Open(MediaModes mediaModes)
        {
            throw new InvalidOperationException("No TAPI line is present.");
        }

        public NumberTranslation TranslateNumber(string number, TranslationOptions options)
        {
            return new NumberTranslation(number);
        }

        public void BeginMakeCall(string dialableNumber, string countryCode, MakeCallParams callParams, Action<TapiCall> completed)
        {
            throw new InvalidOperationException("No TAPI line is present.");
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class TapiCall
    {
        public CallState CallState { get; private set; }

        public IntPtr GetCommHandle()
        {
            throw new InvalidOperationException("No TAPI call is connected.");
        }
    }

    public sealed class MakeCallParams
    {
    }

    public sealed class NumberTranslation
    {
        public NumberTranslation(string dialableNumber)
        {
            DialableNumber = dialableNumber;
        }

        public string DialableNumber { get; }
    }

    public sealed class CallStateEventArgs : EventArgs
    {
        public CallStateEventArgs(CallState callState)
        {
            CallState = callState;
        }

        public CallState CallState { get; }
    }

    public sealed class LineInfoChangeEventArgs : EventArgs
    {
        public LineInfoChangeEventArgs(LineInfoChangeTypes change)
        {
            Change = change;
        }

        public LineInfoChangeTypes Change { get; }
    }
}

using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP
{
   /// <summary>
   /// Value type, so copies keep their own state history and setting State on a copy leaves the
   /// original unchanged.
   /// </summary>
   public struct DriverState
   {
      #region Fields

      XCPDriverState mState;
      XCPDriverState mPreviousState;

      #endregion

      #region Properties

      /// <summary>
      /// The current state of the Driver.
      /// When the state gets updated, the PreviousState
      /// will be switched with the State, accordingly.
      /// </summary>
      public XCPDriverState State
      {
         get
         {
            return mState;
         }
         // Each set moves the old value into PreviousState, even when the new value equals it.
         set
         {
            mPreviousState = mState;
            mState = value;
         }
      }

      /// <summary>
      /// The previous driver state, which
      /// is to be only set in conjunction with
      /// the State property.
      /// </summary>
      public XCPDriverState PreviousState
      {
         get
         {
            return mPreviousState;
         }
      }

      #endregion

      /// <summary>
      /// Both values begin equal so PreviousState is defined before the first change.
      /// </summary>
      public DriverState(XCPDriverState initialState)
      {
         mState = initialState;
         mPreviousState = mState;
      }

      /// <summary>
      /// Uses the default struct field comparison, which includes PreviousState as well as State.
      /// </summary>
      public override bool Equals(object obj)
      {
         return base.Equals(obj);
      }

      public override int GetHashCode()
      {
         return base.GetHashCode();
      }

      /// <summary>
      /// Compares only the current State; PreviousState is ignored.
      /// </summary>
      public static bool operator ==(DriverState driver, XCPDriverState state)
      {
         return driver.State.Equals(state);
      }

      public static bool operator !=(DriverState driver, XCPDriverState state)
      {
         return !(driver.State.Equals(state));
      }

      public override string ToString()
      {
         return State.ToString();
      }
   }
}

/*
 * Records, when built, which XCP resources a status response reports as protected: DAQ,
 * stimulation, programming and calibration paging. The struct exposes only getters, so the flags
 * cannot change after construction, and a default instance reports every flag as false.
 */
using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP
{
   public struct XcpSecurity
   {
      #region Fields

      bool mDaqSecurityRequired;
      bool mPgmSecurityRequired;
      bool mCalSecurityRequired;
      bool mStimSecurityRequired;

      #endregion

      #region Properties

      /// <summary>
      /// Seed needed for DAQ
      /// </summary>
      public bool DaqSecurityRequired
      {
         get
         {
            return mDaqSecurityRequired;
         }
      }

      public bool StimSecurityRequired
      {
         get
         {
            return mStimSecurityRequired;
         }
      }

      /// <summary>
      /// Seed needed for flash
      /// </summary>
      public bool PgmSecurityRequired
      {
         get
         {
            return mPgmSecurityRequired;
         }
      }

      /// <summary>
      /// Seed needed for calibration
      /// </summary>
      public bool CalSecurityRequired
      {
         get
         {
            return mCalSecurityRequired;
         }
      }

      #endregion

      #region Constructor

      /// <summary>
      /// Each flag is copied once from the status response; a later status change needs a new
      /// instance.
      /// </summary>
      public XcpSecurity(XCPStatusResponseData status)
      {
         mDaqSecurityRequired = status.IsDAQProtected;
         mStimSecurityRequired = status.IsSTIMProtected;
         mPgmSecurityRequired = status.IsProgrammingProtected;
         // Calibration security mirrors the combined calibration-paging flag, since there is no
         // separate paging property.
         mCalSecurityRequired = status.IsCalibrationPagingProtected;
      }

      #endregion
   }
}

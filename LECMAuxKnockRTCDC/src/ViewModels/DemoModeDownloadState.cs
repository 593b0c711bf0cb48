using LECMAuxKnockRTCDC.Coms;
using LECMAuxKnockRTCDC.Helpers;
using LECMAuxKnockRTCDC.Helpers.Commands;
using LECMAuxKnockRTCDC.Models;
using LECMAuxKnockRTCDC.ViewModels.SupportingViewModels;
using LECMAuxKnockRTCDC.ViewModels.SupportingViewModels.CalibrationSolution;
using LECMAuxKnockRTCDC.Views.UserControls.CalibrationControls;
using MotoSimCore.Body;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace LECMAuxKnockRTCDC.ViewModels
{
    /// <summary>
    /// After Failed a new download has to be requested; Inactive is also the cleared state a
    /// finished download returns to.
    /// </summary>
    public enum DemoModeDownloadState
    {
        /// <summary>
        /// The state before a download is requested. Essentially cleared or idle state.
        /// </summary>
        Inactive,

        /// <summary>
        /// The state entered after a download is issued and before it
        /// is complete.
        /// </summary>
        Downloading,

        /// <summary>
        /// State after a successful download has occurred
        /// </summary>
        DownloadComplete,

        /// <summary>
        /// State if the download attempt received a cancel or error response
        /// prompting the need for a new download to be requested.
        /// </summary>
        Failed
    }
}

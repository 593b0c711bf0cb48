/*
 * Declares three enumerations with implicit values counting up from zero: a six-member
 * communication status, a three-value run state and a three-member layout choice.
 */
using LECMAuxKnockRTCDC.Coms;
using LECMAuxKnockRTCDC.Helpers;
using LECMAuxKnockRTCDC.Helpers.Commands;
using LECMAuxKnockRTCDC.LoggerService;
using LECMAuxKnockRTCDC.Models;
using LECMAuxKnockRTCDC.ViewModels.SupportingViewModels;
using LECMAuxKnockRTCDC.Views.UserControls;
using MotoSimCore;
using MotoSimCore.Body;
using System.Windows.Threading;
using static LECMAuxKnockRTCDC.ViewModels.SupportingViewModels.UpdateControllerViewModel;

namespace LECMAuxKnockRTCDC.ViewModels
{
    /// <summary>
    /// Stopped is 0, so an unset status reads as Stopped, and the other members take 1 to 5 in
    /// declaration order.
    /// </summary>
    public enum OverviewCommunicationStatus
    {
        Stopped,
        InvalidCylinder,
        RequestingNewEvent,
        WaitingForEvent,
        UploadingEventData,
        UpdateComplete
    }

    public enum OverviewState
    {
        Stopped,
        Paused,
        Run
    }

    public enum OverviewWindowLayout
    {
        OneByOne,
        OneByTwo,
        TwoByTwo
    }
}

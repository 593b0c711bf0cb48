/*
 * Declares two enumerations with implicit values: a three-member layout choice and a two-member
 * run state, so code holding either type can switch on a small fixed set.
 */
using LECMAuxKnockRTCDC.Coms;
using LECMAuxKnockRTCDC.Helpers;
using LECMAuxKnockRTCDC.Helpers.Commands;
using LECMAuxKnockRTCDC.Helpers.Converters;
using LECMAuxKnockRTCDC.Models;
using LECMAuxKnockRTCDC.StandardDataSource;
using LECMAuxKnockRTCDC.ViewModels.SupportingViewModels;
using LECMAuxKnockRTCDC.ViewModels.SupportingViewModels.CalibrationSolution;
using LECMAuxKnockRTCDC.Views.Charting;
using LECMAuxKnockRTCDC.Views.UserControls;
using MotoSimCore;
using MotoSimCore.Body;
using System.Windows.Threading;
using static LECMAuxKnockRTCDC.ViewModels.SupportingViewModels.UpdateControllerViewModel;
using SCControls = System.Windows.Controls;

namespace LECMAuxKnockRTCDC.ViewModels
{
    public enum MonitorWindowLayout
    {
        OneByOne,
        OneByTwo,
        TwoByTwo
    }

    /// <summary>
    /// Stopped is 0, so an unset field of this type starts as Stopped.
    /// </summary>
    public enum MonitorState
    {
        Stopped,
        Run
    }
}

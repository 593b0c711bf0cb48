// Stand-in: namespaces that files of this program import and whose types none of them uses; declared so the imports resolve.
namespace LECMAuxKnockRTCDC.Coms { }
namespace LECMAuxKnockRTCDC.Globals { }
namespace LECMAuxKnockRTCDC.Helpers.Commands { }
namespace LECMAuxKnockRTCDC.Helpers.Converters { }
namespace LECMAuxKnockRTCDC.LoggerService { }
namespace LECMAuxKnockRTCDC.StandardDataSource { }
namespace LECMAuxKnockRTCDC.ViewModels.SupportingViewModels.CalibrationSolution { }
namespace LECMAuxKnockRTCDC.Views.Charting { }
namespace LECMAuxKnockRTCDC.Views.UserControls.CalibrationControls { }
namespace MotoSimCore.Body { }
namespace ObdaFen.Core.DBC { }

namespace LECMAuxKnockRTCDC.ViewModels.SupportingViewModels
{
    /// <summary>Imported statically by the overview and monitor files; it holds no members they use.</summary>
    public static class UpdateControllerViewModel { }
}

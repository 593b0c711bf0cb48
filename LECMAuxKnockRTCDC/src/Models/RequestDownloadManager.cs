/*
 * Keeps the CAN connection view model passed to its constructor in a private field.
 */
using LECMAuxPlatform.Core.ViewModels;

namespace LECMAuxKnockRTCDC.Models
{
    public class RequestDownloadManager
    {
        private LECMAuxCANConnectionViewModel mAux;
        public RequestDownloadManager(LECMAuxCANConnectionViewModel connection)
        {
            mAux = connection;
        }
    }
}

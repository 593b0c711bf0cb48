using System;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The class new Application() creates. Excel is a host program that is not part of this
    /// build: the application is taken from the stand-in assembly ExcelStandIn (stubs/Excel).
    /// </summary>
    public class ApplicationClass : Application
    {
        private readonly Application mApplication = (Application)Activator.CreateInstance(Type.GetType("ExcelStandIn.Application, ExcelStandIn", true));

        public Workbooks Workbooks { get { return mApplication.Workbooks; } }

        public void Quit()
        {
            mApplication.Quit();
        }
    }
}

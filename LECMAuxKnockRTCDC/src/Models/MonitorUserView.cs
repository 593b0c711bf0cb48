/*
 * Holds a named monitor layout and moves it between stored settings and a MonitorViewModel.
 * LoadFromFile and LoadFromStream copy only Name, CreatedBy and IsReadOnly into properties and
 * keep the whole settings object, which Restore later applies to a view model. SaveToFile works
 * the other way, capturing the window layout, averaging count, chart options and the four chart
 * slots from a view model and writing them to disk. A newly constructed view holds empty settings,
 * so calling Restore on it finds no chart keys and sets all four chart slots to null.
 */
using System;
using LECMAuxPlatform.Core.ViewModels;
using ObdaFen.Common.Settings;
using LECMAuxKnockRTCDC.ViewModels;
using LECMAuxPlatform.Core.Interfaces;

namespace LECMAuxKnockRTCDC.Models
{
    /// <summary>
    /// Represents a user view.
    /// </summary>
    public sealed class MonitorUserView
    {
        #region Static Members
        public static int VERSION = 1;

        /// <summary>
        /// Starts from the parameterless defaults (name "MyView", current user, not read-only) and
        /// overwrites only the keys present, so a file without Name still loads as "MyView".
        /// </summary>
        public static MonitorUserView LoadFromFile(string filename)
        {
            MonitorUserView userView = new MonitorUserView();
            UserSettings userSettings = new UserSettings(filename);
            if (userSettings.Exists("Name"))
                userView.Name = userSettings.ReadString("Name");
            if (userSettings.Exists("CreatedBy"))
                userView.CreatedBy = userSettings.ReadString("CreatedBy");
            if (userSettings.Exists("IsReadOnly"))
                userView.IsReadOnly = userSettings.ReadBoolean("IsReadOnly");
            // Keeps the loaded settings for Restore.
            userView.mSettings = userSettings;
            return userView;
        }

        /// <summary>
        /// Same reading as LoadFromFile, but from a stream; AppCacheManager uses it for the
        /// built-in resource views.
        /// </summary>
        public static MonitorUserView LoadFromStream(System.IO.Stream stream)
        {
            MonitorUserView userView = new MonitorUserView();
            UserSettings userSettings = new UserSettings();
            userSettings.Load(stream);
            if (userSettings.Exists("Name"))
                userView.Name = userSettings.ReadString("Name");
            if (userSettings.Exists("CreatedBy"))
                userView.CreatedBy = userSettings.ReadString("CreatedBy");
            if (userSettings.Exists("IsReadOnly"))
                userView.IsReadOnly = userSettings.ReadBoolean("IsReadOnly");
            userView.mSettings = userSettings;
            return userView;
        }
        #endregion

        #region Member Variables
        private string mName;
        private string mCreatedBy;
        private bool mIsReadOnly;
        /// <summary>
        /// Settings last loaded or saved. Restore reads only from this object, and SaveToFile
        /// replaces it.
        /// </summary>
        private UserSettings mSettings;
        #endregion

        #region Properties
        /// <summary>
        /// AppCacheManager uses Name as the file name &lt;Name&gt;.xml and as the key for its
        /// duplicate check.
        /// </summary>
        public string Name { get { return mName; } set { mName = value; } }

        public bool IsReadOnly { get { return mIsReadOnly; } private set { mIsReadOnly = value; } }

        public string CreatedBy { get { return mCreatedBy; } private set{mCreatedBy = value; } }
        #endregion

        #region Functions
        /// <summary>
        /// A new view is writable, is attributed to Environment.UserName, and starts with empty
        /// settings.
        /// </summary>
        public MonitorUserView(string name)
        {
            mName = name;
            mIsReadOnly = false;
            mCreatedBy = Environment.UserName;
            mSettings = new UserSettings();
        }

        public MonitorUserView()
            : this("MyView")
        { }

        /// <summary>
        /// Builds a new settings object on each call, so keys from an earlier load are not carried
        /// over. Array indexes 0 to 3 become keys Chart1 to Chart4; for example, index 2 gives
        /// "Chart3DataContext". Only the short type name is stored, and Restore matches it against
        /// its list. A context that implements ISupportsUserSettings also writes its own subtree
        /// under ChartNSettings, while a null slot writes neither key.
        /// </summary>
        public void SaveToFile(string filename, MonitorViewModel viewModel)
        {
            object[] chartDataContexts = new object[4];
            chartDataContexts[0] = viewModel.Chart1DataContext;
            chartDataContexts[1] = viewModel.Chart2DataContext;
            chartDataContexts[2] = viewModel.Chart3DataContext;
            chartDataContexts[3] = viewModel.Chart4DataContext;
            mSettings = new UserSettings();
            mSettings.Write<string>("Name", this.Name);
            mSettings.Write<string>("CreatedBy", this.CreatedBy);
            mSettings.Write<MonitorWindowLayout>("WindowLayout", viewModel.WindowLayout);
            mSettings.Write("IsReadOnly", this.IsReadOnly);
            mSettings.Write("NumberOfCyclesToAverage", viewModel.RTCDCNumberOfCyclesToAverage);
            // When ChartOptions is null the key is omitted, and Restore then leaves the view
            // model's options untouched.
            if (viewModel.ChartOptions != null)
                mSettings.Write("ChartOptions", viewModel.ChartOptions.GetSettings("ChartOptions"));
            for (int i = 0; i < chartDataContexts.Length; i++)
            {
                ISupportsUserSettings isettings = chartDataContexts[i] as ISupportsUserSettings;
                if (isettings != null)
                {
                    mSettings.Write<string>(string.Format("Chart{0}DataContext", i + 1), chartDataContexts[i].GetType().Name);
                    mSettings.Write(string.Format("Chart{0}Settings", i + 1), isettings.GetSettings(string.Format("Chart{0}Settings", i + 1)));
                }
                else if (chartDataContexts[i] != null)
                {
                    mSettings.Write<string>(string.Format("Chart{0}DataContext", i + 1), chartDataContexts[i].GetType().Name);
                }
            }
            mSettings.Save(filename);
        }

        /// <summary>
        /// Applies the averaging count, chart options and window layout, then handles slots 1 to 4.
        /// Each stored type name is compared against ten known names; an unknown name and a missing
        /// key both set the slot to null. A slot's settings are passed whenever their key exists,
        /// after that slot's context has been set. For example, Chart2DataContext
        /// "CylinderKnockMetricLineChartViewModel" sets slot 2 to that type, and then
        /// Chart2Settings is restored into slot 2.
        /// </summary>
        public void Restore(MonitorViewModel viewModel)
        {
            if (mSettings.Exists("NumberOfCyclesToAverage"))
                viewModel.RTCDCNumberOfCyclesToAverage = mSettings.ReadInt("NumberOfCyclesToAverage");
            if (mSettings.Exists("ChartOptions"))
            {
                viewModel.ChartOptions.RestoreFromSettings(mSettings.ReadUserSettings("ChartOptions"));
            }
            if (mSettings.Exists("WindowLayout"))
                viewModel.SetWindowLayoutCommand.Execute(mSettings.ReadEnum<MonitorWindowLayout>("WindowLayout"));
            for (int i = 1; i <= 4; i++)
            {
                if (mSettings.Exists(string.Format("Chart{0}DataContext", i)))
                {
                    string contextName = mSettings.ReadString(string.Format("Chart{0}DataContext", i));
                    if (string.Equals(contextName, "CylinderCombustionMetricBarChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricBarChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderCombustionMetricDeviationChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricDeviationChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderCombustionMetricLineChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricLineChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderCombustionMetricBoxChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricBoxChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderCombustionMetricHistogramChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricHistogramChartViewModel));
                    }

                    else if (string.Equals(contextName, "CylinderHealthStatusTableViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderHealthStatusTableViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderCombustionMetricTableViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderCombustionMetricTableViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderKnockMetricBarChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderKnockMetricBarChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderKnockMetricLineChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderKnockMetricLineChartViewModel));
                    }
                    else if (string.Equals(contextName, "CylinderKnockMetricHistogramChartViewModel"))
                    {
                        viewModel.SetChartDataContext(i, typeof(CylinderKnockMetricHistogramChartViewModel));
                    }
                    else
                    {
                        // Any name outside the list above, such as a type saved from another view
                        // model, clears the slot.
                        viewModel.SetChartDataContext(i, null);
                    }
                }
                else
                {
                    viewModel.SetChartDataContext(i, null);
                }
                if (mSettings.Exists(string.Format("Chart{0}Settings", i)))
                {
                    viewModel.RestoreChartDataContextSettings(i, mSettings.ReadUserSettings(string.Format("Chart{0}Settings", i)));
                }

            }
        }
        #endregion
    }
}

/*
 * Holds a named overview layout and moves it between stored settings and an OverviewViewModel.
 * Loading keeps the whole settings object and copies only Name, CreatedBy and IsReadOnly into
 * properties. Restore later pushes the stored sequencer, cylinder, knock window, chart options,
 * layout and chart slots into a view model. SaveToFile captures the same values from a view model
 * into fresh settings and a file. Chart types are resolved by name through reflection within one
 * namespace and assembly, rather than through a fixed list.
 */
using System;
using System.IO;
using LECMAuxPlatform.Core.ViewModels;
using LECMAuxPlatform.Core.Enumerations;
using ObdaFen.Common.Settings;
using LECMAuxKnockRTCDC.ViewModels;
using LECMAuxPlatform.Core.Interfaces;

namespace LECMAuxKnockRTCDC.Models
{
    /// <summary>
    /// Represents a user view.
    /// </summary>
    public sealed class OverviewUserView
    {
        #region Static Members
        public static int VERSION = 1;

        /// <summary>
        /// Starts from the parameterless defaults and overwrites only the Name, CreatedBy and
        /// IsReadOnly keys that are present; every other key stays in the settings for Restore.
        /// </summary>
        public static OverviewUserView LoadFromFile(string filename)
        {
            OverviewUserView userView = new OverviewUserView();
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
        /// Stream variant of LoadFromFile; AppCacheManager uses it for the built-in resource views.
        /// </summary>
        public static OverviewUserView LoadFromStream(Stream stream)
        {
            OverviewUserView userView = new OverviewUserView();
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
        private bool mLoopCylinders;
        private string mLoopCylinderSequence;
        /// <summary>
        /// Settings last loaded or saved. Restore reads only from this object, and SaveToFile
        /// replaces it.
        /// </summary>
        private UserSettings mSettings;
        #endregion

        #region Properties
        public string Name { get { return mName; } set { mName = value; } }

        public bool IsReadOnly { get { return mIsReadOnly; } private set { mIsReadOnly = value; } }

        public string CreatedBy { get { return mCreatedBy; } private set { mCreatedBy = value; } }

        public bool LoopCylinders { get { return mLoopCylinders; } private set { mLoopCylinders = value; } }

        public string LoopCylinderSequence { get { return mLoopCylinderSequence; } private set { mLoopCylinderSequence = value; } }
        #endregion

        #region Functions
        /// <summary>
        /// mIsReadOnly keeps the bool default of false. Looping starts disabled with an empty
        /// sequence.
        /// </summary>
        public OverviewUserView(string name)
        {
            mName = name;
            mCreatedBy = Environment.UserName;
            mLoopCylinders = false;
            mLoopCylinderSequence = string.Empty;
            mSettings = new UserSettings();
        }

        public OverviewUserView()
            : this("MyView")
        { }

        /// <summary>
        /// Builds a fresh settings object, so keys from an earlier load are dropped. Chart slots
        /// are written under Chart1 to Chart4 by short type name, exactly as in the monitor view.
        /// </summary>
        public void SaveToFile(string filename, OverviewViewModel viewModel)
        {
            object[] chartDataContexts = new object[4];
            chartDataContexts[0] = viewModel.Chart1DataContext;
            chartDataContexts[1] = viewModel.Chart2DataContext;
            chartDataContexts[2] = viewModel.Chart3DataContext;
            chartDataContexts[3] = viewModel.Chart4DataContext;
            mSettings = new UserSettings();
            mSettings.Write<string>("Name", this.Name);
            mSettings.Write<string>("CreatedBy", this.CreatedBy);
            mSettings.Write("IsReadOnly", this.IsReadOnly);
            mSettings.Write<OverviewWindowLayout>("WindowLayout", viewModel.WindowLayout);
            mSettings.Write("LoopCylinders", viewModel.SequencerRibbonViewModel.IsEnabled);
            mSettings.Write<string>("LoopCylinderSequence", viewModel.SequencerRibbonViewModel.SequenceString);
            // A missing cylinder is stored as 0, which Restore reads back as no cylinder.
            mSettings.Write("Cylinder", viewModel.Cylinder == null ? 0 : viewModel.Cylinder.Number);
            // Null knock windows fall back to Window1, so a saved file always holds both window
            // keys.
            mSettings.Write<KnockWindowSelect>("KnockWindow", viewModel.KnockWindow == null ? KnockWindowSelect.Window1 : viewModel.KnockWindow.KnockWindow);
            mSettings.Write<KnockWindowSelect>("KnockReferenceWindow", viewModel.KnockReferenceWindow == null ? KnockWindowSelect.Window1 : viewModel.KnockReferenceWindow.KnockWindow);
            mSettings.Write("AutoSetKnockReferenceWindow", viewModel.AutoSetKnockReferenceWindow);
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
        /// Applies the sequencer state, cylinder, knock windows and auto-set flag, then chart
        /// options, window layout, and finally each chart slot followed by its settings. Values
        /// whose key is absent leave the view model unchanged, except the chart slots, which are
        /// set to null.
        /// </summary>
        public void Restore(OverviewViewModel viewModel)
        {
            if (mSettings.Exists("LoopCylinders"))
                viewModel.SequencerRibbonViewModel.IsEnabled = mSettings.ReadBoolean("LoopCylinders");
            if (mSettings.Exists("LoopCylinderSequence"))
                viewModel.SequencerRibbonViewModel.SequenceString = mSettings.ReadString("LoopCylinderSequence");
            if (mSettings.Exists("Cylinder"))
            {
                int cylinderNumber = mSettings.ReadInt("Cylinder");
                // Zero or a negative number means no cylinder. A positive number selects the last
                // valid supported cylinder with that Number; if none matches, the current Cylinder
                // is left as is.
                if (cylinderNumber > 0)
                {
                    foreach (CylinderViewModel cylinder in viewModel.SupportedCylinders)
                    {
                        if (cylinder.IsValid && cylinder.Number == cylinderNumber)
                            viewModel.Cylinder = cylinder;
                    }
                }
                else
                {
                    viewModel.Cylinder = null;
                }
            }
            if (mSettings.Exists("KnockWindow"))
            {
                KnockWindowSelect window = mSettings.ReadEnum<KnockWindowSelect>("KnockWindow");
                // If the saved window is not among SupportedKnockWindows, KnockWindow keeps its
                // current value; the reference window below follows the same rule.
                foreach (KnockWindowViewModel knockWindow in viewModel.SupportedKnockWindows)
                {
                    if(knockWindow.KnockWindow == window)
                    {
                        viewModel.KnockWindow = knockWindow;
                    }
                }
            }
            if (mSettings.Exists("KnockReferenceWindow"))
            {
                KnockWindowSelect referenceWindow = mSettings.ReadEnum<KnockWindowSelect>("KnockReferenceWindow");
                foreach (KnockWindowViewModel referenceKnockWindow in viewModel.SupportedKnockReferenceWindows)
                {
                    if (referenceKnockWindow.KnockWindow == referenceWindow)
                    {
                        viewModel.KnockReferenceWindow = referenceKnockWindow;
                    }
                }
            }
            if (mSettings.Exists("AutoSetKnockReferenceWindow"))
                viewModel.AutoSetKnockReferenceWindow = mSettings.ReadBoolean("AutoSetKnockReferenceWindow");
            if (mSettings.Exists("ChartOptions"))
            {
                viewModel.ChartOptions.RestoreFromSettings(mSettings.ReadUserSettings("ChartOptions"));
            }
            if (mSettings.Exists("WindowLayout"))
                viewModel.SetWindowLayoutCommand.Execute(mSettings.ReadEnum<OverviewWindowLayout>("WindowLayout"));
            for (int i = 1; i <= 4; i++)
            {
                if (mSettings.Exists(string.Format("Chart{0}DataContext", i)))
                {
                    string contextName = mSettings.ReadString(string.Format("Chart{0}DataContext", i));
                    // Builds an assembly-qualified name. For example,
                    // "CylinderKnockMetricBarChartViewModel" becomes
                    // "LECMAuxPlatform.Core.ViewModels.CylinderKnockMetricBarChartViewModel,
                    // LECMAuxPlatform.Core". Type.GetType returns null when the type cannot be
                    // found, so names of types outside that namespace and assembly clear the slot.
                    viewModel.SetChartDataContext(i, System.Type.GetType(string.Format("LECMAuxPlatform.Core.ViewModels.{0}, LECMAuxPlatform.Core", contextName)));
                }
                else
                {
                    viewModel.SetChartDataContext(i, null);
                }
                // Settings are passed whenever their key exists, after the slot's context has been
                // set, even if the type lookup returned null.
                if (mSettings.Exists(string.Format("Chart{0}Settings", i)))
                {
                    viewModel.RestoreChartDataContextSettings(i, mSettings.ReadUserSettings(string.Format("Chart{0}Settings", i)));
                }
            }
        }
        #endregion
    }
}

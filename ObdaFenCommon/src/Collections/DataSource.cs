namespace ObdaFen.Common.Collections
{
    using Common.Data;
    using Common.Enumerations;
    using Interfaces;
    using System;
    using System.Text;

    /// <summary>
    /// A named data point. Its qualified and full names come from its position in the folder tree
    /// and are recomputed whenever that position changes.
    /// </summary>
    public class DataSource : IDataSource
    {
        private IDataSourceFolder mFolder;

        private string mQualifiedName;

        private string mFullName;

        /// <summary>
        /// The <see cref="IDataSourceFolder"/> this <see cref="IDataSource"/> resides in.
        /// </summary>
        public IDataSourceFolder Folder
        {
            get
            {
                return mFolder;
            }
            set
            {
                // The handler is removed from the old folder before being added to the new one.
                // Without this, changes to a folder the source has left would still rewrite its
                // names.
                if (mFolder != null)
                {
                    mFolder.FolderChanged -= OnFolderChanged;
                }

                mFolder = value;

                if (mFolder != null)
                {
                    // Only the direct folder's FolderChanged is observed.
                    mFolder.FolderChanged += OnFolderChanged;
                }

                UpdateNames();
            }
        }

        /// <summary>
        /// String that can be used to select this <see cref="IDataSource"/> in the client side application.
        /// </summary>
        public string ShortName
        {
            get;
            private set;
        }

        /// <summary>
        /// The name of this <see cref="IDataSource"/> qualified by folders it may reside in.
        /// </summary>
        public string QualifiedName
        {
            get
            {
                return mQualifiedName;
            }
        }

        /// <summary>
        /// A fully qualified name of this <see cref="IDataSource"/> that guarantees uniqueness.
        /// </summary>
        public string FullName
        {
            get
            {
                return mFullName;
            }
        }

        /// <summary>
        /// Set to true if the client application must not be able to write to this <see cref="IDataSource"/>.
        /// </summary>
        public bool IsReadOnly
        {
            get;
            private set;
        }

        /// <summary>
        /// The data type of the primitives this <see cref="IDataSource"/> holds.
        /// </summary>
        public DataSourceDataType DataType
        {
            get;
            private set;
        }

        /// <summary>
        /// Dimensions of this <see cref="IDataSource"/>. If <see cref="IDataSource.IsDynamicSizing"/> is set to <see langword="true"/>, then these are the default dimensions and will change accordingly at run time.
        /// </summary>
        public DataSourceDimensions Dimensions
        {
            get;
            private set;
        }

        /// <summary>
        /// The connection address of this <see cref="IDataSource"/> when the PLC connection is offline.
        /// </summary>
        public DataSourceAddress OfflineAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// The connection address of this <see cref="IDataSource"/> when the PLC connection is online.
        /// </summary>
        public DataSourceAddress OnlineAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// The security to access this datasource for reading.
        /// </summary>
        public DataSourceSecurity ReadSecurity
        {
            get;
            private set;
        }

        /// <summary>
        /// The security to access this datasource for writing.
        /// </summary>
        public DataSourceSecurity WriteSecurity
        {
            get;
            private set;
        }

        /// <summary>
        /// The expression of this datasource.
        /// </summary>
        public IDataSourceExpression Expression
        {
            get;
            private set;
        }

        /// <summary>
        /// The units of this datasource.
        /// </summary>
        public String Units
        {
            get;
            private set;
        }

        /// <summary>
        /// The description of this datasource.
        /// </summary>
        public String Description
        {
            get;
            private set;
        }

        /// <summary>
        /// The minimum expected value that this <see cref="IDataSource"/> could hold.
        /// </summary>
        public DataSourceValue Minimum
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum expected value that this <see cref="IDataSource"/> could hold.
        /// </summary>
        public DataSourceValue Maximum
        {
            get;
            private set;
        }

        /// <summary>
        /// Base constructor.
        /// </summary>
        public DataSource(string shortName, bool isReadOnly, DataSourceDataType datatype, DataSourceDimensions dimensions, DataSourceAddress offlineAddress, DataSourceAddress onlineAddress)
        {
            ShortName = shortName;
            IsReadOnly = isReadOnly;
            DataType = datatype;
            Dimensions = dimensions;
            OfflineAddress = offlineAddress;
            OnlineAddress = onlineAddress;

            // Setters are private, so only this constructor assigns values. Security defaults to
            // None, and Expression, Units, Description, Minimum and Maximum keep their defaults.
            ReadSecurity = DataSourceSecurity.None;
            WriteSecurity = DataSourceSecurity.None;

            // No folder is set yet, so the qualified name starts out equal to the short name.
            UpdateNames();
        }

        private void OnFolderChanged(object sender, EventArgs e)
        {
            UpdateNames();
        }

        /// <summary>
        /// Walks up the parent chain, putting each folder name and a dot in front. Source "Speed"
        /// in folder "Motor" inside "Plant" gives "Plant.Motor.Speed".
        /// </summary>
        private void UpdateNames()
        {
            StringBuilder qualifiedName = new StringBuilder(ShortName);

            IDataSourceFolder folder = Folder;
            while (folder != null)
            {
                qualifiedName.Insert(0, '.');
                qualifiedName.Insert(0, folder.Name);
                folder = folder.Folder;
            }

            mQualifiedName = qualifiedName.ToString();
            // The full name is always derived from the current qualified name, so the two stay in
            // step.
            mFullName = DataSourceResolver.ResolveFullName(mQualifiedName);
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}

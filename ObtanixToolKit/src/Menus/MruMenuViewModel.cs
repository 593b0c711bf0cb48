using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Provides logic for the Most Recently Used (MRU) Menu
    /// </summary>
    public class MruMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the MruList
        /// </summary>
        private StringCollection _mruList;

        /// <summary>
        /// Backing field for the maximum number of MRU items to display
        /// </summary>
        private Int32 _maxDisplayableMru;

        /// <summary>
        /// Initializes a new instance of the MruMenuViewModel class.
        /// </summary>
        /// <param name="mruList">The link to the MRU list. This parameter is required in all cases.</param>
        /// <param name="maxDisplayableMru">The maximum number of MRU items to display. If null is provided, no items
        /// are displayed.</param>
        public MruMenuViewModel( StringCollection mruList, Int32? maxDisplayableMru )
        {
            // A null count becomes zero, so no recent files are listed.
            _maxDisplayableMru = maxDisplayableMru == null ? 0 : maxDisplayableMru.Value;
            // Assigning through the property builds RecentFiles right away; mruList must not be
            // null, because BuildRecentFiles reads its Count.
            MruList = mruList;
        }

        /// <summary>
        /// Internal class used to map a recent file to a number and a displayable path
        /// </summary>
        internal class RecentFile
        {
            /// <summary>
            /// The displayable path of the file
            /// </summary>
            public String DisplayPath
            {
                get
                {
                    // This gives the folder plus the file name without its extension; for example,
                    // C:\Tools\pump.tkt gives C:\Tools\pump.
                    return Path.Combine( Path.GetDirectoryName( Filepath ), Path.GetFileNameWithoutExtension( Filepath ) );
                }
            }

            /// <summary>
            /// The file path of the file
            /// </summary>
            public String Filepath = String.Empty;

            /// <summary>
            /// The external identifier for the current recent file entry
            /// </summary>
            public Int32 Number;

            /// <summary>
            /// Initializes a new instance of the RecentFile class
            /// </summary>
            /// <param name="number">Int32</param>
            /// <param name="filepath">String</param>
            public RecentFile( Int32 number, String filepath )
            {
                Number = number;
                Filepath = filepath;
            }
        }

        /// <summary>
        /// Event indicating a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for the collection of recent files
        /// </summary>
        private List<RecentFile> _recentFiles = new List<RecentFile>();

        /// <summary>
        /// Provides access to the backing field for the collection of recent files
        /// </summary>
        internal List<RecentFile> RecentFiles
        {
            get
            {
                // The same list instance is always returned; it is cleared and refilled in place
                // on each rebuild.
                return _recentFiles;
            }
        }

        /// <summary>
        /// Gets or sets the MRU list
        /// </summary>
        public StringCollection MruList
        {
            get
            {
                return _mruList;
            }
            set
            {
                // Edits made later to the StringCollection itself are not seen until MruList or
                // DisplayableCount is set again.
                _mruList = value;
                BuildRecentFiles();
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of displayable MRU files
        /// </summary>
        public Int32 DisplayableCount
        {
            get
            {
                return _maxDisplayableMru;
            }
            set
            {
                _maxDisplayableMru = value;
                BuildRecentFiles();
            }
        }

        /// <summary>
        /// Builds the backing field for the collection of recent files
        /// </summary>
        private void BuildRecentFiles()
        {
            // The display count caps the list. For example, 7 entries with a count of 4 give
            // numbers 1 to 4 for the first four paths, and a count of zero or less gives none.
            _recentFiles.Clear();
            for( Int32 i = 0; i < Math.Min( _mruList.Count, _maxDisplayableMru ); i++ )
            {
                // Numbers start at 1 because they become the menu access keys.
                _recentFiles.Add( new RecentFile( i + 1, _mruList[ i ] ) );
            }

            SignalPropertyChanged( "RecentFiles" );
        }

        /// <summary>
        /// Method used to signal a <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        private void SignalPropertyChanged( String propertyName )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }
    }
}

using System;
using System.ComponentModel;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// A type used to access information about each xml template stored on the local machine.
    /// </summary>
    public interface ITemplateXml : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the template.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the name of the group the template is a category of.
        /// </summary>
        string Group { get; }

        /// <summary>
        /// Gets whether the template belongs to a group or not.
        /// </summary>
        bool IsGrouped { get; }

        /// <summary>
        /// Gets and sets whether the template is checked or not.
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        /// Gets the date the file was created.
        /// </summary>
        DateTime DateTimeCreated { get; }
    }
}

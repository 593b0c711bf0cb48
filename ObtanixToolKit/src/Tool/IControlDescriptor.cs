/*
 * Describes a placed control by location and size and raises property-change notifications. It can
 * create its Windows Forms control, deep-copy itself and be told that deserialization has
 * finished, and it is disposable.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.Utility;
using System.Drawing;
namespace Obtanix.ToolKit.Tool
{
	public interface IControlDescriptor : IDisposable, INotifyPropertyChanged
	{
		System.Drawing.Point Location
		{
			get;
			set;
		}
		System.Drawing.Size Size
		{
			get;
			set;
		}
		System.Windows.Forms.Control CreateControl(bool isInDesignMode, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory);
		IControlDescriptor DeepCopy();
		void DeserializationFinished();
	}
}

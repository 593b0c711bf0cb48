/*
 * Displays a page on a canvas, sizing itself to enclose all its children plus a margin. It watches
 * its data context for a PageViewModel and keeps Tag set to that view model's current page. For
 * each such page it registers a TypeDescriptorFactory built from the pages view model, so type
 * descriptor queries on the page go through that provider.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Obtanix.ToolDesigner.DragDrop;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Tool
{
    public class PageView : CanvasContainerView
    {
        private PageViewModel _pageViewModel;

        public PageView(WpfPresentationFactory presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction) 
            : base(presentationFactory, serviceProvider, userInteraction)
        {
            DataContextChanged += PageView_DataContextChanged;

            // Font size 11 and a fixed font family set here are inherited as defaults by text
            // inside the page.
            TextElement.SetFontSize(this, 11);
            TextElement.SetFontFamily(this, new FontFamily("Microsoft Sans Serif"));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();

            // Each child is either tagged with an IControlDescriptor or untagged, in which case it
            // is cast to DragDropPlaceholder.
            foreach (FrameworkElement child in Children)
            {
                double childLeft = Canvas.GetLeft(child);
                double childTop = Canvas.GetTop(child);
                // An unset canvas position reads as NaN and counts as 0.
                childLeft = double.IsNaN(childLeft) ? 0 : childLeft;
                childTop = double.IsNaN(childTop) ? 0 : childTop;

                child.Measure(constraint);

                if (child.Tag == null)
                {
                    var placeholder = (DragDropPlaceholder)child;
                    size.Width = Math.Max(size.Width, childLeft + placeholder.Width);
                    size.Height = Math.Max(size.Height, childTop + placeholder.Height);
                }
                else
                {
                    IControlDescriptor descriptor = (IControlDescriptor) child.Tag;
                    // Extent comes from the descriptor's stored Size, not the measured size; a
                    // child at left 20 with width 100 makes the width at least 120, and the margin
                    // below then gives 130.
                    size.Width = Math.Max(size.Width, childLeft + descriptor.Size.Width);
                    size.Height = Math.Max(size.Height, childTop + descriptor.Size.Height);
                }
            }

            //Add margin
            size.Width += 10;
            size.Height += 10;

            InvalidateMeasure();
            return size;
        }

        private void PageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as cast yields null for any other data context, in which case Tag and the
            // subscription are left as they were.
            _pageViewModel = e.NewValue as PageViewModel;

            if(_pageViewModel != null)
            {
                _pageViewModel.CurrentPageChanged += _pageViewModel_CurrentPageChanged;

                Tag = _pageViewModel.CurrentPage;
                // AddProvider with an instance registers the provider for that single page object
                // rather than for the whole type.
                TypeDescriptor.AddProvider(new TypeDescriptorFactory(_pageViewModel.PagesViewModel), Tag);
            }
        }

        private void _pageViewModel_CurrentPageChanged(Page obj)
        {
            // Reads CurrentPage rather than the argument; both hold the page just loaded, and a
            // provider is added on every page change.
            Tag = _pageViewModel.CurrentPage;
            TypeDescriptor.AddProvider(new TypeDescriptorFactory(_pageViewModel.PagesViewModel), Tag);
        }

    }
}

/*
 * Displays a buffered editing panel on a canvas: a group box titled from the view model, with
 * Apply and Cancel buttons at its bottom right. A progress bar takes the Apply button's place
 * while parameters are being written. The constructor builds these fixed controls and wires both
 * buttons through command bindings that name CanApplyOrCancelChanges, ApplyChanges and
 * CancelChanges. Each data context change drops the view's own bindings and, for a
 * BufferedEditingViewModel, rebinds size, canvas position, title and progress.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obtanix.Localize;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Tool
{
    public class BufferedEditingView : CanvasContainerView
    {
        private const int ButtonSpacingPixels = 8;
        private readonly Button _applyButton;
        private readonly Button _cancelButton;
        private readonly GroupBox _groupBox;
        private readonly Grid _groupBoxContent = new Grid();
        private readonly ProgressBar _progressBar;

        public BufferedEditingView(WpfPresentationFactory presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction) :
            base(presentationFactory, serviceProvider, userInteraction)
        {
            DataContextChanged += BufferedEditinglView_DataContextChanged;

            // Each construction stores new command objects in the static properties; the buttons
            // and bindings created below capture the instances current at that moment.
            ApplyCommand = new RoutedCommand();
            CancelCommand = new RoutedCommand();

            _groupBox = new GroupBox { Content = _groupBoxContent, BorderBrush = SystemColors.ControlDarkBrush };
            // Path-only bindings resolve against the inherited data context. They are set once
            // here, and the ClearAllBindings call on the view does not remove them.
            _groupBox.SetBinding(WidthProperty, "Width");
            _groupBox.SetBinding(HeightProperty, "Height");

            _cancelButton = new Button
            {
                Width = 75,
                Height = 23,
                TabIndex = 1,
                Content = "_Cancel",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Command = CancelCommand,
            };
            _cancelButton.Margin = new Thickness(0, 0, ButtonSpacingPixels, 9);
            var buttonBindingCancel = new DataContextCommandBinding(CancelCommand)
            {
                CanExecute = "CanApplyOrCancelChanges",
                Executed = "CancelChanges"
            };
            // Apply and Cancel share the same can-execute name, CanApplyOrCancelChanges.
            CommandBindings.Add(buttonBindingCancel);

            _applyButton = new Button
            {
                Width = 75,
                Height = 23,
                TabIndex = 0,
                Content = "_Apply",
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Command = ApplyCommand,
            };
            // Sits left of Cancel with an 8-pixel gap: right margin 75 + 8 + 8 = 91, with the same
            // bottom margin of 9.
            _applyButton.Margin = new Thickness(0, 0, _cancelButton.Width + _cancelButton.Margin.Right + ButtonSpacingPixels, _cancelButton.Margin.Bottom);

            var buttonBindingApply = new DataContextCommandBinding(ApplyCommand)
            {
                CanExecute = "CanApplyOrCancelChanges",
                Executed = "ApplyChanges"
            };
            CommandBindings.Add(buttonBindingApply);

            _progressBar = new ProgressBar
            {
                Width = 75,
                Height = 23,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Visibility = Visibility.Collapsed
            };
            // Same size and margin as Apply and added after the buttons, so when visible it covers
            // the Apply button.
            _progressBar.Margin = _applyButton.Margin;

            _groupBoxContent.Children.Add(_applyButton);
            _groupBoxContent.Children.Add(_cancelButton);
            _groupBoxContent.Children.Add(_progressBar);

            Children.Add(_groupBox);

            // Content that extends past the view's bounds is clipped.
            ClipToBounds = true;
        }

        public override IEnumerable<FrameworkElement> ChildElements
        {
            get
            {
                // A new list on each call, keeping the base order but leaving out children whose
                // Tag is null.
                var childElements = new List<FrameworkElement>();

                foreach (FrameworkElement child in base.ChildElements)
                {
                    // controlBoxes with a tag that is null, correspond to parameters that are order dependent and should not be reordered, ever.
                    if (child.Tag != null)
                    {
                        childElements.Add(child);
                    }
                }

                return childElements;
            }
        }

        private static RoutedCommand ApplyCommand { get; set; }

        private static RoutedCommand CancelCommand { get; set; }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BufferedEditingViewAutomationPeer(this);
        }

        private void BufferedEditinglView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears only this element's own bindings, so size and position stay unbound when the
            // new context is null or not a BufferedEditingViewModel.
            BindingOperations.ClearAllBindings(this);

            var viewModel = e.NewValue as BufferedEditingViewModel;
            if (viewModel != null)
            {
                SetBinding(WidthProperty, "Width");
                SetBinding(HeightProperty, "Height");
                SetBinding(Canvas.TopProperty, "Top");
                SetBinding(Canvas.LeftProperty, "Left");

                _groupBox.SetBinding(HeaderedContentControl.HeaderProperty, "Title");

                // The bar shows while IsWriting is true and collapses otherwise; its value and
                // maximum follow ParametersWritten and TotalParametersToWrite.
                var progressBindingVisibility = new System.Windows.Data.Binding("IsWriting");
                progressBindingVisibility.Converter = new BooleanToVisibilityConverter();
                _progressBar.SetBinding(VisibilityProperty, progressBindingVisibility);

                var progressBindingValue = new System.Windows.Data.Binding("ParametersWritten");
                progressBindingValue.Mode = BindingMode.OneWay;
                _progressBar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, progressBindingValue);

                var progressBindingMaximum = new System.Windows.Data.Binding("TotalParametersToWrite");
                progressBindingMaximum.Mode = BindingMode.OneWay;
                _progressBar.SetBinding(System.Windows.Controls.Primitives.RangeBase.MaximumProperty, progressBindingMaximum);
            }
        }
    }
}

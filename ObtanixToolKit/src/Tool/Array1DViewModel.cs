/*
 * Shows a one-dimensional array parameter as a grid of a single row or a single column by handing
 * the descriptor's element count, number format and highlight color to an embedded
 * ArrayGridViewModel. The orientation sets the grid shape at construction and again whenever the
 * descriptor's Orientation changes. Element i sits in cell (0, i) when horizontal and in cell (i,
 * 0) when vertical, and the grid maps both back to flat index i. The class also supplies a label
 * of identifier and units, and can mark the elements that differ from another array parameter.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class Array1DViewModel : SingleParameterComponentViewModel
    {
        private readonly Array1DDescriptor _descriptor;
        private readonly ArrayGridViewModel _arrayGridViewModel;

        public Array1DViewModel(Array1DDescriptor descriptor, AbstractClipboard clipboard, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            // Row height is fixed at 19. The number format is passed as a lambda, so each read
            // sees the descriptor's current format rather than the one at construction. Horizontal
            // gives 1 row by Elements columns and vertical gives Elements rows by 1 column, so
            // rows times columns equals Elements either way.
            _arrayGridViewModel = new ArrayGridViewModel(descriptor, descriptor.Elements, 19, _descriptor.HighlightColor, clipboard, registry, pollingGroupProvider, () => descriptor.NumberFormat, (_descriptor.Orientation == Array1DDescriptor.ArrayOrientation.Horizontal ? 1 : descriptor.Elements), (_descriptor.Orientation == Array1DDescriptor.ArrayOrientation.Horizontal ? descriptor.Elements : 1), userInteraction, serviceProvider);
            Initialize();
        }

        public string Identifier
        {
            // Combines identifier and units; for example, identifier Gain and units dB give "Gain
            // (dB)". DescriptorPropertyChanged re-announces this property when either part
            // changes.
            get { return String.Format("{0} ({1})", _descriptor.Identifier, _descriptor.Units); }
        }

        public ArrayGridViewModel ArrayGridViewModel
        {
            get { return _arrayGridViewModel; }
        }

        /// <summary>
        /// Fixed layout values; none of them depends on the descriptor, the orientation or the
        /// parameter.
        /// </summary>
        public int MarginLeft
        {
            get { return 1; }
        }

        public int MarginTop
        {
            get { return 1; }
        }

        public int MarginRight
        {
            get { return 2; }
        }

        public int MarginBottom
        {
            get { return 2; }
        }

        public int LabelMarginLeft
        {
            get { return 3; }
        }

        public int LabelMarginTop
        {
            get { return 1; }
        }

        public int LabelMarginRight
        {
            get { return  3; }
        }

        public int LabelMarginBottom
        {
            get { return 4; }
        }

        public int LabelHeight
        {
            get { return 30; }
        }

        public void HighlightDifferences(IArrayParameter otherParam)
        {
            // When either parameter is missing or the element counts differ, the method returns
            // and leaves any earlier highlights as they are, because the indexes would not line
            // up.
            if (ArrayParameter == null ||
                otherParam == null ||
                !ArrayParameter.TextValue.ElementCount.Equals(otherParam.TextValue.ElementCount))
                return;

            var indexes = ArrayParameter.GetDifferenceIndexes(otherParam);
            // Differences are always shown in yellow, which replaces the descriptor's
            // HighlightColor until that descriptor property changes again. Setting the color makes
            // every cell recompute its background before HighlightCells clears the old marks and
            // sets the new ones.
            _arrayGridViewModel.HighlightColor = new SerializableColor(System.Drawing.Color.Yellow);
            _arrayGridViewModel.HighlightCells(GetDifferenceCells(indexes));
        }

        private CellReference[] GetDifferenceCells(int[] indexes)
        {
            var highlightCells = new System.Collections.Generic.List<CellReference>();
            foreach (int index in indexes)
            {
                // Maps a flat index to a cell in the one-row or one-column shape. For example,
                // index 4 becomes (0, 4) horizontally or (4, 0) vertically, and both give back 4
                // in the grid's row * columnCount + column arithmetic.
                if (_descriptor.Orientation == Array1DDescriptor.ArrayOrientation.Horizontal)
                {
                    highlightCells.Add(new CellReference(0, index));
                }
                else
                {
                    highlightCells.Add(new CellReference(index, 0));
                }
            }
            return highlightCells.ToArray();
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return parameter.Descriptor.DataTypeDescriptor is ArrayDescriptor;
        }

        protected override void DescriptorPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            if (e.PropertyName == "Identifier" ||
                e.PropertyName == "Units")
            {
                SignalPropertyChanged(() => Identifier);
            }
            if (e.PropertyName == "Orientation")
            {
                // The grid rebuilds its cell view models in the new shape; the arguments are size,
                // rows, columns, so horizontal is 1 row by Elements columns.
                if (_descriptor.Orientation == Array1DDescriptor.ArrayOrientation.Horizontal)
                {
                    _arrayGridViewModel.UpdateLayout(_descriptor.Elements, 1, _descriptor.Elements);
                }
                else
                {
                    _arrayGridViewModel.UpdateLayout(_descriptor.Elements, _descriptor.Elements, 1);
                }

            }
            if (e.PropertyName == "HighlightColor")
            {
                // Keeps the grid in step with the descriptor's color, which also replaces a yellow
                // set by HighlightDifferences.
                _arrayGridViewModel.HighlightColor = _descriptor.HighlightColor;
            }
        }

        private IArrayParameter ArrayParameter
        {
            // Uses as, so the result is null when no parameter is assigned or the parameter is not
            // an array parameter; HighlightDifferences checks for that null.
            get { return Parameter as IArrayParameter; }
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            return paramDocument.GetArrayParameter(ParameterName);
        }

        /// <summary>
        /// Nothing to do here; the embedded grid and its cells resolve the parameter through their
        /// own GetParameter overrides.
        /// </summary>
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
        }

        protected override void ParameterUnassigned()
        {
        }
    }
}

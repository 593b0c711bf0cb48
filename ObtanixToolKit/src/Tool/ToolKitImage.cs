/*
 * A Windows Forms PictureBox that shows one image per parameter value string and falls back to an
 * else image for any other value. ParametersAvailable looks up the named parameter and drops it if
 * it is missing, hidden or not Boolean or enumerated. SecurityLevelChanged then subscribes to
 * value updates and polling unless reads are restricted. ValueUpdated caches the formatted value,
 * and SetImage picks the image from that cache. With no parameter bound the image is null, and
 * OnPaint draws an outline so the empty control stays visible.
 */
#region --- Using Directives ---
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
#endregion

namespace Obtanix.ToolKit.Tool
{
    public class ToolKitImage : PictureBox, IParameterDocumentUser
    {
        #region --- Construction and Destruction ---

        /// <summary>Initializes an instance of ToolKitImage</summary>
        public ToolKitImage()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Setting ElseImage runs SetImage, which clears Image because no parameter is bound
            // yet. The next line then sets the default image, which stays until a parameter
            // connects.
            ElseImage = ImageRepository.Singleton.DefaultImage;
            this.Image = ImageRepository.Singleton.DefaultImage;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //resource clean-up code
                ParametersUnavailable(NullParameterPollingGroup.Singleton);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region --- Member Data ---

        private ToolParameterName _toolParameterName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);
        private Dictionary<string, Image> _images = new Dictionary<string, Image>();
        private Image _elseImage;
        private IBasicParameter _parameter;
        /// <summary>
        /// Formatted value last seen from the parameter. Null means no value has been seen, so
        /// SetImage falls back to the else image.
        /// </summary>
        private string _currentValue;
        private System.ComponentModel.IContainer components;
        #endregion

        #region --- Public Properties ---

        /// <summary>The DeviceName property associated with this</summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; }
        }

        /// <summary>The ParameterName property associated with this</summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; }
        }

        public Image ElseImage
        {
            get { return _elseImage; }
            set
            {
                _elseImage = value;
                SetImage();
            }
        }

        /// <summary>
        /// Setting rebuilds the dictionary from the given keys: existing keys keep their image, new
        /// keys get the default image, and missing keys are dropped. Keys {A,B} set to [B,C] give
        /// {B: old B image, C: default}. A repeated key throws, and no repaint is triggered.
        /// </summary>
        private string[] ImageValues
        {
            set
            {
                Dictionary<string, Image> images = new Dictionary<string, Image>();
                for (int i = 0; i < value.Length; i++)
                {
                    if (_images.ContainsKey(value[i]))
                    {
                        images.Add(value[i], _images[value[i]]);
                    }
                    else
                    {
                        images.Add(value[i], ImageRepository.Singleton.DefaultImage);
                    }
                }
                _images = images;
            }
            get
            {
                string[] values = new string[_images.Count];
                int i = 0;
                foreach (string value in _images.Keys)
                {
                    values[i] = value;
                    i++;
                }
                return values;
            }
        }

        [Editor(typeof(ImagesPropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Dictionary<string, Image> Images
        {
            // Unlike the descriptor, this returns and stores the dictionary itself, without
            // copying.
            get	{ return _images; }
            set
            {
                _images = value;
                SetImage();
            }
        }

        #endregion

        #region --- IParameterDocumentUser Members ---

        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // The control is enabled even when the parameter is rejected just below.
            Enabled = true;
            // The null check must come first, because ParameterIsCompatible dereferences
            // _parameter.
            if (_parameter == null || _parameter.IsHidden || !ParameterIsCompatible)
            {
                _parameter = null;
                // A null image makes OnPaint draw the outline.
                Image = null;
                return;
            }
            SecurityLevelChanged(pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            Enabled = false;
            // Clearing the cached value makes the next connection's first update always count as a
            // change.
            _currentValue = null;
            SetImage();
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null) { return; }
            // A read-restricted parameter is detached from updates and polling, but the control
            // stays enabled and keeps its last image.
            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                // The handler is removed first, so repeated calls without read restriction keep
                // a single subscription; the polling group adds this user only once.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                Enabled = true;
                _parameter.AddToPollingGroup(pollingGroup, this);
            }
        }

        #endregion

        #region --- Helper Functions ---

        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }


        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }


        private bool ParameterIsCompatible
        {
            get
            {
                // Called only after _parameter has been checked for null.
                IDataTypeDescriptor dataTypeDescriptor = _parameter.Descriptor.DataTypeDescriptor;
                return dataTypeDescriptor is BooleanDescriptor || dataTypeDescriptor is EnumeratedIntegerDescriptor;
            }
        }


        private void ValueUpdated(IUpdateValue parameter)
        {
            if (_parameter == null || !_parameter.IsValued)
            {
                return;
            }
            // The image changes only when the formatted value differs from the cached one, so
            // repeated identical updates do not reassign Image.
            if (_currentValue == null || !_currentValue.Equals(_parameter.ValueAsString("g", CultureInfo.CurrentCulture)))
            {
                _currentValue = _parameter.ValueAsString("g", CultureInfo.CurrentCulture);
                SetImage();
            }
        }

        private void SetImage()
        {
            if (_parameter != null)
            {
                // An unmatched or not yet seen value shows the else image. If that is null,
                // OnPaint draws the outline.
                Image = _currentValue != null && _images.ContainsKey(_currentValue) ? _images[_currentValue] : _elseImage;
            }
            else
            {
                Image = null;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            if (Image == null)
            {
                using (Pen p = new Pen(SystemColors.ControlDark))
                {
                    Rectangle rectangle = ClientRectangle;
                    // GDI+ draws a rectangle's right and bottom edges one pixel beyond its width
                    // and height. Shrinking by one keeps a 32 by 32 client outline, drawn as 31 by
                    // 31, fully inside the control.
                    rectangle.Width--;
                    rectangle.Height--;
                    pe.Graphics.DrawRectangle(p, rectangle);
                }
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ToolKitImage
            // 
            this.Name = "ToolKitImage";
            this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Size = new System.Drawing.Size(32, 32);
            this.ResumeLayout(false);
        }
        #endregion
    }
}

using System;
using Obtanix.Utility;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	public class SpinEditTextBox: System.Windows.Forms.UserControl, ISerializable
	{
        #region Member Fields...
        private const int BUTTON_WIDTH = 20;

        private ShowButtons _showButtons;

        private bool _buttonsEnabled = true;

        private bool _fastButtonsVisible;
        private bool _slowButtonsVisible;

        private UpDownButton _slowUpButton;
        private UpDownButton _slowDownButton;

        private UpDownButton _fastUpButton;
        private UpDownButton _fastDownButton;

        private uint _fastPercentage = 10;
        private uint _slowPercentage = 1;

        private SpinTextBox _textBox;

        private System.ComponentModel.IContainer _components;

        private ToolTip _toolTip;
        #endregion
        #region Internal classes and structures...
        internal struct UpDownButton
        {
            internal bool IsClicked;
		    internal bool IsMouseOver;
		    internal Rectangle Bounds;

            public UpDownButton(Rectangle bounds)
            {
		        Bounds = bounds;
                IsMouseOver = false;
                IsClicked = false;
            }
        }
        #endregion
        #region Events...
        public delegate void ButtonClickDelegate(object sender, SpinEditButtonClickEventArgs e);
		public event ButtonClickDelegate ButtonClick;
        #endregion
        #region Enumerations...
        public enum ShowButtons : int
		{
            Both = 0,
            LargeInc = 1,  //the large +/- buttons
            SmallInc = 2,  //the small +/- buttons
            None = 3
		}
        #endregion

        #region Constructor/Initialization methods...
        public SpinEditTextBox()
        {
            // The component objects layout.
            InitializeComponent();
            InitializeProperties();
            InitializeButtons();
        }

		protected SpinEditTextBox(SerializationInfo info, StreamingContext context)
			:this()
		{
			SuspendLayout();
			
			Visible = info.GetBoolean("Visible");
		    if (info.CanGetValue("_showButtons", typeof(ShowButtons)))
		    {
		        _showButtons = info.Get<ShowButtons>("_showButtons");
		    }
		    else
		    {
		        var showButtons = info.GetBoolean("_showButtons");
		        _showButtons = showButtons ? ShowButtons.Both : ShowButtons.None;
		    }

            if (info.Exists("_fastPercentage"))
            {
                _fastPercentage = info.GetUInt32("_fastPercentage");
            }
            if (info.Exists("_slowPercentage"))
            {
                _slowPercentage = info.GetUInt32("_slowPercentage");
            }

            Bounds = info.Get<Rectangle>("Bounds");
            Width -= PreferredValueComponentLeftEdge;
            ShowUpDownButtons = _showButtons;
			TextAlign = info.Get<HorizontalAlignment>("TextAlign");
			Anchor = info.Get<AnchorStyles>("Anchor");

            _textBox.Bounds 	= (Rectangle) info.GetValue("_textBox.Bounds", 		typeof(Rectangle));

			ResumeLayout(false);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		    info.AddValue("_showButtons", _showButtons);
			
			info.AddValue("Visible", Visible);

            info.AddValue("_fastPercentage", _fastPercentage);
            info.AddValue("_slowPercentage", _slowPercentage);


            info.AddValue("Bounds", Bounds);
            info.AddValue("TextAlign", TextAlign);
            info.AddValue("Anchor", Anchor);
 
            info.AddValue("_textBox.Bounds", _textBox.Bounds);
		}

		protected override void Dispose( bool disposing )
		{
			if (!IsDisposed & disposing && (_components != null))
			{
				_components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            _components = new System.ComponentModel.Container();
			_toolTip = new ToolTip(_components);
			_textBox = new SpinTextBox();
			SuspendLayout();
			
			_toolTip.ShowAlways = true;
			
            _textBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			_textBox.Location = new Point(0, 0);
			_textBox.Name = "_textBox";
			_textBox.TabIndex = 0;
			_textBox.Size = new Size(90, 20);
			
			_textBox.Resize += new EventHandler(_textBox_Resize);
			_textBox.TextChanged += new EventHandler(_textBox_TextChanged);
			
			AutoSize = true;
			Controls.Add(_textBox);
			Name = "SpinEditTextBox";
			Size = new Size(90, 23);
		    ResumeLayout(false);
			PerformLayout();
		}
		
		private void InitializeProperties()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			ResizeRedraw = true;
		}

        private void InitializeButtons()
        {
            _slowUpButton = new UpDownButton(GetUpButtonBounds());
            _fastUpButton = new UpDownButton(GetUpButtonBounds());

            _slowDownButton = new UpDownButton(GetDownButtonBounds());
            _fastDownButton = new UpDownButton(GetDownButtonBounds());
        }

        private Rectangle GetUpButtonBounds()
        {
            return new Rectangle(this.Width - BUTTON_WIDTH, 0, BUTTON_WIDTH - 1, _textBox.Height / 2);
        }

        private Rectangle GetDownButtonBounds()
        {
            return new Rectangle(this.Width - BUTTON_WIDTH, this.GetDownButtonTop(), BUTTON_WIDTH - 1, _textBox.Height / 2);
        }

        private int GetDownButtonTop()
        {
            if (_textBox.Height % 2 > 0)
            {
                return _textBox.Height / 2;
            }
            else
            {
                return (_textBox.Height / 2) - 1;
            }
        }
        #endregion

		#region Properties...
		public uint FastUpdateIncrement
		{
			get { return this._fastPercentage; }
			set { this._fastPercentage = value; }
		}

        public uint SlowUpdateIncrement
        {
            get { return this._slowPercentage; }
            set { this._slowPercentage = value; }
        }
		
		public bool ReadOnly
		{
			get { return this._textBox.ReadOnly; }
			set 
			{
				this._textBox.ReadOnly = value;
				this.ButtonsEnabled = !value;
			}
		}

        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                this._textBox.BackColor = value ? SystemColors.Window : SystemColors.Control;
                this.ButtonsEnabled = value;
            }
        }

		public bool ButtonsEnabled
		{
			get { return this._buttonsEnabled; }
			set 
			{
				this._buttonsEnabled = value;
				this.Invalidate();
			}
		}

		public override string Text
        {
            get { return this._textBox.Text; }
            set { this._textBox.Text = value; }
        }

		public HorizontalAlignment TextAlign
		{
			get { return this._textBox.TextAlign; }
			set { this._textBox.TextAlign = value; }
		}

		public ShowButtons ShowUpDownButtons
		{
			get { return this._showButtons; }
			set 
			{ 
				int originalWidth = this.Width - (this._fastButtonsVisible ? BUTTON_WIDTH : 0) - (this._slowButtonsVisible ? BUTTON_WIDTH : 0);
				int originalLeft = this.Left;
				this._fastButtonsVisible = false;
				this._slowButtonsVisible = false;
				this._showButtons = value;
				
				this.Width = originalWidth;
				this.Left = originalLeft;
				
				this._textBox.Width = originalWidth;
				this._textBox.Left = 0;

				if (this._showButtons.Equals(ShowButtons.Both))
				{
					this.Width = this.Width + 40;
					this._fastButtonsVisible = true;
					this._fastUpButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._fastUpButton.Bounds.Top);
					this._fastDownButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._fastDownButton.Bounds.Top);
					this._slowButtonsVisible = true;
					this._slowUpButton.Bounds.Location = new Point(this.Width - 40, this._slowUpButton.Bounds.Top);
					this._slowDownButton.Bounds.Location = new Point(this.Width - 40, this._slowDownButton.Bounds.Top);
					this._textBox.Width = this._textBox.Width - 80;
					this._textBox.Left = this._textBox.Left + 40;
				}
				else if (this._showButtons.Equals(ShowButtons.LargeInc))
				{
					this.Width = this.Width + BUTTON_WIDTH;
					this._fastButtonsVisible = true;
					this._fastUpButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._fastUpButton.Bounds.Top);
					this._fastDownButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._fastDownButton.Bounds.Top);
					this._slowButtonsVisible = false;
					this._textBox.Width = this._textBox.Width - 40;
					this._textBox.Left = this._textBox.Left + BUTTON_WIDTH;
					this.Invalidate();
				}
				else if (this._showButtons.Equals(ShowButtons.SmallInc))
				{
					this.Width = this.Width + BUTTON_WIDTH;
					this._fastButtonsVisible = false;
					this._slowButtonsVisible = true;
					this._slowUpButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._slowUpButton.Bounds.Top);
					this._slowDownButton.Bounds.Location = new Point(this.Width - BUTTON_WIDTH, this._slowDownButton.Bounds.Top);
					this._textBox.Width = this._textBox.Width - 40;
					this._textBox.Left = this._textBox.Left + BUTTON_WIDTH;
					this.Invalidate();
				}
			}
		}

        public int SelectionStart
        {
            get { return this._textBox.SelectionStart; }
            set { this._textBox.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return this._textBox.SelectionLength; }
            set { this._textBox.SelectionLength = value; }
        }

	    public override ContextMenu ContextMenu
	    {
	        get { return base.ContextMenu; }
	        set
	        {
                this._textBox.ContextMenu = value;
	            base.ContextMenu = value;
	        }
	    }

        public override bool Focused
        {
            get
            {
                return _textBox.Focused;
            }
        }

        public int PreferredValueComponentLeftEdge
		{
			get
			{
				if (this._showButtons.Equals(ShowButtons.Both))
				{
					return 40;
				}
				else if (this._showButtons.Equals(ShowButtons.LargeInc) || 
					this._showButtons.Equals(ShowButtons.SmallInc))
				{
					return BUTTON_WIDTH;
				}
				else
				{
					return 0;
				}
			}
		}
		#endregion

		#region Public methods...
        public void SelectAll()
        {
            this._textBox.SelectAll();
        }

        public void Undo()
        {
            this._textBox.Undo();
            this._textBox.ClearUndo();
        }

        public void Focus()
        {
            this._textBox.Focus();
        }
        #endregion

		#region Paint methods...
		private void DrawRaisedButtonBorder(Graphics graphics, UpDownButton button)
		{
			Rectangle thickerBoundingRectangle = new Rectangle(button.Bounds.Location,
			                                                   new Size(button.Bounds.Width + 1,
			                                                            button.Bounds.Height));
			ControlPaint.DrawBorder3D(graphics, thickerBoundingRectangle, Border3DStyle.Raised);
		}

		private void DrawFlatButtonBorder(Graphics graphics, UpDownButton button)
		{
			Pen boundingRectPen = new Pen(SystemColors.ControlDark);

			graphics.DrawRectangle(boundingRectPen, button.Bounds);

			boundingRectPen.Dispose();
		}

		private void DrawClickedBorder(Graphics graphics, UpDownButton button)
		{
			Pen boundingRectPen = new Pen(SystemColors.ControlDarkDark);

			graphics.DrawRectangle(boundingRectPen, button.Bounds);

			boundingRectPen.Dispose();
		}

		private void DrawButtonBorders(Graphics graphics)
		{
			if (this._slowButtonsVisible)
			{
				DrawFlatButtonBorder(graphics, this._slowDownButton);
				DrawFlatButtonBorder(graphics, this._slowUpButton);
			}

			if (this._fastButtonsVisible)
			{
				DrawFlatButtonBorder(graphics, this._fastUpButton);
				DrawFlatButtonBorder(graphics, this._fastDownButton);
			}

            if (this._slowUpButton.IsMouseOver && _slowButtonsVisible)
			{
                DrawRaisedButtonBorder(graphics, this._slowUpButton);
			}
			else if (this._slowDownButton.IsMouseOver && _slowButtonsVisible)
			{
                DrawRaisedButtonBorder(graphics, this._slowDownButton);
			}
			else if (this._fastUpButton.IsMouseOver && _fastButtonsVisible)
			{
                DrawRaisedButtonBorder(graphics, this._fastUpButton);
			}
			else if (this._fastDownButton.IsMouseOver && _fastButtonsVisible)
			{
                DrawRaisedButtonBorder(graphics, this._fastDownButton);
			}
		}

        private void DrawClickedBorders(Graphics graphics)
		{
            if (this._slowUpButton.IsClicked && _slowButtonsVisible)
			{
                DrawClickedBorder(graphics, this._slowUpButton);
			}
            else if (this._slowDownButton.IsClicked && _slowButtonsVisible)
			{
                DrawClickedBorder(graphics, this._slowDownButton);
			}
            else if (this._fastUpButton.IsClicked && _fastButtonsVisible)
			{
                DrawClickedBorder(graphics, this._fastUpButton);
			}
            else if (this._fastDownButton.IsClicked && _fastButtonsVisible)
			{
                DrawClickedBorder(graphics, this._fastDownButton);
			}
		}

		private void DrawButtonImages(Graphics graphics)
		{
			if (this.ShowUpDownButtons.Equals(ShowButtons.None))
				return;

			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			Brush fillBrush = _buttonsEnabled ? Brushes.Black : Brushes.Gray;

			if (this._slowButtonsVisible)
			{
                PointF[] upTriangle = {new PointF(_slowUpButton.Bounds.Width / 2 + _slowUpButton.Bounds.Left + 1, _slowUpButton.Bounds.Top + 2),
                                       new PointF((_slowUpButton.Bounds.Width / 2) - 5 + _slowUpButton.Bounds.Left + 1, _slowUpButton.Bounds.Bottom - 3),
					                   new PointF((_slowUpButton.Bounds.Width / 2) + 5 + _slowUpButton.Bounds.Left + 1, _slowUpButton.Bounds.Bottom - 3)};

				graphics.DrawPolygon(new Pen(fillBrush), upTriangle);

                PointF[] downTriangle = {new PointF((_slowDownButton.Bounds.Width / 2) - 5 + _slowDownButton.Bounds.Left + 1, _slowDownButton.Bounds.Top + 3),
						          		new PointF((_slowDownButton.Bounds.Width / 2) + 5 + _slowDownButton.Bounds.Left + 1, _slowDownButton.Bounds.Top + 3),
					                    new PointF(_slowDownButton.Bounds.Width / 2 + _slowDownButton.Bounds.Left + 1, _slowDownButton.Bounds.Bottom - 2)};

				graphics.DrawPolygon(new Pen(fillBrush), downTriangle);
			}

			if (this._fastButtonsVisible)
			{
                PointF[] upTriangle = {new PointF(_fastUpButton.Bounds.Width / 2 + _fastUpButton.Bounds.Left + 1, _fastUpButton.Bounds.Top + 2),
                                       new PointF((_fastUpButton.Bounds.Width / 2) - 5 + _fastUpButton.Bounds.Left + 1, _fastUpButton.Bounds.Bottom - 3),
					                   new PointF((_fastUpButton.Bounds.Width / 2) + 5 + _fastUpButton.Bounds.Left + 1, _fastUpButton.Bounds.Bottom - 3)};

				graphics.FillPolygon(fillBrush, upTriangle);

                PointF[] downTriangle = {new PointF((_fastDownButton.Bounds.Width / 2) - 5 + _fastDownButton.Bounds.Left + 1, _fastDownButton.Bounds.Top + 3),
						          		new PointF((_fastDownButton.Bounds.Width / 2) + 5 + _fastDownButton.Bounds.Left + 1, _fastDownButton.Bounds.Top + 3),
					                    new PointF(_fastDownButton.Bounds.Width / 2 + _fastDownButton.Bounds.Left + 1, _fastDownButton.Bounds.Bottom - 2)};

				graphics.FillPolygon(fillBrush, downTriangle);
			}
		}
		#endregion

		#region Super events...
		protected override void OnPaint(PaintEventArgs e)
        {
			if (!this._showButtons.Equals(ShowButtons.None))
			{
				DrawButtonBorders(e.Graphics);
                DrawClickedBorders(e.Graphics);
				DrawButtonImages(e.Graphics);
			}
			
			base.OnPaint(e);
        }


        protected override void OnMouseHover(EventArgs e)
        {
            if (this._buttonsEnabled)
            {
                if (_fastUpButton.IsMouseOver || _fastDownButton.IsMouseOver)
                {
                    _toolTip.SetToolTip(this, "Change value by " + FastUpdateIncrement.ToString() + "%.");
                    base.OnMouseHover(e);
                }
                else if (_slowUpButton.IsMouseOver || _slowDownButton.IsMouseOver)
                {
                    _toolTip.SetToolTip(this, "Change value by " + SlowUpdateIncrement.ToString() + "%.");
                    base.OnMouseHover(e);
                }
                else
                {
                    base.OnMouseHover(e);
                }
            }
            else
            {
                base.OnMouseHover(e);
            }
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this._buttonsEnabled)
            {
			    if (this._fastButtonsVisible)
			    {
                    this._fastUpButton.IsMouseOver = false;
                    this._fastDownButton.IsMouseOver = false;

                    this._fastUpButton.IsMouseOver = this._fastUpButton.Bounds.Contains(e.X, e.Y);
                    this._fastDownButton.IsMouseOver = this._fastDownButton.Bounds.Contains(e.X, e.Y);
			    }
			
			    if (this._slowButtonsVisible)
			    {
                    this._slowUpButton.IsMouseOver = false;
                    this._slowDownButton.IsMouseOver = false;

                    this._slowUpButton.IsMouseOver = this._slowUpButton.Bounds.Contains(e.X, e.Y);
                    this._slowDownButton.IsMouseOver = this._slowDownButton.Bounds.Contains(e.X, e.Y);
			    }

			    this.Invalidate();
            }

            base.OnMouseMove(e);
        }


        protected override void OnMouseLeave(EventArgs e)
        {
            if (this._buttonsEnabled)
            {
			    if (this._fastButtonsVisible)
			    {
                    this._fastUpButton.IsMouseOver = false;
                    this._fastDownButton.IsMouseOver = false;
                    this._fastUpButton.IsClicked = false;
                    this._fastDownButton.IsClicked = false;
			    }
			
			    if (this._slowButtonsVisible)
			    {
                    this._slowUpButton.IsMouseOver = false;
                    this._slowDownButton.IsMouseOver = false;
                    this._slowUpButton.IsClicked = false;
                    this._slowDownButton.IsClicked = false;
			    }

                this.Invalidate();
            }

            base.OnMouseLeave(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this._buttonsEnabled)
            {
			    if (this._fastButtonsVisible)
			    {
				    this._fastUpButton.IsClicked = this._fastUpButton.Bounds.Contains(e.X, e.Y);
				    this._fastDownButton.IsClicked = this._fastDownButton.Bounds.Contains(e.X, e.Y);
			    }

			    if (this._slowButtonsVisible)
			    {
				    this._slowUpButton.IsClicked = this._slowUpButton.Bounds.Contains(e.X, e.Y);
				    this._slowDownButton.IsClicked = this._slowDownButton.Bounds.Contains(e.X, e.Y);
			    }

			    this.Invalidate();

                if (this._slowUpButton.IsClicked)
                {
					this.OnButtonClick(new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.FineUp));
                } 
			    else if (this._slowDownButton.IsClicked)
			    {
					this.OnButtonClick(new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.FineDown));
			    }
			    else if (this._fastUpButton.IsClicked)
			    {
					this.OnButtonClick(new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.CoarseUp));
			    }
			    else if (this._fastDownButton.IsClicked)
			    {
			    	this.OnButtonClick(new SpinEditButtonClickEventArgs(SpinEditButtonClickEventArgs.SpinEditButtons.CoarseDown));
			    }
            }

            base.OnMouseDown(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this._buttonsEnabled)
            {
			    if (this._fastButtonsVisible)
			    {
                    this._fastUpButton.IsClicked = false;
                    this._fastDownButton.IsClicked = false;
			    }
			
			    if (this._slowButtonsVisible)
			    {
                    this._slowUpButton.IsClicked = false;
                    this._slowDownButton.IsClicked = false;
			    }

                this.Invalidate();
            }

            base.OnMouseUp(e);
        }


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.Height = _textBox.Height;
		}


		protected void OnButtonClick(SpinEditButtonClickEventArgs e)
		{
			if (this.ButtonClick != null)
			{
				this.ButtonClick(this, e);
			}
		}

        public event KeyPressEventHandler KeyPress
        {
            add { this._textBox.KeyPress += value; }
            remove { this._textBox.KeyPress -= value; }
        }

        public event KeyEventHandler KeyDown
        {
            add { this._textBox.KeyDown += value; }
            remove { this._textBox.KeyDown -= value; }
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
        }
		#endregion

        #region Control event handlers...
        void _textBox_TextChanged(object sender, EventArgs args)
		{
			this.OnTextChanged(args);
		}

        private void _textBox_Resize(object sender, EventArgs e)
        {
            this._slowUpButton.Bounds = new Rectangle(
                this._slowUpButton.Bounds.X,
                0,
                this._slowUpButton.Bounds.Width,
				this._textBox.Height / 2);

            this._fastUpButton.Bounds = new Rectangle(
                this._fastUpButton.Bounds.X,
                0,
                this._fastUpButton.Bounds.Width,
                this._textBox.Height / 2);

            this._slowDownButton.Bounds = new Rectangle(
                this._slowDownButton.Bounds.X,
                this.GetDownButtonTop(),
                this._slowDownButton.Bounds.Width,
                this._textBox.Height / 2);

            this._fastDownButton.Bounds = new Rectangle(
                this._fastDownButton.Bounds.X,
                this.GetDownButtonTop(),
                this._fastDownButton.Bounds.Width,
				this._textBox.Height / 2);
        }
        #endregion
    }

	public class SpinEditButtonClickEventArgs
	{
		private SpinEditButtons _buttonClicked;

		public SpinEditButtonClickEventArgs(SpinEditButtons buttonClicked)
		{
			this._buttonClicked = buttonClicked;
		}

		public SpinEditButtons ButtonClicked
		{
			get
			{
				return this._buttonClicked;
			}
		}

		public enum SpinEditButtons
		{CoarseUp = 0, CoarseDown = 1, FineUp = 2, FineDown = 3};
	}
}

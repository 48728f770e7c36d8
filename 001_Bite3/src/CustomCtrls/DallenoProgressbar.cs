/*
 * Draws a simple horizontal progress bar as a custom control. OnPaint fills the client area with
 * the back colour, then fills a left-aligned part proportional to the value within the min/max
 * range with the fore colour, and draws a black border. The property setters keep Min strictly
 * below Max and reject values outside the range. Setting a valid value invalidates the control so
 * it repaints. The colour setters rebuild the cached brushes that OnPaint uses.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomCtrls
{
    /// <summary>
    /// Summary description for DallenoProgressbar.
    /// </summary>
    public class DallenoProgressBar : System.Windows.Forms.Control
    {
        #region FORM RESIZE

        protected override void OnResize(EventArgs e)
        {
            Rectangle cr = this.ClientRectangle;
            Rectangle r = new Rectangle(cr.X, cr.Y, cr.Width, cr.Height);
            base.OnResize (e);
        }

        #endregion

        #region GLOBAL VARIABLES

        /// <summary>
        /// Current value, kept within [m_Min, m_Max] by the zzpValue setter.
        /// </summary>
        private int m_Value = 0;
        private int m_Min = 0;
        private int m_Max = 100;
        private Pen m_Pen = new System.Drawing.Pen(System.Drawing.Color.Black);
        private Brush m_BrushBackColor;
        private Brush m_BrushForeColor;
        private Point stringlocation;

        #endregion

        #region CONSTRUCTORS AND DESTRUCTORS

        public DallenoProgressBar()
        {
            InitializeComponent();
            this.Size = new Size(42, 16);
            m_BrushBackColor = new SolidBrush(this.BackColor);
            m_BrushForeColor = new SolidBrush(this.ForeColor);
        }
        #endregion

        #region DATA MAMBERS PROPERIES

        /// <summary>
        /// Out-of-range assignments are ignored and keep the previous value. For example, with the
        /// default range 0 to 100, setting 150 leaves the bar unchanged.
        /// </summary>
        public int zzpValue
        {
            get
            {
                return m_Value;
            }
            set
            {
                if(value >= m_Min && value <= m_Max)
                {
                    this.m_Value = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Rejects a maximum that is not above the minimum, so m_Max - m_Min is always positive and
        /// OnPaint never divides by zero. Changing a bound does not trigger a repaint.
        /// </summary>
        public int zzpMax
        {
            get
            {
                return m_Max;
            }
            set
            {
                if(value > m_Min)
                    m_Max = value;
            }
        }
        /// <summary>
        /// Mirror of zzpMax: only values below the current maximum are accepted.
        /// </summary>
        public int zzpMin
        {
            get
            {
                return m_Min;
            }
            set
            {
                if(value < m_Max)
                    m_Min = value;
            }
        }

        /// <summary>
        /// Rebuilds the cached brush so the next paint uses the new colour.
        /// </summary>
        public override Color BackColor
        {
            get
            {
				return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                m_BrushBackColor = new SolidBrush(value);
            }
        }
        
        public override Color ForeColor
        {
            get
            {
				return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                m_BrushForeColor = new SolidBrush(this.ForeColor);
            }
        }
        #endregion

        #region DISPOSE METHOD

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region ONPAINT METHOD

        protected override void OnPaint(PaintEventArgs pe)
        {
            Rectangle cr = this.ClientRectangle;
            stringlocation = new Point(cr.X, cr.Height / 3);
            int iSegmentWidth = cr.Width / 7;
            int iSegmentHeight = cr.Height / 3;
            Rectangle r = new Rectangle(cr.X , cr.Y , cr.Width , cr.Height);
            pe.Graphics.FillRectangle(m_BrushBackColor, r);

            // Fill width is the value's fraction of the range applied to the client width, with
            // the multiplication done before the integer division. For example, width 42, range 0
            // to 100 and value 50 give 42 * 50 / 100 = 21 pixels.
            int value = r.X + r.Width * (m_Value - m_Min) / (m_Max - m_Min);
            Rectangle rectTemp = new Rectangle(r.X, r.Y, value, r.Height);
            pe.Graphics.FillRectangle(m_BrushForeColor, rectTemp);
			
			// Draw Border
            pe.Graphics.DrawLine(m_Pen, r.X, r.Y, r.Right, r.Y);
            pe.Graphics.DrawLine(m_Pen, r.X, r.Y, r.X, r.Bottom);
            // The right and bottom edges are drawn at Right - 1 and Bottom - 1 so they fall inside
            // the client area.
            pe.Graphics.DrawLine(m_Pen, r.Right - 1, r.Bottom -1, r.Right -1, r.Y);
            pe.Graphics.DrawLine(m_Pen, r.Right - 1, r.Bottom -1, r.X, r.Bottom - 1);

            base.OnPaint(pe);
        }

		#endregion

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container ();
		}
	}
}

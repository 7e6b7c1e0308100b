/*
 * A Windows Forms control that lets the user pick a sub-range of a total time by dragging either
 * end of a horizontal bar. Layout places the bar between two time labels, and painting maps times
 * to pixel columns inside it. During a paint, subscribers to PaintTicks may call PaintTick to draw
 * tick marks. The mouse handlers share a drag-mode state: a press near an end arms a drag, moving
 * a few pixels starts it and raises scroll events, and release raises a change event. The MinTime
 * and MaxTime setters clamp their values and keep min no greater than max.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TimeDoctorII {
  public class DurationSlider : System.Windows.Forms.UserControl {
    private const int SliderHeight = 25;
    private const int SliderMargin = 5;
    private const int RulerHeight = 15;
    /// <summary>
    /// Pixel distance from a range end within which a press grabs that end.
    /// </summary>
    private const int DragLimit = 5;
    /// <summary>
    /// Pixels the pointer must move from the grab point before an armed drag becomes a real drag.
    /// </summary>
    private const int DragDelta = 3;
    private double m_ttl_time;
    private double m_min_time;
    private double m_max_time;
    private int m_left;
    private int m_width;
    /// <summary>
    /// Drag state: 0 idle, 1 min armed, 2 dragging min, 3 max armed, 4 dragging max.
    /// </summary>
    private int m_drag_mode;
    /// <summary>
    /// Offset between the press and the grabbed end's pixel, kept so the end does not jump to the
    /// pointer.
    /// </summary>
    private int m_drag_dx;
    /// <summary>
    /// Time of the grabbed end at press, restored while the pointer is outside the bar.
    /// </summary>
    private double m_drag_org;
    /// <summary>
    /// Set only while PaintTicks subscribers run, for PaintTick to draw with.
    /// </summary>
    private Graphics m_g;
    /// <summary>
    /// One flag per pixel column of the bar; true means no tick has been drawn there yet in this
    /// paint.
    /// </summary>
    private bool[] m_ticks;
    /// <summary>
    /// Time span of the repainted area, widened by one pixel on each side, for PaintTicks
    /// subscribers.
    /// </summary>
    private double m_clip_min;
    private double m_clip_max;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public DurationSlider() {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
      m_ttl_time = 10.0;
      m_min_time = 1.0;
      m_max_time = 9.0;
      AdjustLayout();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }


    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(24, 40);
      this.label1.TabIndex = 0;
      this.label1.Text = "0s";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // label2
      // 
      this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
      this.label2.Location = new System.Drawing.Point(464, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(48, 40);
      this.label2.TabIndex = 1;
      this.label2.Text = "label2";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // DurationSlider
      // 
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Name = "DurationSlider";
      this.Size = new System.Drawing.Size(512, 40);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DurationSlider_MouseUp);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.DurationSlider_Paint);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.DurationSlider_MouseMove);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DurationSlider_MouseDown);
      this.Layout += new System.Windows.Forms.LayoutEventHandler(this.DurationSlider_Layout);
      this.ResumeLayout(false);
    }
    #endregion


    // calculate layouts of time labels
    private void AdjustLayout() {
      this.label1.Text = "0s";
      this.label2.Text = Times.Time2String(m_ttl_time, m_ttl_time);
      this.label1.Location = Point.Empty;
      this.label1.Size = new Size(this.label1.PreferredWidth, this.Height);
      this.label2.Location = new Point(this.Width - this.label2.PreferredWidth, 0);
      this.label2.Size = new Size(this.label2.PreferredWidth, this.Height);

      // Every time-to-pixel conversion divides by m_ttl_time, so a non-positive total becomes 1
      // before min and max are clamped into it.
      if(m_ttl_time <= 0)
        m_ttl_time = 1;
      m_min_time = Math.Max(0, Math.Min(m_ttl_time, m_min_time));
      m_max_time = Math.Max(0, Math.Min(m_ttl_time, m_max_time));

      // The bar occupies the gap between the labels; with width 512 and label widths 24 and 48,
      // m_left is 24 and m_width is 440.
      m_left = this.label1.Right;
      m_width = this.label2.Left - m_left;
      
      this.Invalidate();
    }

    /// <summary>
    /// Height is forced to SliderHeight whatever the designer or parent asks.
    /// </summary>
    private void DurationSlider_Layout(object sender, System.Windows.Forms.LayoutEventArgs e) {
      // Only allow one fixed-height.
      this.Height = DurationSlider.SliderHeight;
      AdjustLayout();
    }

    private void DurationSlider_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
      int i, min, max;
      double tmp;
      
      // Dragging can leave the ends in either order, so they are put back in order before drawing.
      if(m_min_time > m_max_time) {
        tmp = m_min_time;
        m_min_time = m_max_time;
        m_max_time = tmp;
      }

      // Calculate start X and end X.
      min = (int)(m_width * m_min_time / m_ttl_time);
      max = (int)(m_width * m_max_time / m_ttl_time);

      // Draw limits.
      Graphics g = e.Graphics;
      Rectangle clip = e.ClipRectangle;
      // Gray left of min, white between, gray right of max, in a band 25-10-1=14 pixels high;
      // width 440 with times 1 and 9 of 10 gives pixels 44 and 396.
      g.FillRectangle(Brushes.LightGray, m_left,
                      DurationSlider.SliderMargin, min, 
                      DurationSlider.SliderHeight - 2 * DurationSlider.SliderMargin - 1);
      g.FillRectangle(Brushes.White, m_left + min, 
                      DurationSlider.SliderMargin, max - min, 
                      DurationSlider.SliderHeight - 2 * DurationSlider.SliderMargin - 1);
      g.FillRectangle(Brushes.LightGray, m_left + max, 
                      DurationSlider.SliderMargin, m_width - max, 
                      DurationSlider.SliderHeight - 2 * DurationSlider.SliderMargin - 1);
      g.DrawRectangle(Pens.Black, m_left, DurationSlider.SliderMargin, 
                      m_width - 1, 
                      DurationSlider.SliderHeight - 2 * DurationSlider.SliderMargin - 1);

      // Draw ruler.
      if(null != PaintTicks) {
        // Init variables.
        m_g = g;
        // m_width+1 entries so a length equal to TtlTime maps to the valid index m_width.
        m_ticks = new bool[m_width + 1];
        for(i = 0; i < m_width + 1; i ++) {
          m_ticks[i] = true;
        }
        // Subscribers can read ClipMin and ClipMax to skip ticks outside the repainted area.
        m_clip_min = (clip.Left - 1 - m_left) * m_ttl_time / m_width;
        m_clip_max = (clip.Right + 1 - m_left) * m_ttl_time / m_width;

        // Call event handler.
        OnPaintTicks();

        // Clear temporary variables.
        m_g = null;
      }

      // Draw current range.
      Pen pen = new Pen(Color.Red, 2);
      // The red frame is kept inside columns 1..m_width-1 and at least one pixel wide; min=max=0
      // gives min 1 and max 2, so it stays visible.
      min = Math.Max(1, Math.Min(max - 1, min));
      max = Math.Max(min + 1, Math.Min(m_width - 1, max));
      g.DrawRectangle(pen, m_left + min, 1, max - min, 
                      DurationSlider.SliderHeight - 2);
      pen.Dispose();
    }

    /// <summary>
    /// Usable only from a PaintTicks handler, since m_g and m_ticks are prepared in Paint; repeated
    /// calls on one column draw once.
    /// </summary>
    public void PaintTick(double length) {
      int pos = (int)(m_width * length / m_ttl_time);
      if(m_ticks[pos]) {
        m_ticks[pos] = false;
        m_g.DrawLine(Pens.DarkBlue, m_left + pos, 
                     DurationSlider.SliderMargin, 
                     m_left + pos, DurationSlider.SliderHeight - 
                     DurationSlider.SliderMargin - 1);
      }
    }

    /// <summary>
    /// Presses outside the bar are ignored; when both ends are within DragLimit, the min end wins
    /// because it is tested first.
    /// </summary>
    private void DurationSlider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      int x = e.X - m_left;
      int min = (int)(m_width * m_min_time / m_ttl_time);
      int max = (int)(m_width * m_max_time / m_ttl_time);

      // Determine the selected limit.
      if(x < 0 || x >= m_width)
       return;
      else if(Math.Abs(x - min) < DurationSlider.DragLimit) {
        this.m_drag_mode = 1;
        this.m_drag_dx = x - min;
        this.m_drag_org = m_min_time;
      } else if(Math.Abs(x - max) < DurationSlider.DragLimit) {
        this.m_drag_mode = 3;
        this.m_drag_dx = x - max;
        this.m_drag_org = m_max_time;
      }
    }
    
    /// <summary>
    /// When idle, only the cursor changes, to hint that an end can be grabbed.
    /// </summary>
    private void DurationSlider_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      int x = e.X - m_left;
      int min = (int)(m_width * m_min_time / m_ttl_time);
      int max = (int)(m_width * m_max_time / m_ttl_time);

      // Determine the mouse cursor and move direction.
      if(m_drag_mode == 0) {
        if(x < 0 || x >= m_width)
          this.Cursor = Cursors.Default;
        else if(Math.Abs(x - min) < DurationSlider.DragLimit ||
                Math.Abs(x - max) < DurationSlider.DragLimit)
          this.Cursor = Cursors.SizeWE;
        else this.Cursor = Cursors.Default;
      }
      else {
        // An armed press turns into a drag once the pointer moves DragDelta pixels from the grab
        // point.
        if(m_drag_mode == 1 && Math.Abs(x - min - m_drag_dx) >= DurationSlider.DragDelta) {
          m_drag_mode = 2;
          this.Cursor = Cursors.SizeWE;
        }
        else if(m_drag_mode == 3 && Math.Abs(x - max - m_drag_dx) >= DurationSlider.DragDelta) {
          m_drag_mode = 4;
          this.Cursor = Cursors.SizeWE;
        }

        // Update time limits and fire events.
        if(m_drag_mode == 2) {
          // Leaving the bar reverts the end to its value at press; otherwise min is clamped to [0,
          // m_max_time], e.g. x=100, dx=2, width 440, total 10 gives about 2.227.
          if(x < 0 || x >= m_width)
            m_min_time = m_drag_org;
          else m_min_time = Math.Max(0, 
            Math.Min(m_max_time, (x - m_drag_dx) * 1.0 / m_width * m_ttl_time));
          Invalidate();
          OnMinScroll();
        }
        else if(m_drag_mode == 4) {
          // The max end is clamped to [m_min_time, m_ttl_time] in the same way.
          if(x < 0 || x >= m_width)
            m_max_time = m_drag_org;
          else m_max_time = Math.Max(m_min_time, Math.Min(m_ttl_time, 
            (x - m_drag_dx) * 1.0 / m_width * m_ttl_time));
          Invalidate();
          OnMaxScroll();
        }
      }
    }

    /// <summary>
    /// Only a real drag (mode 2 or 4) raises a change event; an armed but unmoved press just
    /// returns to idle.
    /// </summary>
    private void DurationSlider_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
      if(m_drag_mode > 0) {
        this.Cursor = Cursors.Default;
        this.Invalidate();
        if(m_drag_mode == 2) {
          m_drag_mode = 0;
          OnMinChange();
        }
        else if(m_drag_mode == 4) {
          m_drag_mode = 0;
          OnMaxChange();
        }
        else m_drag_mode = 0;
      }
    }

    public event System.EventHandler MinChange;
    public event System.EventHandler MaxChange;
    public event System.EventHandler MinScroll;
    public event System.EventHandler MaxScroll;
    public event System.EventHandler PaintTicks;

    /// <summary>
    /// Each On method raises its event only when there are subscribers.
    /// </summary>
    protected virtual void OnMinChange() {
      EventArgs e = new EventArgs();
      if(null != MinChange)
        MinChange(this, e);
    }

    protected virtual void OnMaxChange() {
      EventArgs e = new EventArgs();
      if(null != MaxChange)
        MaxChange(this, e);
    }

    protected virtual void OnMinScroll() {
      EventArgs e = new EventArgs();
      if(null != MinScroll)
        MinScroll(this, e);
    }

    protected virtual void OnMaxScroll() {
      EventArgs e = new EventArgs();
      if(null != MaxScroll)
        MaxScroll(this, e);
    }

    protected virtual void OnPaintTicks() {
      EventArgs e = new EventArgs();
      if(null != PaintTicks)
        PaintTicks(this, e);
    }

    // Total time of duration
    public double TtlTime {
      get {
        return this.m_ttl_time;
      }
      // AdjustLayout clamps min and max into the new total but raises no change events.
      set {
        m_ttl_time = value;
        this.AdjustLayout();
      }
    }

    // Minimum time of duration
    public double MinTime {
      get {
        return this.m_min_time;
      }
      // A change event fires only when clamping alters the stored value, not for a plain set; with
      // total 10 and max 9, setting min 12 gives min 10 (MinChange) and max 10 (MaxChange).
      set {
        this.m_min_time = value;
        double new_value = Math.Max(0, Math.Min(m_ttl_time, m_min_time));
        if(new_value != m_min_time) {
          this.m_min_time = new_value;
          this.OnMinChange();
        }
        if(m_min_time > m_max_time) {
          m_max_time = m_min_time;
          this.OnMaxChange();
        }
        this.AdjustLayout();
      }
    }

    // Maximum time of duration
    public double MaxTime {
      get {
        return this.m_max_time;
      }
      // Mirrors MinTime: the value is clamped into [0, TtlTime], and min is pulled down if it
      // exceeds the new max.
      set {
        this.m_max_time = value;
        double new_value = Math.Max(0, Math.Min(m_ttl_time, m_max_time));
        if(new_value != m_max_time) {
          this.m_max_time = new_value;
          this.OnMaxChange();
        }
        if(m_min_time > m_max_time) {
          m_min_time = m_max_time;
          this.OnMinChange();
        }
        this.AdjustLayout();
      }
    }

    // Whether dragging the MinTime or MaxTime
    public bool IsDragging {
      // Armed modes 1 and 3 do not count until the pointer moves DragDelta pixels.
      get {
        return m_drag_mode == 2 || m_drag_mode == 4;
      }
    }

    // Minimum clip time of right now
    public double ClipMin {
      // Updated only on paints that have PaintTicks subscribers; read from a PaintTicks handler.
      get {
        return m_clip_min;
      }
    }

    // Maximum clip time of right now
    public double ClipMax {
      get {
        return m_clip_max;
      }
    }
  }
}

// Stand-in for the vendor's Obnevio.UI layout panels: FlowPanel stacks its children, and
// FlowPanelWithLabels lays out label/value rows in two columns.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obnevio.UI
{
    /// <summary>
    /// Stacks its children one after the other (top to bottom, or left to right), each with its
    /// margins, and optionally sizes them to the panel's width.
    /// </summary>
    public class FlowPanel : Panel
    {
        [Flags]
        public enum AutoResize
        {
            None = 0,
            /// <summary>Widen children narrower than the panel.</summary>
            Enlarge = 0x1,
            /// <summary>Narrow children wider than the panel.</summary>
            Shrink = 0x2,
            /// <summary>Hidden children take no room.</summary>
            IgnoreHidden = 0x4,
        }

        private bool arrangeByTabOrder;
        private Orientation orientation = Orientation.Vertical;
        private AutoResize resizeControlsToFitHorizontally;

        /// <summary>
        /// True orders the children by TabIndex; false keeps the order of the Controls collection.
        /// </summary>
        [DefaultValue(false)]
        public bool ArrangeByTabOrder
        {
            get { return this.arrangeByTabOrder; }
            set
            {
                this.arrangeByTabOrder = value;
                this.PerformLayout();
            }
        }

        [DefaultValue(Orientation.Vertical)]
        public Orientation Orientation
        {
            get { return this.orientation; }
            set
            {
                this.orientation = value;
                this.PerformLayout();
            }
        }

        /// <summary>
        /// How the children are sized to the panel's width (vertical orientation only).
        /// </summary>
        [DefaultValue(AutoResize.None)]
        public AutoResize ResizeControlsToFitHorizontally
        {
            get { return this.resizeControlsToFitHorizontally; }
            set
            {
                this.resizeControlsToFitHorizontally = value;
                this.PerformLayout();
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // A hidden panel reports all its children hidden, so it waits until it is shown.
            bool ignoreHidden = (this.resizeControlsToFitHorizontally & AutoResize.IgnoreHidden) != 0;
            if (ignoreHidden && !this.Visible)
                return;

            List<Control> children = new List<Control>();
            foreach (Control child in this.Controls)
            {
                if (!ignoreHidden || child.Visible)
                    children.Add(child);
            }
            if (this.arrangeByTabOrder)
            {
                // A stable sort by TabIndex, so equal indexes keep the collection order.
                List<Control> unsorted = new List<Control>(children);
                children.Sort((a, b) => a.TabIndex != b.TabIndex ? a.TabIndex.CompareTo(b.TabIndex) : unsorted.IndexOf(a).CompareTo(unsorted.IndexOf(b)));
            }

            Rectangle area = this.DisplayRectangle;
            area = new Rectangle(area.Left + this.Padding.Left, area.Top + this.Padding.Top,
                area.Width - this.Padding.Horizontal, area.Height - this.Padding.Vertical);
            int position = this.orientation == Orientation.Vertical ? area.Top : area.Left;
            foreach (Control child in children)
            {
                Padding margin = child.Margin;
                if (this.orientation == Orientation.Vertical)
                {
                    int width = child.Width;
                    int fit = Math.Max(0, area.Width - margin.Horizontal);
                    if ((this.resizeControlsToFitHorizontally & AutoResize.Enlarge) != 0 && width < fit)
                        width = fit;
                    if ((this.resizeControlsToFitHorizontally & AutoResize.Shrink) != 0 && width > fit)
                        width = fit;
                    position += margin.Top;
                    child.SetBounds(area.Left + margin.Left, position, width, child.Height);
                    position += child.Height + margin.Bottom;
                }
                else
                {
                    position += margin.Left;
                    child.SetBounds(position, area.Top + margin.Top, child.Width, child.Height);
                    position += child.Width + margin.Right;
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible)
                this.PerformLayout();
        }
    }

    /// <summary>
    /// Up to three rows of a label and its value control: the labels share the left column, the
    /// values fill the rest of the width. With AutoSizeHeight the panel's height follows its rows.
    /// </summary>
    public class FlowPanelWithLabels : Panel
    {
        private const int ColumnGap = 6;
        private const int RowGap = 3;

        private readonly Label[] labels = new Label[3];
        private readonly Control[] values = new Control[3];
        private bool autoSizeHeight;
        private int minimumControlWidth;

        [DefaultValue(false)]
        public bool AutoSizeHeight
        {
            get { return this.autoSizeHeight; }
            set
            {
                this.autoSizeHeight = value;
                this.PerformLayout();
            }
        }

        /// <summary>
        /// The value column is never made narrower than this.
        /// </summary>
        [DefaultValue(0)]
        public int MinimumControlWidth
        {
            get { return this.minimumControlWidth; }
            set
            {
                this.minimumControlWidth = value;
                this.PerformLayout();
            }
        }

        public Label Label1
        {
            get { return this.labels[0]; }
            set { this.SetRow(this.labels, 0, value); }
        }

        public Label Label2
        {
            get { return this.labels[1]; }
            set { this.SetRow(this.labels, 1, value); }
        }

        public Label Label3
        {
            get { return this.labels[2]; }
            set { this.SetRow(this.labels, 2, value); }
        }

        public Control Control1
        {
            get { return this.values[0]; }
            set { this.SetRow(this.values, 0, value); }
        }

        public Control Control2
        {
            get { return this.values[1]; }
            set { this.SetRow(this.values, 1, value); }
        }

        public Control Control3
        {
            get { return this.values[2]; }
            set { this.SetRow(this.values, 2, value); }
        }

        private void SetRow<T>(T[] row, int index, T control) where T : Control
        {
            row[index] = control;
            this.PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Rectangle area = this.DisplayRectangle;
            int left = area.Left + this.Padding.Left;
            int labelWidth = 0;
            foreach (Label label in this.labels)
            {
                if (label != null)
                    labelWidth = Math.Max(labelWidth, label.AutoSize ? label.PreferredWidth : label.Width);
            }
            int valueLeft = labelWidth > 0 ? left + labelWidth + ColumnGap : left;
            int valueWidth = Math.Max(this.minimumControlWidth, area.Right - this.Padding.Right - valueLeft);

            int top = area.Top + this.Padding.Top;
            for (int i = 0; i < 3; i++)
            {
                Label label = this.labels[i];
                Control value = this.values[i];
                if (label == null && value == null)
                    continue;
                int height = Math.Max(label == null ? 0 : label.Height, value == null ? 0 : value.Height);
                if (label != null)
                    label.SetBounds(left, top, labelWidth, label.Height);
                if (value != null)
                    value.SetBounds(valueLeft, top, valueWidth, value.Height);
                top += height + RowGap;
            }
            if (this.autoSizeHeight)
            {
                int height = top - RowGap + this.Padding.Bottom + (this.Height - this.ClientSize.Height);
                if (height != this.Height)
                    this.Height = Math.Max(height, 0);
            }
        }
    }
}

/*
 * Builds a multi-select drop-down from a read-only text box, an arrow picture and a hidden list
 * box. Clicking the text box or the arrow toggles the list open, which grows the control downward
 * by the list's height. Choosing items writes them, quoted and joined by "; ", into the text box.
 * A message filter shared by all instances reports left-button-down and key-up messages from the
 * application's message loop. An open list closes when a click lands outside this control or a key
 * goes to a window that is not one of its child controls.
 */
using System.Windows.Forms;

namespace ElveRen.SynchronizationModule
{
    using ElveRen.Properties;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;

    public class DropDownControl : UserControl
    {
        /// <summary>
        /// A single message filter is shared by every instance and added to the application only
        /// once; each instance subscribes its own handlers to it until it is disposed.
        /// </summary>
        private static MyFilter mf;
        private System.ComponentModel.IContainer components = null;
        private TextBox innerTextBox;
        private ListBox innerListBox;
        private PictureBox pictureBox1;

        /// <summary>
        /// Passes straight through to the inner list box; the selection is later read back from its
        /// items via ToString.
        /// </summary>
        public object DataSource
        {
            get { return innerListBox.DataSource; }
            set { innerListBox.DataSource = value; }
        }

        public List<string> SelectedItems
        {
            get
            {
                return this.getSelection();
            }
        }
        /// <summary>
        /// Copies each selected item's ToString into a new list on every call, so changing the
        /// result never changes the selection; with nothing selected it returns an empty list.
        /// </summary>
        private List<string> getSelection()
        {
            List<string> result = new List<string>();
            foreach (object item in this.innerListBox.SelectedItems)
            {
                result.Add(item.ToString());
            }
            return result;
        }
        public DropDownControl()
        {
            InitializeComponent();
            this.innerListBox.Visible = false;
            // Caps the list's height at 100 px, the same cap TogglePanel applies when it computes
            // the opened height.
            this.innerListBox.MaximumSize = new Size(innerListBox.Size.Width, 100);
            this.innerListBox.BringToFront();
            this.innerTextBox.SendToBack();
            // Only the first instance creates and registers the filter; later instances reuse it
            // through the static field.
            if (mf == null)
            {
                mf = new MyFilter();
                System.Windows.Forms.Application.AddMessageFilter(mf);
            }
            // Swaps the arrow image while the pointer hovers over it.
            this.pictureBox1.MouseEnter += (object sender, System.EventArgs args) =>
            {
                pictureBox1.Image = Resources.down_highlight;
            };
            this.pictureBox1.MouseLeave += (object sender, System.EventArgs args) =>
            {
                pictureBox1.Image = Resources.down;
            };
            // MultiSimple toggles an item on each click without Ctrl, so several items can be
            // picked while the list stays open.
            this.innerListBox.SelectionMode = SelectionMode.MultiSimple;
            mf.MouseDown += this.mf_MouseDown;
            mf.KeyUp += this.mf_KeyUp;
        }

        /// <summary>
        /// Runs for every left-button-down the filter sees, in any window. The control's screen
        /// rectangle already includes the opened list, because opening grew the control, so clicks
        /// inside the list keep it open.
        /// </summary>
        private void mf_MouseDown()
        {
            if (this.innerListBox.Visible)
            {
                if (!this.RectangleToScreen(this.ClientRectangle).Contains(Cursor.Position))
                {
                    this.TogglePanel();
                }
            }
        }

        /// <summary>
        /// The target is the window handle the key-up was addressed to. A zero handle is ignored.
        /// The list closes only when the handle is neither a child control nor a deeper descendant.
        /// </summary>
        private void mf_KeyUp(System.IntPtr target)
        {
            if (!target.Equals(System.IntPtr.Zero) && this.innerListBox.Visible)
            {
                if (!this.IsTargetMine(target))
                {
                    this.TogglePanel();
                }
            }
        }

        private void TogglePanel()
        {
            // Height of the opened list, at most 100 px: every item and the border (Mono's
            // PreferredHeight counts the font's height, so the list would cut off its last item).
            // For example, a height of 95 grows a 24 px control to 119 px.
            int h = System.Math.Min(100, this.innerListBox.ItemHeight * this.innerListBox.Items.Count + this.innerListBox.Height - this.innerListBox.ClientSize.Height);
            if (this.innerListBox.Visible)
            {
                
                // Runs the resize on the thread that owns the control's handle.
                this.Invoke(new System.Action(() =>
                {
                    this.innerListBox.Visible = false;
                    // The closed height is fixed at 24 px, enough for the text box at y 3 with
                    // height 20.
                    this.Size = new Size(this.Size.Width, 24);
                }));
            }
            else
            {
                this.Invoke(new System.Action(() =>
                {
                    // Raises the control in z-order so the grown area draws over sibling controls
                    // below it.
                    this.BringToFront();
                    this.innerListBox.Height = h;
                    // Adds h to the current height instead of setting 24 + h.
                    this.Size = new Size(this.Size.Width, this.Size.Height + h);
                    this.innerListBox.Visible = true;
                }));
            }
        }

        private bool IsTargetMine(System.IntPtr target)
        {
            return this.IsTargetMine(this, target);
        }

        /// <summary>
        /// Searches depth-first through every descendant of ctl, comparing window handles. Reading
        /// Handle creates a child's handle if it doesn't exist yet.
        /// </summary>
        private bool IsTargetMine(System.Windows.Forms.Control ctl, System.IntPtr target)
        {
            foreach (System.Windows.Forms.Control c in ctl.Controls)
            {
                if (c.Handle.Equals(target))
                {
                    return true;
                }
                if (c.HasChildren)
                {
                    if (this.IsTargetMine(c, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private void innerTextBox_Click(object sender, System.EventArgs e)
        {
            this.TogglePanel();
        }

        /// <summary>
        /// Rebuilds the text from the whole selection on every change. For example, items a and b
        /// give 'a'; 'b', and no selection gives an empty text.
        /// </summary>
        private void innerListBox_SelectedValueChanged(object sender, System.EventArgs e)
        {
            this.Invoke(new System.Action(() =>
            {
                ListBox.SelectedObjectCollection selected = this.innerListBox.SelectedItems;
                StringBuilder compileString = new StringBuilder("");
                if (selected.Count > 0)
                {
                    compileString.Append('\'').Append(selected[0]).Append('\'');
                    if (selected.Count > 1)
                    {
                        for (int i = 1; i < selected.Count; i++)
                        {
                            compileString.Append("; ").Append('\'').Append(selected[i]).Append('\'');
                        }
                    }
                }
                this.innerTextBox.Text = compileString.ToString();
            }));

        }

        public void ClearSelection()
        {
            // Setting SelectedItem to null clears the list's selection.
            innerListBox.SelectedItem = null;
        }

        /// <summary>
        /// Removes this instance's handlers from the shared filter. The filter itself stays
        /// registered for the remaining instances.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                mf.MouseDown -= this.mf_MouseDown;
                mf.KeyUp -= this.mf_KeyUp;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.innerTextBox = new TextBox();
            this.innerListBox = new ListBox();
            this.pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // innerTextBox
            // 
            this.innerTextBox.BackColor = SystemColors.ButtonHighlight;
            this.innerTextBox.Location = new Point(0, 3);
            this.innerTextBox.Name = "innerTextBox";
            this.innerTextBox.ReadOnly = true;
            this.innerTextBox.Size = new Size(123, 20);
            this.innerTextBox.TabIndex = 0;
            this.innerTextBox.Click += new System.EventHandler(this.innerTextBox_Click);
            // 
            // innerListBox
            // 
            this.innerListBox.FormattingEnabled = true;
            this.innerListBox.Location = new Point(0, 24);
            this.innerListBox.Name = "innerListBox";
            this.innerListBox.Size = new Size(123, 95);
            this.innerListBox.TabIndex = 1;
            this.innerListBox.SelectedValueChanged += new System.EventHandler(this.innerListBox_SelectedValueChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox1.Image = Resources.down;
            this.pictureBox1.Location = new Point(102, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(20, 20);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.innerTextBox_Click);
            // 
            // DropDownControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.innerListBox);
            this.Controls.Add(this.innerTextBox);
            this.Name = "DropDownControl";
            this.Size = new Size(125, 150);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

// Stand-in for the Outlook host's object model: VSTO custom task panes, each holding a
// UserControl that the host docks in its window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public delegate void CustomTaskPaneEventHandler(CustomTaskPane pane);

    public class CustomTaskPane : IDisposable
    {
        private readonly CustomTaskPaneCollection _owner;
        private bool _visible;
        private int _height;
        private int _width;

        internal CustomTaskPane(CustomTaskPaneCollection owner, UserControl control, string title)
        {
            _owner = owner;
            Control = control;
            Title = title;
            _height = control.Height;
            _width = control.Width;
            DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        }

        /// <summary>
        /// Raised when Visible changes.
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// Host-facing: Height, Width or DockPosition changed.
        /// </summary>
        public event EventHandler LayoutChanged;

        public UserControl Control { get; }

        public string Title { get; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Height
        {
            get { return _height; }
            set { _height = value; LayoutChanged?.Invoke(this, EventArgs.Empty); }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; LayoutChanged?.Invoke(this, EventArgs.Empty); }
        }

        public MsoCTPDockPosition DockPosition { get; set; }

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        /// <summary>
        /// Disposes the control and takes the pane out of its collection.
        /// </summary>
        public void Dispose()
        {
            _owner.RemoveInternal(this);
            if (!Control.IsDisposed)
                Control.Dispose();
        }
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public CustomTaskPaneCollection()
        {
        }

        /// <summary>
        /// Host-facing: a pane was added, so its control can be docked.
        /// </summary>
        public event CustomTaskPaneEventHandler PaneAdded;

        /// <summary>
        /// Host-facing: a pane was removed or disposed.
        /// </summary>
        public event CustomTaskPaneEventHandler PaneRemoved;

        public int Count
        {
            get
            {
                lock (_panes)
                {
                    return _panes.Count;
                }
            }
        }

        /// <summary>
        /// Zero-based, as VSTO's collection is.
        /// </summary>
        public CustomTaskPane this[int Index]
        {
            get
            {
                lock (_panes)
                {
                    return _panes[Index];
                }
            }
        }

        public CustomTaskPane Add(UserControl control, string title)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            var pane = new CustomTaskPane(this, control, title);
            lock (_panes)
            {
                _panes.Add(pane);
            }
            PaneAdded?.Invoke(pane);
            return pane;
        }

        /// <summary>
        /// Removes and disposes the pane; false when it is not in the collection.
        /// </summary>
        public bool Remove(CustomTaskPane customTaskPane)
        {
            bool contained;
            lock (_panes)
            {
                contained = _panes.Contains(customTaskPane);
            }
            if (contained)
                customTaskPane.Dispose();
            return contained;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            lock (_panes)
            {
                return new List<CustomTaskPane>(_panes).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void RemoveInternal(CustomTaskPane pane)
        {
            bool removed;
            lock (_panes)
            {
                removed = _panes.Remove(pane);
            }
            if (removed)
                PaneRemoved?.Invoke(pane);
        }
    }
}

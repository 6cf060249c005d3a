// Stand-in for the Outlook host's object model: Office command bars (menu bar and context
// menus), their buttons and popups. The CommandBar and CommandBarControls interfaces are the
// add-in's own (Microsoft/Office/Core/CommandBar.cs); the bars handed to the
// add-in reach them through LateBoundProxy.
using System;
using System.Collections;
using System.Reflection;

namespace Microsoft.Office.Core
{
    public interface _IMsoDispObj
    {
    }

    public interface _IMsoOleAccDispObj
    {
    }

    public interface CommandBarControl
    {
        string Caption { get; set; }

        bool Enabled { get; set; }

        bool Visible { get; set; }

        bool BeginGroup { get; set; }

        string TooltipText { get; set; }

        string Tag { get; set; }

        void Delete();
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNoRestriction = 0,
        msoCTPDockPositionRestrictNoChange = 1,
        msoCTPDockPositionRestrictNoHorizontal = 2,
        msoCTPDockPositionRestrictNoVertical = 3
    }

    /// <summary>
    /// The explorer's command bars.
    /// </summary>
    public class CommandBars
    {
        private readonly object _activeMenuBar;

        internal CommandBars()
        {
            MenuBar = new CommandBarObject("Menu Bar");
            _activeMenuBar = LateBoundProxy.Wrap(MenuBar);
        }

        /// <summary>
        /// The menu bar, late bound as COM hands it out: cast it to the CommandBar interface.
        /// </summary>
        public object ActiveMenuBar
        {
            get { return _activeMenuBar; }
        }

        /// <summary>
        /// Host-facing: the same menu bar as the plain object, for drawing it.
        /// </summary>
        public CommandBarObject MenuBar { get; }
    }

    /// <summary>
    /// A command bar: the menu bar or one context menu.
    /// </summary>
    public class CommandBarObject
    {
        internal CommandBarObject(string name)
        {
            Name = name;
            Visible = true;
            Controls = new CommandBarControlsObject();
        }

        public string Name { get; }

        public bool Visible { get; set; }

        public CommandBarControlsObject Controls { get; }
    }

    /// <summary>
    /// The controls of a command bar or popup, one-based.
    /// </summary>
    public class CommandBarControlsObject : IEnumerable
    {
        private readonly ArrayList _controls = new ArrayList();

        /// <summary>
        /// Host-facing: a control was added or deleted, or one of its properties changed.
        /// </summary>
        public event EventHandler Changed;

        public int Count
        {
            get
            {
                lock (_controls)
                {
                    return _controls.Count;
                }
            }
        }

        public CommandBarControl this[object Index]
        {
            get
            {
                lock (_controls)
                {
                    return (CommandBarControl)_controls[Convert.ToInt32(Index) - 1];
                }
            }
        }

        /// <summary>
        /// Type missing or msoControlButton gives a CommandBarButton, msoControlPopup a
        /// CommandBarPopup; Before is the one-based position to insert at (the end when missing).
        /// </summary>
        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            bool popup = isGiven(Type) && Convert.ToInt32(Type) == (int)MsoControlType.msoControlPopup;
            CommandBarControlBase control = popup ? (CommandBarControlBase)new CommandBarPopup() : new CommandBarButton();
            control.Owner = this;
            lock (_controls)
            {
                int position = isGiven(Before) ? Convert.ToInt32(Before) - 1 : _controls.Count;
                _controls.Insert(Math.Max(0, Math.Min(position, _controls.Count)), control);
            }
            OnChanged();
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            lock (_controls)
            {
                return ((ArrayList)_controls.Clone()).GetEnumerator();
            }
        }

        internal void Remove(CommandBarControlBase control)
        {
            lock (_controls)
            {
                _controls.Remove(control);
            }
            OnChanged();
        }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private static bool isGiven(object argument)
        {
            return argument != null && !(argument is Missing);
        }
    }

    /// <summary>
    /// What buttons and popups share.
    /// </summary>
    public abstract class CommandBarControlBase : CommandBarControl
    {
        private string _caption = "";
        private bool _enabled = true;
        private bool _visible = true;
        private bool _beginGroup;

        public string Caption
        {
            get { return _caption; }
            set { _caption = value ?? ""; Owner?.OnChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; Owner?.OnChanged(); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Owner?.OnChanged(); }
        }

        public bool BeginGroup
        {
            get { return _beginGroup; }
            set { _beginGroup = value; Owner?.OnChanged(); }
        }

        public string TooltipText { get; set; } = "";

        public string Tag { get; set; } = "";

        internal CommandBarControlsObject Owner { get; set; }

        public void Delete()
        {
            Owner?.Remove(this);
            Owner = null;
        }
    }

    public class CommandBarButton : CommandBarControlBase
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public stdole.IPictureDisp Picture { get; set; }

        /// <summary>
        /// Host-facing too: the user clicks the button; raises Click.
        /// </summary>
        public void Execute()
        {
            bool cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
        }
    }

    public class CommandBarPopup : CommandBarControlBase
    {
        private readonly CommandBarControlsObject _controls = new CommandBarControlsObject();

        /// <summary>
        /// The popup's CommandBarControlsObject.
        /// </summary>
        public dynamic Controls
        {
            get { return _controls; }
        }
    }
}

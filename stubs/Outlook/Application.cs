// Stand-in for the Outlook host's object model: the application, its explorer window, the
// navigation pane and the selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>
    /// The first parameter is a command bar handed out through late binding: cast it to the
    /// CommandBar interface.
    /// </summary>
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(object CommandBar, Selection Selection);

    /// <summary>
    /// One mailbox for one POP3 account, held in memory.
    /// </summary>
    public class Application
    {
        private readonly NameSpace _session;
        private readonly Explorer _explorer;

        public Application(string accountAddress)
        {
            if (string.IsNullOrEmpty(accountAddress))
                throw new ArgumentException("An account address is needed.", nameof(accountAddress));

            _session = new NameSpace(this, accountAddress);
            _explorer = new Explorer(this);
        }

        public event ApplicationEvents_11_QuitEventHandler Quit;

        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;

        public string Version
        {
            get { return "16.0.0.0"; }
        }

        public NameSpace Session
        {
            get { return _session; }
        }

        public NameSpace GetNamespace(string Type)
        {
            return _session;
        }

        public Explorer ActiveExplorer()
        {
            return _explorer;
        }

        /// <summary>
        /// Host-facing: Outlook is closing.
        /// </summary>
        public void RaiseQuit()
        {
            Quit?.Invoke();
        }

        internal void RaiseItemContextMenuDisplay(object commandBar, Selection selection)
        {
            ItemContextMenuDisplay?.Invoke(commandBar, selection);
        }
    }

    public class Explorer
    {
        private readonly List<object> _selection = new List<object>();
        private MAPIFolder _currentFolder;

        internal Explorer(Application application)
        {
            Application = application;
            NavigationPane = new NavigationPane();
            CommandBars = new CommandBars();
        }

        public Application Application { get; }

        public NavigationPane NavigationPane { get; }

        public CommandBars CommandBars { get; }

        /// <summary>
        /// A snapshot of the selected items, as Outlook hands out.
        /// </summary>
        public Selection Selection
        {
            get
            {
                lock (_selection)
                {
                    return new Selection(_selection);
                }
            }
        }

        public MAPIFolder CurrentFolder
        {
            get { return _currentFolder ?? Application.Session.DefaultStore.GetDefaultFolder(OlDefaultFolders.olFolderInbox); }
            set { _currentFolder = value; }
        }

        public string Caption
        {
            get { return CurrentFolder.Name + " - " + Application.Session.DefaultStore.DisplayName + " - Outlook"; }
        }

        /// <summary>
        /// Host-facing: the user selects one more item.
        /// </summary>
        public void AddToSelection(object item)
        {
            lock (_selection)
            {
                if (item != null && !_selection.Contains(item))
                    _selection.Add(item);
            }
        }

        /// <summary>
        /// Host-facing: nothing is selected any more.
        /// </summary>
        public void ClearSelection()
        {
            lock (_selection)
            {
                _selection.Clear();
            }
        }

        /// <summary>
        /// Host-facing: the user right-clicks the selection. A fresh, empty context menu bar is
        /// offered to ItemContextMenuDisplay (late bound, as COM does) and returned as the
        /// CommandBarObject itself, so the host can draw what the handlers put in it.
        /// </summary>
        public object ShowItemContextMenu()
        {
            var bar = new CommandBarObject("Context Menu");
            Application.RaiseItemContextMenuDisplay(LateBoundProxy.Wrap(bar), Selection);
            return bar;
        }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> _items;

        internal Selection(IEnumerable<object> items)
        {
            _items = new List<object>(items);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// One-based, as Outlook's collections are.
        /// </summary>
        public object this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1 || index > _items.Count)
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class NavigationPane
    {
        internal NavigationPane()
        {
            Modules = new NavigationModules();
            CurrentModule = Modules.GetNavigationModule(OlNavigationModuleType.olModuleMail);
        }

        public NavigationModules Modules { get; }

        public NavigationModule CurrentModule { get; set; }
    }

    public class NavigationModules : IEnumerable
    {
        private readonly List<NavigationModule> _modules = new List<NavigationModule>();

        internal NavigationModules()
        {
            foreach (OlNavigationModuleType type in Enum.GetValues(typeof(OlNavigationModuleType)))
                _modules.Add(new NavigationModule(type));
        }

        public int Count
        {
            get { return _modules.Count; }
        }

        public NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType)
        {
            return _modules.Find(x => x.NavigationModuleType == ModuleType);
        }

        public IEnumerator GetEnumerator()
        {
            return _modules.GetEnumerator();
        }
    }

    public class NavigationModule
    {
        internal NavigationModule(OlNavigationModuleType type)
        {
            NavigationModuleType = type;
            Name = type.ToString().Substring("olModule".Length);
        }

        public OlNavigationModuleType NavigationModuleType { get; }

        public string Name { get; }
    }
}

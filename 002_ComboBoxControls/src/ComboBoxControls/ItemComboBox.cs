/*
 * Wraps an AppKit combo box around a list of ComboItem entries, showing each entry's Name and
 * identifying selections by HubURL. The constructor passes the same list to an
 * ItemComboBoxDataSource, which answers the row count and row text. It also installs an
 * ItemComboBoxDelegate whose pop-up and selection callbacks come back into willPopUp and
 * selectionChanged. Those two methods raise this class's own handlers, which are registered
 * through the Add/Remove pairs. currentHub holds the HubURL last reported or passed to
 * SelectByName, so selection handlers see only real changes.
 */
using AppKit;
using System.Collections.Generic;
using System;
using Foundation;
using System.Threading;
using CoreGraphics;
using AppServices;
using Resources;

namespace ComboBoxControls {
    public class ItemComboBox : NSComboBox
    {
        /// <summary>
        /// Same list instance that the data source holds, so row indexes line up between the two.
        /// </summary>
        private readonly List<ComboItem> routes;
        /// <summary>
        /// Compared in selectionChanged so that picking the current hub again raises nothing.
        /// </summary>
        private string currentHub;

        /// <summary>
        /// Adds without a lock: it reads the current delegate, combines, and swaps only if no other
        /// thread replaced the field meanwhile, otherwise it retries, so concurrent adds keep every
        /// handler.
        /// </summary>
        public void AddOpeningHandler(Action value)
        {
            while (true)
            {
                var oldHandler = _OnWillPopUp;
                var newHandler = (Action)System.Delegate.Combine(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnWillPopUp, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }

        /// <summary>
        /// Same retry pattern as adding; removing a handler that was never added leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveOpeningHandler(Action value)
        {
            while (true)
            {
                var oldHandler = _OnWillPopUp;
                var newHandler = (Action)System.Delegate.Remove(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnWillPopUp, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }
        private Action _OnWillPopUp;

        public void AddSelectionChangedHandler(Action<ComboItem> value)
        {
            while (true)
            {
                var oldHandler = _OnSelectionChanged;
                var newHandler = (Action<ComboItem>)System.Delegate.Combine(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnSelectionChanged, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }

        public void RemoveSelectionChangedHandler(Action<ComboItem> value)
        {
            while (true)
            {
                var oldHandler = _OnSelectionChanged;
                var newHandler = (Action<ComboItem>)System.Delegate.Remove(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnSelectionChanged, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }
        private Action<ComboItem> _OnSelectionChanged;


        /// <summary>
        /// Typed view of the base property; the cast assumes the base holds the
        /// ItemComboBoxDataSource set in the constructor.
        /// </summary>
        private new ItemComboBoxDataSource DataSource
        {
            get
            {
                return (ItemComboBoxDataSource)base.DataSource;
            }
            set
            {
                base.DataSource = value;
            }
        }
        


        private new ItemComboBoxDelegate Delegate
        {
            get
            {
                return (ItemComboBoxDelegate)base.Delegate;
            }
            set
            {
                base.Delegate = value;
            }
        }
        


        public ItemComboBox(List<ComboItem> routes)
        {
            this.routes = routes;

            // Makes the combo box ask DataSource for its rows instead of using its own internal
            // item list.
            this.UsesDataSource = true;

            this.DataSource = new ItemComboBoxDataSource(this.routes);
            this.Delegate = new ItemComboBoxDelegate();

            // Routes delegate callbacks into this instance so its own handlers fire.
            this.Delegate.AddWillPopUpHandler(this.willPopUp);
            this.Delegate.AddSelectionChangedHandler(this.selectionChanged);

            // Read-only text, so the user can only pick from the rows.
            this.Editable = false;
            this.BezelStyle = NSTextFieldBezelStyle.Rounded;
            this.TextColor = NSColor.ControlText;
            
            this.BackgroundColor = NSColor.TextBackground.ColorWithAlphaComponent(0.8f);

            this.Activated += (sender, e) => Console.WriteLine(Strings.HF);
        }


        public string GetItemName(int row)
        {
            // No bounds check: a row outside the list throws.
            return routes[row].HubURL;
        }


        /// <summary>
        /// An empty name or one with no configuration falls back to the first row rather than
        /// clearing the selection; with no rows the data source shows its fallback text.
        /// </summary>
        public void SelectByName(string hub)
        {
            if (string.IsNullOrEmpty(hub) || AppHost.GetHubs().GetConfiguration(hub) == null)
            {
                var first = routes.Count > 0 ? 0 : -1;
                this.SelectItem(first);
                this.ObjectValue = this.DataSource.ObjectValueForItem(this, first);
                return;
            }


            // Set before selecting so that selectionChanged sees an unchanged hub and raises
            // nothing for this programmatic pick.
            currentHub = hub;
            this.ReloadData();
            // A configured hub missing from the list gives -1, which clears the selection and
            // shows the data source's fallback text.
            var index = routes.FindIndex(item => item.HubURL == hub);
            this.SelectItem(index);
            this.ObjectValue = this.DataSource.ObjectValueForItem(this, index);

        }



        void selectionChanged()
        {
            // -1 means nothing is selected.
            if(this.SelectedIndex >= 0)
            {
                var selection = routes[(int)this.SelectedIndex];
                
                // Example: picking the row that is already current raises nothing, while picking
                // another row updates currentHub and then raises once with that item.
                if(selection.HubURL != currentHub)
                {
                    currentHub = selection.HubURL;
                    _OnSelectionChanged?.Invoke(selection);
                }
            }
        }
        


        void willPopUp()
        {
            _OnWillPopUp?.Invoke();
        }
    }
}

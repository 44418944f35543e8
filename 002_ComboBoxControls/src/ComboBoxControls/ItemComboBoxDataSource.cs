/*
 * Supplies the combo box's rows from a ComboItem list, showing each Name and falling back to one
 * resource string for a negative index or a missing name.
 */
using AppKit;
using Foundation;
using System.Collections.Generic;
using System;
using CoreGraphics;
using Resources;

namespace ComboBoxControls {
    public class ItemComboBoxDataSource : NSComboBoxDataSource    
    {
        private readonly List<ComboItem> routes;

        public ItemComboBoxDataSource(List<ComboItem> routes)
        {
            this.routes = routes;
        }


        public override nint ItemCount(NSComboBox aComboBox)
        {
            return routes.Count;
        }


        public override nint IndexOfItem(NSComboBox aComboBox, string aString)
        {
            // Matches on the display Name, not HubURL, and returns -1 when no row matches.
            return routes.FindIndex(item => item.Name == aString);
        }


        public override NSObject ObjectValueForItem(NSComboBox aComboBox, nint index)
        {
            // A negative index, such as -1 for no selection, yields the fallback text.
            if(index < 0)
            {
                return new NSString(Strings.M);
            }
            return new NSString(routes[(int)index].Name ?? Strings.M);
        }
    }
}

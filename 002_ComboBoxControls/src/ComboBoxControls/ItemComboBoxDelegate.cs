/*
 * Turns NSComboBoxDelegate notifications into plain .NET callbacks: WillPopUp and SelectionChanged
 * drop the NSNotification and invoke whatever handlers are registered. Handlers live in two
 * delegate fields that are updated with a compare-and-swap loop, so registering from several
 * threads does not lose entries.
 */
using AppKit;
using System;
using System.Threading;
using CoreGraphics;
using Foundation;

namespace ComboBoxControls {
    public class ItemComboBoxDelegate : NSComboBoxDelegate    
    {

        public void AddWillPopUpHandler(Action value)
        {
            while (true)
            {
                // Takes a snapshot of the current list; the swap below succeeds only if the field
                // still holds this snapshot, otherwise the loop rebuilds from the newer value.
                var oldHandler = _OnWillPopUp;
                var newHandler = (Action)Delegate.Combine(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnWillPopUp, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }

        public void RemoveWillPopUpHandler(Action value)
        {
            while (true)
            {
                var oldHandler = _OnWillPopUp;
                // Delegate.Remove drops the last matching occurrence; a handler that is not
                // present leaves the list as it was.
                var newHandler = (Action)Delegate.Remove(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnWillPopUp, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }
        private Action _OnWillPopUp;



        public void AddSelectionChangedHandler(Action value)
        {
            while (true)
            {
                var oldHandler = _OnSelectionChanged;
                var newHandler = (Action)Delegate.Combine(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnSelectionChanged, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }

        public void RemoveSelectionChangedHandler(Action value)
        {
            while (true)
            {
                var oldHandler = _OnSelectionChanged;
                var newHandler = (Action)Delegate.Remove(oldHandler, value);
                if (Interlocked.CompareExchange(ref _OnSelectionChanged, newHandler, oldHandler) == oldHandler)
                    break;
            }
        }
        private Action _OnSelectionChanged;

        public override void WillPopUp(NSNotification notification)
        {
            // The null-conditional call does nothing when no handler is registered.
            _OnWillPopUp?.Invoke();
        }
        


        public override void SelectionChanged(NSNotification notification)
        {
            // No index is passed, so receivers read the new selection from the combo box itself.
            _OnSelectionChanged?.Invoke();
        }
    }
}

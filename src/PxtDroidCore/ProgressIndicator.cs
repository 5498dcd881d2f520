/*
 * Wraps ProgressDialog in two kinds: one the user may cancel with back or an outside tap, which
 * raises the given handler, and a subclass that cannot be cancelled. Show sets the message and
 * displays it, and Cancel dismisses it without raising the cancel handler.
 */
using System;
using Android.App;

namespace PxtDroidCore
{
    // A progress dialog that the user can cancel.
    public class OptionalProgressIndicator
    {
        protected readonly ProgressDialog Dialog;

        public OptionalProgressIndicator(Android.App.Activity activity, EventHandler onCancel)
        {
            Dialog = new ProgressDialog(activity);
            Dialog.SetCancelable(true);
            if (onCancel != null)
            {
                Dialog.CancelEvent += onCancel;
            }
        }

        public void Show(string message)
        {
            Dialog.SetMessage(message);
            Dialog.Show();
        }

        public void Cancel()
        {
            Dialog.Dismiss();
        }
    }

    // A progress dialog that stays until the work is done.
    public class StrictProgressIndicator : OptionalProgressIndicator
    {
        public StrictProgressIndicator(Android.App.Activity activity) : base(activity, null)
        {
            // Undoes the base constructor's SetCancelable(true), so only Cancel closes this
            // dialog.
            Dialog.SetCancelable(false);
        }
    }
}

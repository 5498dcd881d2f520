/*
 * Builds an AppCompat AlertDialog in steps: the constructor sets theme, optional title and
 * message, the setters add at most one positive and one negative button, and Display creates and
 * shows the dialog. Setting a button twice keeps only the last text and handler.
 */
using System;
using Android.Content;
using AndroidX.AppCompat.App;

namespace PxtDroidCore
{
    // A message with up to two buttons, on AlertDialog.
    public class SimpleAlertDialog
    {
        readonly AlertDialog.Builder builder;

        public SimpleAlertDialog(Context ctx, int themeResId, string title, string message)
        {
            builder = new AlertDialog.Builder(ctx, themeResId);
            // A null or empty title leaves the dialog with no title bar.
            if (!string.IsNullOrEmpty(title))
            {
                builder.SetTitle(title);
            }
            builder.SetMessage(message);
        }

        // A titleResId of -1 means no title.
        public SimpleAlertDialog(Context ctx, int themeResId, int titleResId, string message)
            : this(ctx, themeResId, titleResId == -1 ? null : ctx.GetString(titleResId), message)
        {
        }

        public void SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            builder.SetPositiveButton(text, handler);
        }

        public void SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            builder.SetNegativeButton(text, handler);
        }

        /// <summary>
        /// Each call creates a new dialog from the same builder, so the same message can be shown
        /// again.
        /// </summary>
        public void Display(bool cancelable, EventHandler onDismiss)
        {
            builder.SetCancelable(cancelable);
            AlertDialog dialog = builder.Create();
            if (onDismiss != null)
            {
                // DismissEvent fires on every close: a button, back, or an outside tap when
                // cancelable.
                dialog.DismissEvent += onDismiss;
            }
            dialog.Show();
        }
    }
}

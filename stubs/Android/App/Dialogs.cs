// Stand-in for Android.App's dialogs, pending intents and notifications of Mono.Android: an open
// dialog and every notification are kept for the device's screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
        }

        public void Show() => Phone.Dialog = this;

        public void Dismiss()
        {
            if (Phone.Dialog == this) {
                Phone.Dialog = null;
            }
        }
    }

    public class AlertDialog : Dialog
    {
        internal string DialogTitle, Message, Positive, Negative;
        internal View View;
        EventHandler<DialogClickEventArgs> onPositive, onNegative;

        protected AlertDialog(Context context) : base(context)
        {
        }

        internal void Press(bool positive)
        {
            Dismiss();
            (positive ? onPositive : onNegative)?.Invoke(this, new DialogClickEventArgs(positive ? -1 : -2));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.DialogTitle = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Positive = text;
                dialog.onPositive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Negative = text;
                dialog.onNegative = handler;
                return this;
            }

            /// <summary>
            /// Create returns the same dialog on every call, so setters used after it still change
            /// that dialog; Android's builder makes a new AlertDialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<string, PendingIntent> all = new Dictionary<string, PendingIntent>();
        readonly Context context;
        Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = requestCode + "|" + intent.Action + "|" + intent.Component;
            lock (all) {
                // With CancelCurrent a new object replaces the stored one, but the old one can
                // still send; on Android a cancelled PendingIntent can no longer be sent.
                if (!all.TryGetValue(key, out PendingIntent p) || flags.HasFlag(PendingIntentFlags.CancelCurrent)) {
                    all[key] = p = new PendingIntent(context, intent);
                } else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) {
                    p.intent = intent;
                }
                return p;
            }
        }

        public void Send() => Send(context, Result.Ok, null);

        public void Send(Context context, Result code, Intent intent) => this.context.SendBroadcast(this.intent.Merged(intent));
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        /// <summary>
        /// The id is ignored, so each call adds another note; Android replaces an earlier
        /// notification that has the same id.
        /// </summary>
        public void Notify(int id, Notification notification) => Phone.Note("notification: " + notification.Title + ": " + notification.Text);
    }
}

// Stand-in for Acr.UserDialogs' dialog settings (Acr.UserDialogs): what each dialog says and
// which buttons it has.
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        /// <summary>
        /// The cancel button (none when null).
        /// </summary>
        public string CancelText { get; set; } = "Cancel";

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig SetOkText(string text)
        {
            OkText = text;
            return this;
        }

        public ConfirmConfig SetCancelText(string text)
        {
            CancelText = text;
            return this;
        }

        /// <summary>
        /// Names the buttons Yes and No.
        /// </summary>
        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public InputType InputType { get; set; }
    }

    /// <summary>
    /// The answer to a prompt: Ok when the user accepted, with the text typed.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    public enum InputType
    {
        Default,
        Password
    }

    public enum MaskType
    {
        Gradient
    }

    /// <summary>
    /// A choice of an action sheet.
    /// </summary>
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }

        public Action Action { get; set; }
    }

    public class ToastConfig
    {
        public static System.Drawing.Color? DefaultBackgroundColor { get; set; }

        public static System.Drawing.Color? DefaultMessageTextColor { get; set; }

        public static System.Drawing.Color? DefaultActionTextColor { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        /// <summary>
        /// The toast's button (none when null).
        /// </summary>
        public ToastAction Action { get; set; }

        public ToastConfig SetDuration(TimeSpan duration)
        {
            Duration = duration;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }

        /// <summary>
        /// Gives the toast a button, described by action.
        /// </summary>
        public ToastConfig SetAction(Action<ToastAction> action)
        {
            Action = new ToastAction();
            action(Action);
            return this;
        }
    }

    public class ToastAction
    {
        public string Text { get; set; }

        public ToastAction SetText(string text)
        {
            Text = text;
            return this;
        }
    }

    public enum ToastPosition
    {
        Bottom
    }
}

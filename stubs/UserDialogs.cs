// Stand-in for Acr.UserDialogs, which no registry serves here. Loading, Hide and Toast print what
// a user would see; an action sheet or a prompt stays open until it is answered through
// ChooseAction or EnterPrompt, which run the chosen option's Action or the prompt's OnAction as
// the real dialog does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Acr.UserDialogs
{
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

    public class ActionSheetConfig
    {
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string OkText { get; set; }
        public bool IsCancellable { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public class ProgressDialog
    {
        internal ProgressDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public bool IsShowing { get; private set; } = true;

        public void Hide()
        {
            IsShowing = false;
            Console.WriteLine("[loading hidden] " + Title);
        }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        // A new activity starts with no dialogs shown.
        public static void Init(Activity activity)
        {
            Instance.Clear();
        }

        public static void Init(Func<Activity> topActivity)
        {
            Instance.Clear();
        }

        readonly object gate = new object();
        readonly List<string> toasts = new List<string>();

        /// <summary>The last loading dialog shown.</summary>
        public ProgressDialog LastLoading { get; private set; }

        /// <summary>The action sheet that is open, or null.</summary>
        public ActionSheetConfig OpenActionSheet { get; private set; }

        /// <summary>The prompt that is open, or null.</summary>
        public PromptConfig OpenPrompt { get; private set; }

        public IReadOnlyList<string> Toasts
        {
            get { lock (gate) return toasts.ToList(); }
        }

        public ProgressDialog Loading(string title)
        {
            Console.WriteLine("[loading] " + title);
            return LastLoading = new ProgressDialog(title);
        }

        public void Toast(string message)
        {
            Console.WriteLine("[toast] " + message);
            lock (gate) toasts.Add(message);
        }

        public void ActionSheet(ActionSheetConfig config)
        {
            Console.WriteLine("[action sheet] " + string.Join(" | ", config.Options.Select(o => o.Text)));
            OpenActionSheet = config;
        }

        public void Prompt(PromptConfig config)
        {
            Console.WriteLine("[prompt] " + config.Title);
            OpenPrompt = config;
        }

        /// <summary>The user taps the option with this text in the open action sheet.</summary>
        public void ChooseAction(string text)
        {
            var sheet = OpenActionSheet ?? throw new InvalidOperationException("No action sheet is open.");
            var option = sheet.Options.Concat(new[] { sheet.Cancel }).FirstOrDefault(o => o != null && o.Text == text)
                ?? throw new ArgumentException("The action sheet offers no option '" + text + "'.");
            OpenActionSheet = null;
            option.Action?.Invoke();
        }

        /// <summary>The user enters a value into the open prompt and confirms it.</summary>
        public void EnterPrompt(string value)
        {
            var prompt = OpenPrompt ?? throw new InvalidOperationException("No prompt is open.");
            OpenPrompt = null;
            prompt.OnAction?.Invoke(new PromptResult(value));
        }

        void Clear()
        {
            lock (gate) toasts.Clear();
            LastLoading = null;
            OpenActionSheet = null;
            OpenPrompt = null;
        }
    }
}

// Stands in for the screen and touch of an Android device, which cannot run here: one command a line, and the screen printed after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace AndroidHost
{
    public class DeviceConsole
    {
        readonly Device device;
        int toastsShown;
        int intentsShown;

        public DeviceConsole(Device device)
        {
            this.device = device;
        }

        public const string Help = "tap ID [ROW] | longtap ID [ROW] | item ID N | longitem ID N | type ID TEXT | menu ID | button TEXT | back | start CLASS [key=value ...] | broadcast ACTION | pick PATH | js NAME.METHOD [args] | network on|off | wait MS | quit";

        public void Run(TextReader input, TextWriter output)
        {
            device.Settle(1500);
            output.WriteLine(Screen());
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    output.WriteLine(Execute(line, 1200));
                }
                catch (Exception e)
                {
                    output.WriteLine("! " + (e.InnerException ?? e).Message);
                    output.WriteLine("  commands: " + Help);
                }
            }
        }

        // Runs one command as the user would and returns the screen once the app has been quiet for quietMillis.
        public string Execute(string line, int quietMillis = 300)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : null;
            switch (words[0])
            {
                case "tap":
                    device.Run(() => Touch(Find(words[1], Row(words)), false));
                    break;
                case "longtap":
                    device.Run(() => Touch(Find(words[1], Row(words)), true));
                    break;
                case "item":
                case "longitem":
                    device.Run(() => Item(Find(words[1], null), int.Parse(words[2]), words[0] == "longitem"));
                    break;
                case "type":
                    device.Run(() => Type(words[1], rest ?? ""));
                    break;
                case "menu":
                    device.Run(() => Menu(words[1]));
                    break;
                case "button":
                    device.Run(() => Button(line.Trim().Substring(7)));
                    break;
                case "back":
                    device.Back();
                    break;
                case "start":
                    device.Run(() => Start(words[1], words.Skip(2)));
                    break;
                case "broadcast":
                    device.SendSystemBroadcast(new Intent(words[1]));
                    break;
                case "pick":
                    device.AnswerPendingResult(Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(line.Trim().Substring(5))) });
                    break;
                case "js":
                    var target = words[1].Split('.');
                    var result = device.Run(() => Visible(device.TopActivity?.ContentView).OfType<Android.Webkit.WebView>().First().CallJavascriptInterface(target[0], target[1], words.Skip(2).ToArray()));
                    device.Settle(quietMillis, quietMillis + 3000);
                    return (result == null ? "" : "js: " + result + "\n") + Screen();
                case "network":
                    device.Online = words[1] == "on";
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(words[1]));
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
            device.Settle(quietMillis, quietMillis + 3000);
            return Screen();
        }

        static int? Row(string[] words) => words.Length > 2 ? int.Parse(words[2]) : null;

        // The visible views of the screen, in order.
        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return view;
            foreach (var child in view.VisibleChildren.SelectMany(Visible))
            {
                yield return child;
            }
        }

        View Find(string idName, int? row)
        {
            var id = AppResources.Id("id", idName);
            var root = device.TopActivity?.ContentView;
            if (row != null)
            {
                root = Visible(root).OfType<AdapterView>().First().GetChildAt(row.Value) ?? throw new ArgumentException("no row " + row);
            }
            // The top dialog's view is searched first.
            var dialogView = row == null ? device.Dialogs.LastOrDefault()?.ContentView : null;
            return Visible(dialogView).Concat(Visible(root)).FirstOrDefault(v => v.Id == id) ?? throw new ArgumentException("no visible view " + idName);
        }

        // A touch goes to the innermost view that listens for it, or to the list row it falls in.
        static void Touch(View view, bool longTouch)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                // Clickable and LongClickable look only at listeners and Enabled is never checked,
                // so a disabled view still clicks here, where Android lets a disabled clickable
                // view take the touch without clicking it.
                if (longTouch ? v.LongClickable : v.Clickable)
                {
                    if (longTouch)
                    {
                        v.PerformLongClick();
                    }
                    else
                    {
                        v.PerformClick();
                    }
                    return;
                }
                if (v.Parent is AdapterView list)
                {
                    Item(list, list.Children.IndexOf(v), longTouch);
                    return;
                }
            }
        }

        static void Item(View view, int position, bool longTouch)
        {
            switch (view)
            {
                case Spinner spinner:
                    spinner.SetSelection(position);
                    break;
                case AdapterView list when longTouch:
                    list.PerformItemLongClick(list.GetChildAt(position), position, position);
                    break;
                case AdapterView list:
                    list.PerformItemClick(list.GetChildAt(position), position, position);
                    break;
                case AndroidX.ViewPager.Widget.ViewPager pager:
                    pager.SetCurrentItem(position, true);
                    break;
                default:
                    throw new ArgumentException("not a list: " + view.GetType().Name);
            }
        }

        void Type(string idName, string text)
        {
            var view = Find(idName, null);
            switch (view)
            {
                case SeekBar _:
                    // "MS [ROW]": drags the seek bar (of list row ROW) to MS.
                    var values = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    ((SeekBar)Find(idName, values.Length > 1 ? int.Parse(values[1]) : null)).Drag(int.Parse(values[0]));
                    break;
                case TextView textView:
                    textView.Text = text;
                    break;
                case Android.Webkit.WebView webView:
                    webView.FollowLink(text);
                    break;
                default:
                    throw new ArgumentException("cannot type into " + view.GetType().Name);
            }
        }

        void Menu(string idName)
        {
            var activity = device.TopActivity;
            if (activity is AppCompatActivity compat && compat.SupportActionMode is AndroidX.AppCompat.View.ActionMode mode)
            {
                var actionItem = (Android.Views.MenuItem)mode.Menu.FindItem(AppResources.Id("id", idName));
                if (actionItem?.IsVisible == true)
                {
                    if (actionItem.ActionProvider is AndroidX.AppCompat.Widget.ShareActionProvider share && share.ShareIntent != null)
                    {
                        // The share intent is started straight away, where Android's
                        // ShareActionProvider first shows a list of apps to pick from.
                        activity.StartActivity(share.ShareIntent);
                    }
                    mode.Callback.OnActionItemClicked(mode, actionItem);
                    return;
                }
            }
            if (idName == "home")
            {
                activity.OnOptionsItemSelected(new Android.Views.MenuItem { ItemId = Android.Resource.Id.Home });
                return;
            }
            var item = activity.OptionsMenu?.FindItem(AppResources.Id("id", idName));
            if (item == null || !item.IsVisible || !MenuShown(activity))
            {
                throw new ArgumentException("no menu item " + idName);
            }
            activity.OnOptionsItemSelected(item);
        }

        // The options menu lives in the action bar's toolbar: it is hidden with it.
        static bool MenuShown(Activity activity)
        {
            return (activity as AppCompatActivity)?.SupportActionBar?.Toolbar.IsShown != false;
        }

        void Button(string text)
        {
            var dialog = device.Dialogs.LastOrDefault() ?? throw new ArgumentException("no dialog");
            var button = dialog.Buttons.FirstOrDefault(b => b.Key == text);
            if (button.Key == null)
            {
                throw new ArgumentException("no button " + text);
            }
            // The dialog is dismissed before the button's handler runs, the reverse of Android's
            // AlertDialog, which calls the handler and then dismisses.
            dialog.Dismiss();
            // The first listed button gets -1, as BUTTON_POSITIVE, and any other -2, as
            // BUTTON_NEGATIVE; Android's -3 for a neutral button never occurs here.
            button.Value?.Invoke(dialog, new DialogClickEventArgs(dialog.Buttons.IndexOf(button) == 0 ? -1 : -2));
        }

        void Start(string className, IEnumerable<string> extras)
        {
            var type = device.App.GetType().Assembly.GetTypes().FirstOrDefault(t => t.FullName == className || t.Name == className) ?? throw new ArgumentException("no class " + className);
            var intent = new Intent(device.App, type);
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Substring(0, extra.IndexOf('=')), extra.Substring(extra.IndexOf('=') + 1));
            }
            if (typeof(Service).IsAssignableFrom(type))
            {
                device.App.StartService(intent);
            }
            else
            {
                device.App.StartActivity(intent);
            }
        }

        // The top activity's visible views, one a line, with its menu, dialogs, and the toasts and intents since the last screen.
        public string Screen()
        {
            return device.Run(() =>
            {
                var text = new StringBuilder();
                var activity = device.TopActivity;
                text.AppendLine("== " + (activity == null ? "(no activity)" : activity.GetType().Name) + " ==");
                if (activity != null)
                {
                    Print(text, activity.ContentView, 0);
                    var compat = activity as AppCompatActivity;
                    var items = Shown(activity.OptionsMenu).ToList();
                    if (compat?.SupportActionBar?.HomeAsUp == true)
                    {
                        items.Insert(0, "[home] Up");
                    }
                    if (items.Count > 0 && MenuShown(activity))
                    {
                        text.AppendLine("menu: " + string.Join(" | ", items));
                    }
                    if (compat?.SupportActionMode is AndroidX.AppCompat.View.ActionMode mode)
                    {
                        text.AppendLine("action mode: \"" + mode.Title + "\" " + string.Join(" | ", Shown(mode.Menu)));
                    }
                }
                foreach (var dialog in device.Dialogs)
                {
                    text.AppendLine("[dialog] " + string.Join(" / ", new[] { dialog.DialogTitle, dialog.DialogMessage?.Replace("\r", "").Replace("\n", " ") }.Where(s => !string.IsNullOrEmpty(s)))
                        + (dialog.Buttons.Count > 0 ? "  buttons: " + string.Join(" | ", dialog.Buttons.Select(b => b.Key)) : ""));
                    Print(text, dialog.ContentView, 1);
                }
                lock (device.Toasts)
                {
                    foreach (var toast in device.Toasts.Skip(toastsShown))
                    {
                        text.AppendLine("[toast] " + toast);
                    }
                    toastsShown = device.Toasts.Count;
                }
                foreach (var intent in device.SentIntents.Skip(intentsShown))
                {
                    var data = intent.Data?.ToString() ?? (intent.Extras.TryGetValue(Intent.ExtraStream, out var s) ? s?.ToString() : null);
                    text.AppendLine("[intent to another app] " + intent + (data != null && device.ContentFiles.TryGetValue(data, out var file) ? " (" + file + ")" : ""));
                }
                intentsShown = device.SentIntents.Count;
                foreach (var notification in device.Notifications)
                {
                    text.AppendLine("[notification] " + notification.Value);
                }
                return text.ToString().TrimEnd();
            });
        }

        // The visible items of a menu, with their ids.
        static IEnumerable<string> Shown(Android.Views.Menu menu)
        {
            return (menu?.Items ?? new List<Android.Views.MenuItem>()).Where(i => i.IsVisible).Select(i => "[" + AppResources.Name("id", i.ItemId) + "] " + i.TitleFormatted);
        }

        static void Print(StringBuilder text, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var id = view.Id == 0 ? null : AppResources.Name("id", view.Id);
            var describe = view.Describe();
            var background = view.BackgroundResource != 0 ? "[bg " + AppResources.Name("drawable", view.BackgroundResource) + "]" : null;
            bool shown = id != null || !string.IsNullOrEmpty(describe);
            if (shown)
            {
                var row = view.Parent is AdapterView list ? "row " + list.Children.IndexOf(view) + ": " : "";
                text.Append(' ', depth * 2).AppendLine(row + string.Join(" ", new[] { view.GetType().Name, id, describe, background }.Where(s => !string.IsNullOrEmpty(s))));
            }
            foreach (var child in view.VisibleChildren)
            {
                Print(text, child, shown ? depth + 1 : depth);
            }
        }
    }
}

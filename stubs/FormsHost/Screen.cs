// Stand-in of the phone's renderer: prints the page on top as text and acts on it with tap/type/back/answer commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public sealed class Screen
    {
        internal const int IdleMs = 300;
        const int CapMs = 15000;
        static Screen current;

        sealed class Target
        {
            public string Name;
            public List<string> Texts = new List<string>();
            public Action Tap;
            public Action<string> Type;
        }

        sealed class CommandException : ArgumentException
        {
            public CommandException(string message)
                : base(message)
            {
            }
        }

        sealed class Dialog
        {
            public string Line;
            public Func<string, bool> Answer;
            public Action Dismiss;
        }

        /// <summary>
        /// Targets are numbered from 1 in print order, including disabled ones, which print a
        /// number but have no action.
        /// </summary>
        readonly List<Target> targets = new List<Target>();
        readonly List<Target> open = new List<Target>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<Page> shown = new List<Page>();
        readonly HashSet<Cell> cellsShown = new HashSet<Cell>();
        Dictionary<ItemsView, Dictionary<object, View>> itemViews = new Dictionary<ItemsView, Dictionary<object, View>>();
        Dictionary<ItemsView, Dictionary<object, View>> usedItemViews;
        List<Page> chain = new List<Page>();
        StringBuilder text;
        bool changed;

        public Application App { get; private set; }
        public string Text { get; private set; }

        public static Screen Show(Func<Application> create)
        {
            if (Host.AppData == null)
                Host.Init();
            var screen = new Screen();
            Host.OnUi(() =>
            {
                current?.Unsubscribe();
                current = screen;
                screen.Subscribe();
                screen.App = create();
                var modals = new ModalNavigation();
                screen.App.NavigationProxy.Inner = modals;
                screen.App.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        modals.Clear();
                };
            });
            screen.Settle();
            return screen;
        }

        void Subscribe()
        {
            // Dialogs are queued, and only the first is printed and answerable; an alert or sheet
            // answer that matches none of its buttons leaves it open.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => dialogs.Add(new Dialog
            {
                Line = "[alert] " + Join(a.Title, a.Message) + Buttons(a.Accept, a.Cancel),
                Answer = answer => Answered(answer == a.Accept || answer == a.Cancel, () => a.SetResult(answer == a.Accept && a.Accept != null)),
                Dismiss = () => a.SetResult(false),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => dialogs.Add(new Dialog
            {
                Line = $"[sheet] {a.Title}" + Buttons((a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).ToArray()),
                Answer = answer => Answered(answer != null && (answer == a.Cancel || answer == a.Destruction || (a.Buttons?.Contains(answer) ?? false)), () => a.SetResult(answer)),
                Dismiss = () => a.SetResult(a.Cancel),
            }));
            // A prompt's text and its button are one answer: the Cancel text gives null, the
            // Accept text keeps the initial value, and any other text is taken as typed and
            // accepted, where on a phone the user types and then taps a button.
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) => dialogs.Add(new Dialog
            {
                Line = "[prompt] " + Join(a.Title, a.Message) + $" {Quote(a.Placeholder)} = {Quote(a.InitialValue)}" + Buttons(a.Accept, a.Cancel),
                Answer = answer => Answered(true, () => a.SetResult(answer == a.Cancel ? null : answer == a.Accept ? a.InitialValue ?? "" : answer)),
                Dismiss = () => a.SetResult(null),
            }));
        }

        void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }

        static string Join(string title, string message) => string.Join(": ", new[] { title, message }.Where(s => !string.IsNullOrEmpty(s))).Replace("\n", "\\n");

        static string Buttons(params string[] buttons) => string.Concat(buttons.Where(b => b != null).Select(b => $" [{b}]"));

        bool Answered(bool valid, Action answer)
        {
            if (valid)
            {
                dialogs.RemoveAt(0);
                answer();
            }
            return valid;
        }

        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Text);
            string line;
            while (!Host.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (line == "quit")
                    break;
                output.WriteLine("> " + line);
                try { output.WriteLine(Do(line)); }
                catch (CommandException e) { output.WriteLine("[?] " + e.Message); }
                catch (Exception e)
                {
                    Host.Report(e);
                    output.WriteLine(Settle());
                }
            }
        }

        public string Do(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space), rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            // Taps and typing are refused while a dialog is open, as a modal dialog blocks the
            // page under it on a phone.
            if ((verb == "tap" || verb == "type") && Host.OnUi(() => dialogs.Count > 0))
                throw new CommandException("a dialog is open: answer it or go back");
            switch (verb)
            {
                case "tap":
                    var target = Find(rest, targets.Where(t => t.Tap != null));
                    Host.OnUi(target.Tap);
                    break;
                case "type":
                    var (field, value) = FindField(rest);
                    Host.OnUi(() => field.Type(value));
                    break;
                case "back":
                    Host.OnUi(Back);
                    break;
                case "answer":
                    if (!Host.OnUi(() => dialogs.Count > 0 && dialogs[0].Answer(rest)))
                        throw new CommandException($"no dialog button \"{rest}\"");
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(rest));
                    break;
                default:
                    throw new CommandException($"unknown command \"{command}\"");
            }
            return Settle();
        }

        Target Find(string what, IEnumerable<Target> candidates)
        {
            var list = candidates.ToList();
            // A number picks the target printed with that number among all targets, so a number
            // whose target has no action gives "no target". Otherwise an exact name wins, then the
            // last target whose texts hold the phrase, which is the innermost tappable group
            // around matching plain text, then a name containing the phrase.
            if (int.TryParse(what, out int n))
                return list.FirstOrDefault(t => targets.IndexOf(t) == n - 1) ?? throw new CommandException($"no target [{n}]");
            return list.FirstOrDefault(t => string.Equals(t.Name, what, StringComparison.OrdinalIgnoreCase))
                ?? list.LastOrDefault(t => t.Texts.Any(s => string.Equals(s, what, StringComparison.OrdinalIgnoreCase)))
                ?? list.FirstOrDefault(t => t.Name != null && t.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new CommandException($"no target \"{what}\"");
        }

        (Target, string) FindField(string rest)
        {
            var fields = targets.Where(t => t.Type != null).ToList();
            int space = rest.IndexOf(' ');
            string first = space < 0 ? rest : rest.Substring(0, space), value = space < 0 ? "" : rest.Substring(space + 1);
            if (int.TryParse(first, out _))
                return (Find(first, fields), value);
            // Without a number, the longest field name the text starts with is chosen and the rest
            // is the value: with fields "Name" and "Name first", "type Name first Ann" sets "Name
            // first" to "Ann".
            var named = fields.Where(t => t.Name != null && (rest == t.Name || rest.StartsWith(t.Name + " ", StringComparison.Ordinal)))
                .OrderByDescending(t => t.Name.Length).FirstOrDefault() ?? throw new CommandException($"no field for \"{rest}\"");
            return (named, rest.Length > named.Name.Length ? rest.Substring(named.Name.Length + 1) : "");
        }

        void Back()
        {
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[0];
                dialogs.RemoveAt(0);
                dialog.Dismiss();
                return;
            }
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            if (flyout != null)
            {
                flyout.IsPresented = false;
                return;
            }
            var modals = App.MainPage?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
            // Back on a root page that does not handle it does nothing here, where on a phone it
            // would leave the app; a modal page that does not handle it is popped.
            if (top != null && !top.SendBackButtonPressed() && modals.Count > 0)
                App.MainPage.Navigation.PopModalAsync();
        }

        // Waits until the UI thread is idle, prints the page on top, and again if printing made the app do something.
        string Settle()
        {
            long deadline = Environment.TickCount64 + CapMs;
            while (true)
            {
                Host.WaitIdle(IdleMs, deadline);
                // A screen that keeps changing is printed as it stands once the 15 s deadline
                // passes.
                var (result, busy) = Host.OnUi(() => (Render(), changed));
                Text = result;
                if (!busy || Environment.TickCount64 >= deadline)
                    return Text;
            }
        }

        string Render()
        {
            changed = false;
            targets.Clear();
            text = new StringBuilder();
            usedItemViews = new Dictionary<ItemsView, Dictionary<object, View>>();
            var modals = App.MainPage?.Navigation.ModalStack ?? new List<Page>();
            var roots = new List<Page>();
            // The top modal is shown, and under each page of a type named PopupPage the next one
            // down, ending at the main page; only the first of these is printed and acted on,
            // while the others just count as shown.
            for (int i = modals.Count - 1; i >= 0 && (roots.Count == 0 || IsPopup(roots[roots.Count - 1])); i--)
                roots.Add(modals[i]);
            if (App.MainPage != null && (roots.Count == 0 || IsPopup(roots[roots.Count - 1])))
                roots.Add(App.MainPage);
            var visible = roots.SelectMany(Visible).ToList();
            chain = roots.Count > 0 ? Chain(roots[0]) : new List<Page>();
            foreach (var page in shown.Where(p => !visible.Contains(p)).Reverse().ToList())
            {
                page.SendDisappearing();
                shown.Remove(page);
                changed = true;
            }
            foreach (var page in new[] { App.MainPage }.Concat(modals).Where(p => p != null))
                EnableAll(page);
            foreach (var page in visible.Where(p => !shown.Contains(p)))
            {
                shown.Add(page);
                page.SendAppearing();
                changed = true;
            }
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            // Root pages are laid out to the whole 360 × 640 screen, and each such layout sets
            // changed so that Settle prints again.
            foreach (var root in roots.Where(r => r.Bounds != screen))
            {
                root.Layout(screen);
                changed = true;
            }
            foreach (var page in visible)
                if (page is IFlyoutPageController f && f.DetailBounds != screen)
                {
                    f.DetailBounds = f.FlyoutBounds = screen;
                    page.ForceLayout();
                    changed = true;
                }
            if (chain.Count == 0)
                return "== (no page) ==";
            var last = chain[chain.Count - 1];
            text.Append("== ").Append(string.Join(" > ", chain.Select(p => p.GetType().Name)));
            text.Append(string.IsNullOrEmpty(last.Title) ? "" : $" \"{last.Title}\"").Append(" ==\n");
            foreach (var page in chain)
            {
                if (page is FlyoutPage f)
                {
                    bool presented = f.IsPresented;
                    Line(0, presented ? "Menu (open)" : "Menu", new Target { Name = "Menu", Tap = () => f.IsPresented = !presented });
                }
                if (page is TabbedPage tabs)
                    foreach (var child in tabs.Children)
                        Line(0, $"Tab \"{child.Title}\"" + (child == tabs.CurrentPage ? " *" : ""), new Target { Name = child.Title, Tap = () => tabs.CurrentPage = child });
            }
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                Line(0, $"ToolbarItem {Quote(ItemName(item))}" + Disabled(((IMenuItemController)item).IsEnabled),
                    new Target { Name = ItemName(item), Tap = ((IMenuItemController)item).IsEnabled ? ((IMenuItemController)item).Activate : (Action)null });
            foreach (var child in ((IElementController)last).LogicalChildren)
                Walk(child, 0);
            foreach (var (view, views) in itemViews)
                foreach (var v in views.Values.Except(usedItemViews.TryGetValue(view, out var used) ? used.Values : Enumerable.Empty<View>()))
                    view.RemoveLogicalChild(v);
            itemViews = usedItemViews;
            if (dialogs.Count > 0)
                text.Append(dialogs[0].Line).Append('\n');
            return text.ToString().TrimEnd();
        }

        static bool IsPopup(Page page)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
                if (type.Name == "PopupPage")
                    return true;
            return false;
        }

        static List<Page> Chain(Page page)
        {
            var list = new List<Page>();
            while (page != null)
            {
                list.Add(page);
                page = page is IPageContainer<Page> container ? container.CurrentPage
                    : page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail)
                    : null;
            }
            return list;
        }

        // The pages a phone would have on screen: the current page of each container, and both sides of a flyout.
        static IEnumerable<Page> Visible(Page page)
        {
            var inner = page is IPageContainer<Page> container ? new[] { container.CurrentPage }
                : page is FlyoutPage f ? new[] { f.Flyout, f.Detail }
                : new Page[0];
            return new[] { page }.Concat(inner.Where(p => p != null).SelectMany(Visible));
        }

        void EnableAll(Page page)
        {
            Enable(page);
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                EnableAll(child);
        }

        void Enable(VisualElement element)
        {
            if (!element.IsPlatformEnabled)
            {
                element.IsPlatformEnabled = true;
                changed |= element is Page;
            }
        }

        static string Disabled(bool enabled) => enabled ? "" : " (disabled)";

        static string Quote(string s) => "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"";

        Target Line(int depth, string line, Target target = null)
        {
            if (target != null)
            {
                targets.Add(target);
                foreach (var t in open)
                    t.Texts.Add(target.Name);
                target.Texts.Add(target.Name);
            }
            text.Append(' ', depth * 2).Append(target != null ? $"[{targets.Count}] " : "    ").Append(line).Append('\n');
            return target;
        }

        void Plain(int depth, string line, string shown)
        {
            foreach (var t in open)
                t.Texts.Add(shown);
            Line(depth, line);
        }

        // Prints a container that can be tapped, with its content one level deeper.
        void Group(int depth, string line, Action tap, Action content)
        {
            var target = tap == null ? null : Line(depth, line, new Target { Name = null, Tap = tap });
            if (target != null)
                open.Add(target);
            content();
            if (target != null)
                open.Remove(target);
        }

        void Walk(Element element, int depth)
        {
            if (element is VisualElement ve)
            {
                if (!ve.IsVisible)
                    return;
                Enable(ve);
            }
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            Action tap = taps.Count == 0 || !view.IsEnabled ? null : () => taps.ForEach(t => t.SendTapped(view));
            switch (element)
            {
                case Button b:
                    Line(depth, $"Button {Quote(b.Text)}" + Disabled(b.IsEnabled), new Target { Name = b.Text, Tap = b.IsEnabled ? b.SendClicked : (Action)null });
                    return;
                case ImageButton ib:
                    Line(depth, $"ImageButton {Quote(Source(ib.Source))}" + Disabled(ib.IsEnabled), new Target { Name = Source(ib.Source), Tap = ib.IsEnabled ? ib.SendClicked : (Action)null });
                    return;
                case Entry en:
                    // Typing in an entry or editor sets the whole text at once and then sends
                    // Completed, so the app sees one text change and a return key, not one change
                    // per keystroke as on a phone.
                    Line(depth, $"Entry {Quote(en.Placeholder)} = {Quote(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}" + Disabled(en.IsEnabled),
                        new Target { Name = en.Placeholder, Type = !en.IsEnabled ? null : s => { en.Text = s; en.SendCompleted(); } });
                    return;
                case Editor ed:
                    Line(depth, $"Editor {Quote(ed.Placeholder)} = {Quote(ed.Text)}" + Disabled(ed.IsEnabled),
                        new Target { Name = ed.Placeholder, Type = !ed.IsEnabled ? null : s => { ed.Text = s; ed.SendCompleted(); } });
                    return;
                case SearchBar sb:
                    // Typing in a search bar also presses its search button.
                    Line(depth, $"SearchBar {Quote(sb.Placeholder)} = {Quote(sb.Text)}" + Disabled(sb.IsEnabled),
                        new Target { Name = sb.Placeholder, Type = !sb.IsEnabled ? null : s => { sb.Text = s; ((ISearchBarController)sb).OnSearchButtonPressed(); } });
                    return;
                case Switch sw:
                    Line(depth, "Switch " + (sw.IsToggled ? "on" : "off") + Disabled(sw.IsEnabled), new Target { Tap = sw.IsEnabled ? () => sw.IsToggled = !sw.IsToggled : (Action)null });
                    return;
                case CheckBox cb:
                    Line(depth, "CheckBox " + (cb.IsChecked ? "[x]" : "[ ]") + Disabled(cb.IsEnabled), new Target { Tap = cb.IsEnabled ? () => cb.IsChecked = !cb.IsChecked : (Action)null });
                    return;
                case RadioButton rb when rb.Content is string:
                    Line(depth, $"RadioButton {Quote((string)rb.Content)} " + (rb.IsChecked ? "(o)" : "( )") + Disabled(rb.IsEnabled), new Target { Name = (string)rb.Content, Tap = rb.IsEnabled ? () => rb.IsChecked = true : (Action)null });
                    return;
                case Picker p:
                    // Typing picks the item whose text matches case-insensitively; a text that is
                    // not in the list is refused.
                    Line(depth, $"Picker {Quote(p.Title)} = {Quote(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")} ({string.Join("|", p.Items)})" + Disabled(p.IsEnabled),
                        new Target { Name = p.Title, Type = !p.IsEnabled ? null : s => p.SelectedIndex = p.Items.IndexOf(p.Items.FirstOrDefault(i => string.Equals(i, s, StringComparison.OrdinalIgnoreCase)) ?? throw new CommandException($"\"{s}\" is not in the list")) });
                    return;
                case DatePicker dp:
                    Line(depth, $"DatePicker = {dp.Date:yyyy-MM-dd}" + Disabled(dp.IsEnabled), new Target { Type = !dp.IsEnabled ? null : s => dp.Date = DateTime.Parse(s) });
                    return;
                case Label l:
                    string label = l.Text ?? l.FormattedText?.ToString();
                    if (tap != null)
                        Line(depth, $"Label {Quote(label)}", new Target { Name = label, Tap = tap });
                    else if (!string.IsNullOrEmpty(label))
                        Plain(depth, $"Label {Quote(label)}", label);
                    foreach (var span in l.FormattedText?.Spans ?? Enumerable.Empty<Span>())
                    {
                        var spanTaps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                        if (spanTaps.Count > 0 && l.IsEnabled)
                            Line(depth + 1, $"Span {Quote(span.Text)}", new Target { Name = span.Text, Tap = () => spanTaps.ForEach(t => t.SendTapped(l)) });
                    }
                    return;
                case Image img when tap != null:
                    Line(depth, $"Image {Quote(Source(img.Source))}", new Target { Name = Source(img.Source), Tap = tap });
                    return;
                case WebView wv:
                    Line(depth, "WebView:");
                    foreach (var shownText in WebText(wv.Source))
                        Plain(depth + 1, Quote(shownText), shownText);
                    return;
                case Image img when img.Source is FileImageSource file && !string.IsNullOrEmpty(file.File):
                    Plain(depth, $"Image {Quote(file.File)}", file.File);
                    return;
                case RefreshView rv when tap == null:
                    // Tapping it stands for the pull that starts a refresh.
                    Line(depth, "RefreshView" + (rv.IsRefreshing ? " (refreshing)" : "") + Disabled(rv.IsEnabled),
                        new Target { Name = "RefreshView", Tap = rv.IsEnabled ? () => rv.IsRefreshing = true : (Action)null });
                    if (rv.Content != null)
                        Walk(rv.Content, depth);
                    return;
                case TableView tv:
                    foreach (var section in tv.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Plain(depth, $"Section {Quote(section.Title)}", section.Title);
                        foreach (var cell in section)
                            WalkCell(tv, cell, depth, cell is ViewCell ? null : (Action<Cell>)(c => ((ITableViewController)tv).Model.RowSelected(c)));
                    }
                    return;
                case ListView lv:
                    Group(depth, "ListView:", tap, () => WalkList(lv, tap == null ? depth : depth + 1));
                    return;
                case ItemsView iv:
                    Group(depth, iv.GetType().Name + ":", tap, () => WalkItems(iv, tap == null ? depth : depth + 1));
                    return;
            }
            Group(depth, element.GetType().Name + ":", tap, () =>
            {
                if (tap == null && !(element is Layout))
                    return;
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, tap == null ? depth : depth + 1);
            });
        }

        // The text a web view shows: its HTML's text between tags, one line per element, or its URL.
        static IEnumerable<string> WebText(WebViewSource source) => source is HtmlWebViewSource h && h.Html != null
            ? Regex.Split(Regex.Replace(h.Html, "<(style|script)[^>]*>.*?</\\1>", "", RegexOptions.Singleline), "<[^>]+>").Select(t => WebUtility.HtmlDecode(t).Trim()).Where(t => t.Length > 0)
            : source is UrlWebViewSource u ? new[] { u.Url } : Enumerable.Empty<string>();

        static string ItemName(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text;

        static string Source(ImageSource source) => source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : source?.GetType().Name;

        void WalkList(ListView lv, int depth)
        {
            var controller = (IListViewController)lv;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, depth);
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            if (lv.IsGroupingEnabled)
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent != null)
                        WalkCell(lv, group.HeaderContent, depth, null);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        WalkCell(lv, group[i], depth, c => lv.NotifyRowTapped(gi, ii, c));
                    }
                }
            else
                for (int i = 0; i < items.Count; i++)
                {
                    int ii = i;
                    WalkCell(lv, items[i], depth, c => lv.NotifyRowTapped(ii, c));
                }
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, depth);
        }

        void WalkCell(View owner, Cell cell, int depth, Action<Cell> tapped)
        {
            // Each cell gets Appearing once, the first time it is printed, and never Disappearing,
            // where a phone's list sends both as rows scroll in and out of view.
            if (cellsShown.Add(cell))
            {
                ((ICellController)cell).SendAppearing();
                changed = true;
            }
            Action tap = tapped == null || !owner.IsEnabled || !cell.IsEnabled ? null : () => tapped(cell);
            string selected = tapped != null && owner is ListView lv && lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext) ? " (selected)" : "";
            switch (cell)
            {
                case TextCell tc:
                    Line(depth, $"{cell.GetType().Name} {Quote(tc.Text)} {Quote(tc.Detail)}{selected}", tap == null ? null : new Target { Name = tc.Text, Tap = tap });
                    break;
                case SwitchCell sc:
                    Line(depth, $"SwitchCell {Quote(sc.Text)} " + (sc.On ? "on" : "off"), new Target { Name = sc.Text, Tap = () => sc.On = !sc.On });
                    break;
                case EntryCell ec:
                    Line(depth, $"EntryCell {Quote(ec.Label)} = {Quote(ec.Text)}", new Target { Name = ec.Label, Type = s => { ec.Text = s; ec.SendCompleted(); } });
                    break;
                case ViewCell vc when vc.View != null:
                    Group(depth, $"ViewCell{selected}:", tap, () => Walk(vc.View, tap == null ? depth : depth + 1));
                    break;
            }
            // The actions a swipe or long press shows.
            foreach (var action in cell.ContextActions)
                Line(depth + 1, $"MenuItem {Quote(action.Text)}", new Target { Name = action.Text, Tap = ((IMenuItemController)action).Activate });
        }

        /// <summary>
        /// All items are built and printed at once, where a phone builds views only for the items
        /// on screen; a CarouselView prints only the item at its Position.
        /// </summary>
        void WalkItems(ItemsView iv, int depth)
        {
            var structured = iv as StructuredItemsView;
            if (structured != null)
                WalkExtra(iv, structured.Header, structured.HeaderTemplate, depth);
            var selectable = iv as SelectableItemsView;
            var groupable = iv as GroupableItemsView;
            var items = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (iv is CarouselView carousel)
                items = items.Skip(carousel.Position).Take(1).ToList();
            if (items.Count == 0)
                WalkExtra(iv, iv.EmptyView, iv.EmptyViewTemplate, depth);
            foreach (var item in items)
            {
                if (groupable != null && groupable.IsGrouped)
                {
                    WalkExtra(iv, item, groupable.GroupHeaderTemplate, depth);
                    foreach (var inner in ((IEnumerable)item).Cast<object>())
                        WalkItem(iv, selectable, inner, depth);
                    WalkExtra(iv, item, groupable.GroupFooterTemplate, depth);
                }
                else
                    WalkItem(iv, selectable, item, depth);
            }
            if (structured != null)
                WalkExtra(iv, structured.Footer, structured.FooterTemplate, depth);
        }

        void WalkItem(ItemsView iv, SelectableItemsView selectable, object item, int depth)
        {
            Action tap = null;
            string line = "Item:";
            if (selectable != null && selectable.SelectionMode != SelectionMode.None && iv.IsEnabled)
            {
                bool selected = selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item) : selectable.SelectedItems.Contains(item);
                line = selected ? "Item (selected):" : "Item:";
                tap = selectable.SelectionMode == SelectionMode.Single ? () => selectable.SelectedItem = item
                    : selected ? () => selectable.SelectedItems.Remove(item) : (Action)(() => selectable.SelectedItems.Add(item));
            }
            Group(depth, line, tap, () => WalkExtra(iv, item, iv.ItemTemplate, tap == null ? depth : depth + 1));
        }

        // Header, footer, empty view, group header or item: a view as it is, or built from its template for the value.
        void WalkExtra(ItemsView iv, object value, DataTemplate template, int depth)
        {
            if (value == null)
                return;
            if (value is View given)
            {
                if (given.Parent == null)
                    iv.AddLogicalChild(given);
                Walk(given, depth);
                return;
            }
            if (template == null)
            {
                Plain(depth, Quote(value.ToString()), value.ToString());
                return;
            }
            // Views built from a template are kept per items view and value across renders, so the
            // same value keeps its view; any not used in a render are removed as logical children
            // at its end.
            if (!usedItemViews.TryGetValue(iv, out var used))
                usedItemViews[iv] = used = new Dictionary<object, View>();
            if (!used.TryGetValue(value, out var view))
            {
                itemViews.TryGetValue(iv, out var old);
                if (old == null || !old.TryGetValue(value, out view))
                {
                    var selected = template is DataTemplateSelector selector ? selector.SelectTemplate(value, iv) : template;
                    view = selected.CreateContent() as View;
                    if (view == null)
                        return;
                    view.BindingContext = value;
                    iv.AddLogicalChild(view);
                    changed = true;
                }
                used[value] = view;
            }
            Walk(view, depth);
        }
    }

    // The platform's navigation under the Application: it holds the modal pages, and a new main page clears them,
    // as a phone's platform does when its root page is set. Pages are pushed in a NavigationPage, not here.
    sealed class ModalNavigation : INavigation
    {
        readonly List<Page> modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public void Clear() => modals.Clear();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            // Pushing adds the page at once and sends no Appearing here; Render sends it when it
            // next prints the screen.
            modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            return Task.FromResult(page);
        }

        static InvalidOperationException NoNavigationPage() => new InvalidOperationException("PushAsync is not supported globally, use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
        public void RemovePage(Page page) => throw NoNavigationPage();
        public Task<Page> PopAsync() => throw NoNavigationPage();
        public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
        public Task PopToRootAsync() => throw NoNavigationPage();
        public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
        public Task PushAsync(Page page) => throw NoNavigationPage();
        public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
    }
}

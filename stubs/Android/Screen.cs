// Stand-in for what Android's Forms renderers do with pages (no Android here): the page that Shell
// shows and each pushed popup is realised (content created, platform-enabled, laid out on the
// phone's screen, appearing/disappearing sent), collection items are created from their
// templates, scroll requests finish, and exported renderers get their element.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    static class Screen
    {
        static Page _shown;
        static readonly HashSet<Element> _realised = new HashSet<Element>();

        internal static void Forget()
        {
            _shown = null;
            _realised.Clear();
        }

        internal static Page Current =>
            PopupNavigation.Instance.PopupStack.LastOrDefault() ?? ShellPage ?? Application.Current?.MainPage;

        static Page ShellPage
        {
            get
            {
                if (!(Application.Current?.MainPage is Shell shell))
                    return null;
                var section = shell.CurrentItem?.CurrentItem;
                if (section?.CurrentItem == null)
                    return null;
                return ((IShellSectionController)section).PresentedPage
                    ?? ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            }
        }

        internal static void Realise()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                return;
            Enable(main, false);
            var page = ShellPage ?? main;
            if (page != _shown)
            {
                if (_shown != null && _shown != main)
                    _shown.SendDisappearing();
                _shown = page;
                Enable(page, true);
                page.SendAppearing();
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                Enable(popup, true);
        }

        static void Enable(Element root, bool layout)
        {
            if (!_realised.Add(root))
                return;
            foreach (var e in new[] { root }.Concat(root.Descendants()).ToList())
                Realise(e);
            root.DescendantAdded += (s, a) => Realise(a.Element);
            if (layout && root is Page page)
                page.Layout(new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height));
        }

        static void Realise(Element e)
        {
            if (e is VisualElement v)
                v.IsPlatformEnabled = true;
            if (!_realised.Add(e) || e is Page)
                return;
            if (e is ScrollView scroll)
                ((IScrollViewController)scroll).ScrollToRequested += (s, a) => Phone.Post(() =>
                {
                    var c = (IScrollViewController)scroll;
                    var p = a.Mode == ScrollToMode.Element
                        ? c.GetScrollPositionForElement((VisualElement)a.Element, a.Position)
                        : new Point(a.ScrollX, a.ScrollY);
                    c.SetScrolledPosition(p.X, p.Y);
                    c.SendScrollFinished();
                });
            if (e is ItemsView items)
                RealiseItems(items);
            // Only elements whose registered handler implements IVisualElementRenderer get a
            // renderer here, built with the application context. On Android, Xamarin.Forms instead
            // gives every visual element a renderer, using a default one where none is registered.
            var renderer = Registrar.Registered.GetHandlerType(e.GetType());
            if (renderer != null && typeof(IVisualElementRenderer).IsAssignableFrom(renderer))
                ((IVisualElementRenderer)System.Activator.CreateInstance(renderer, App.Application.Context)).SetElement((VisualElement)e);
        }

        /// <summary>One view per item, made from the item template, as the collection renderer does.</summary>
        static void RealiseItems(ItemsView items)
        {
            var made = new List<Element>();
            INotifyCollectionChanged observed = null;
            void Fill()
            {
                foreach (var old in made)
                    items.RemoveLogicalChild(old);
                made.Clear();
                // Every item gets a view from its template at once. The Android collection
                // renderer is built on RecyclerView and creates views only for the items on
                // screen.
                foreach (var item in items.ItemsSource ?? new object[0])
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector
                        ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    made.Add(view);
                    items.AddLogicalChild(view);
                }
            }
            void OnChanged(object s, NotifyCollectionChangedEventArgs a) => Phone.Post(Fill);
            void Observe()
            {
                if (observed != null)
                    observed.CollectionChanged -= OnChanged;
                observed = items.ItemsSource as INotifyCollectionChanged;
                if (observed != null)
                    observed.CollectionChanged += OnChanged;
            }
            items.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || a.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                {
                    Observe();
                    Fill();
                }
            };
            Observe();
            Fill();
        }

        internal static string Describe(Page page)
        {
            var text = new StringBuilder($"== {page?.GetType().Name ?? "(nothing on screen)"} ==");
            foreach (var e in page?.Descendants().OfType<VisualElement>() ?? Enumerable.Empty<VisualElement>())
            {
                if (!Visible(e))
                    continue;
                var shown = e switch
                {
                    Label l => l.Text ?? string.Concat(l.FormattedText?.Spans.Select(s => s.Text) ?? new string[0]),
                    Button b => $"[{b.Text}]",
                    Entry en => $"<{(string.IsNullOrEmpty(en.Text) ? en.Placeholder : en.Text)}>",
                    _ => null,
                };
                if (!string.IsNullOrWhiteSpace(shown))
                    text.Append($"\n  {e.GetType().Name}: {shown.Trim()}");
            }
            return text.ToString();
        }

        static bool Visible(Element e)
        {
            for (; e != null && !(e is Page); e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }
    }
}

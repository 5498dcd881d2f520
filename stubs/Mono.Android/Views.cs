// Stands in for the Android platform (Android.Views), which cannot run here. A view is a state holder; nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using AndroidHost;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        internal IOnClickListener ClickListener;
        internal IOnLongClickListener LongClickListener;
        internal int BackgroundResource;

        public View(Context context)
        {
            Context = context;
            Enabled = true;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var a = attrs as XmlAttributes;
            Id = a?.ResourceId("id") ?? 0;
            Visibility = a?.Get("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            BackgroundResource = a?.ResourceId("background") ?? 0;
        }

        public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            Enabled = true;
        }

        public event EventHandler Click;

        public Context Context { get; }

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; }

        public IViewParent Parent { get; internal set; }

        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null ? Device.Current.IsOnScreen(this) : ((View)Parent).IsShown);

        /// <summary>
        /// Every view reports a fixed 1080 by 1920 size, as does Display, where Android measures
        /// each view by its layout.
        /// </summary>
        public int Width => 1080;

        public int Height => 1920;

        public float Alpha { get; set; } = 1;

        public float TranslationX { get; set; }

        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

        /// <summary>
        /// Always null here, whereas an attached view on Android carries its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        internal Android.Graphics.Color? BackgroundColor;

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            BackgroundColor = null;
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
            BackgroundResource = 0;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            ClickListener = l;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            LongClickListener = l;
        }

        internal bool Clickable => ClickListener != null || Click != null;

        internal bool LongClickable => LongClickListener != null;

        /// <summary>
        /// The listener and the Click event are held apart and both run, whereas in the Android
        /// bindings Click is backed by the single click listener, so setting one replaces the
        /// other.
        /// </summary>
        public bool PerformClick()
        {
            if (ClickListener == null && Click == null)
            {
                return false;
            }
            ClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            return LongClickListener != null && LongClickListener.OnLongClick(this);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Find(v => v.Id == id);
        }

        internal virtual View Find(Func<View, bool> match)
        {
            return match(this) ? this : null;
        }

        public bool Post(Action action)
        {
            Device.Current.Post(action);
            return true;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        // What the device console shows of this view beside its type and id.
        internal virtual string Describe()
        {
            return null;
        }

        internal virtual IEnumerable<View> VisibleChildren => Enumerable.Empty<View>();

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }
    }

    public interface IViewParent
    {
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => Children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < Children.Count ? Children[index] : null;
        }

        public virtual void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public virtual void RemoveView(View view)
        {
            if (Children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in Children.ToList())
            {
                RemoveView(child);
            }
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        internal override View Find(Func<View, bool> match)
        {
            return match(this) ? this : Children.Select(c => c.Find(match)).FirstOrDefault(v => v != null);
        }

        internal override IEnumerable<View> VisibleChildren => Children;
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public int Width => 1080;

        public int Height => 1920;
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000,
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = AppResources.InflateLayout(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : IDisposable
    {
        int ItemId { get; }

        string TitleFormatted { get; }

        bool IsVisible { get; }

        IMenuItem SetVisible(bool visible);
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal AndroidX.Core.View.ActionProvider ActionProvider;

        public int ItemId { get; set; }

        public string TitleFormatted { get; set; }

        public bool IsVisible { get; set; } = true;

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        internal MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            AppResources.InflateMenu(context, menuRes, (Menu)menu);
        }
    }
}

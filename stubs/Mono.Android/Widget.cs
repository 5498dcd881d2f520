// Stands in for the Android platform (Android.Widget), which cannot run here. Widgets hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            text = (attrs as XmlAttributes)?.Get("text") ?? "";
        }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                // Passes a before count of 0 whatever the old text's length was. Android reports
                // the old text's length as the before count when text is replaced.
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, 0, text.Length));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Stored only in this stub: Describe shows the raw text. Android displays the text after
        /// this transformation, such as password dots.
        /// </summary>
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        internal override string Describe() => "\"" + Text.Replace("\r", "").Replace("\n", "\\n") + "\"";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += (s, e) => Checked = !Checked;
        }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        internal override string Describe() => (isChecked ? "[x] " : "[ ] ") + base.Describe();

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        internal int ImageResource;
        internal Android.Graphics.Bitmap ImageBitmap;

        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ImageResource = (attrs as XmlAttributes)?.ResourceId("src") ?? 0;
        }

        public ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Android.Graphics.Drawables.Drawable Drawable => ImageBitmap != null ? new Android.Graphics.Drawables.BitmapDrawable(ImageBitmap) : ImageResource != 0 ? new Android.Graphics.Drawables.Drawable(ImageResource) : null;

        public virtual void SetImageResource(int resId)
        {
            ImageResource = resId;
            ImageBitmap = null;
        }

        public virtual void SetImageBitmap(Android.Graphics.Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResource = 0;
        }

        internal override string Describe()
        {
            return ImageBitmap != null ? "[bitmap " + ImageBitmap.Width + "x" + ImageBitmap.Height + "]" : ImageResource != 0 ? "[" + AppResources.Name("drawable", ImageResource) + "]" : null;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Max = int.TryParse((attrs as XmlAttributes)?.Get("max"), out var max) ? max : 100;
            Indeterminate = (attrs as XmlAttributes)?.Get("style")?.Contains("Horizontal") != true;
        }

        internal bool Indeterminate;

        /// <summary>
        /// Not clamped in this stub, so a value above Max or below zero is kept and shown by
        /// Describe. Android's ProgressBar clamps the progress into its range.
        /// </summary>
        public virtual int Progress { get; set; }

        public int Max { get; set; }

        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }

        internal override string Describe() => Indeterminate ? "(busy)" : Progress + "/" + Max;
    }

    public class AbsSeekBar : ProgressBar
    {
        public AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Indeterminate = false;
        }
    }

    public class SeekBar : AbsSeekBar
    {
        IOnSeekBarChangeListener listener;

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l)
        {
            listener = l;
        }

        // The user drags the thumb to a position.
        internal void Drag(int progress)
        {
            listener?.OnStartTrackingTouch(this);
            Progress = Math.Max(0, Math.Min(Max, progress));
            listener?.OnProgressChanged(this, Progress, true);
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, true));
            listener?.OnStopTrackingTouch(this);
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Keeps none of its arguments in this stub; Xamarin.Android's event args expose the
            /// SeekBar, Progress and FromUser.
            /// </summary>
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
            }
        }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);

            void OnStartTrackingTouch(SeekBar seekBar);

            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The duration is ignored in this stub. On Android it decides whether the toast stays
            // for a short or a long time.
            return new Toast { text = text };
        }

        public void Show()
        {
            Device.Current.ShowToast(text);
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }

    public enum TranscriptMode
    {
        Normal = 1,
    }

    public interface IAdapter
    {
        int Count { get; }
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public virtual int ViewTypeCount => 1;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position) => 0;

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public BaseAdapter()
        {
        }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => null;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Always 0 in this stub, where every row is laid out. Android's list gives the position of
        /// the first row on screen.
        /// </summary>
        public int FirstVisiblePosition => 0;

        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick?.Invoke(this, e);
            return ItemLongClick != null && e.Handled;
        }

        internal void PerformItemSelected(int position)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Keeps none of its arguments in this stub; Xamarin.Android's args expose Parent,
            /// View, Position and Id.
            /// </summary>
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract T Adapter { get; set; }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        public TranscriptMode TranscriptMode { get; set; }
    }

    // Every row is laid out at once; SetSelection records the row the list is scrolled to.
    public class ListView : AbsListView
    {
        IListAdapter adapter;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.Changed -= Layout;
                }
                adapter = value;
                if (adapter is BaseAdapter added)
                {
                    added.Changed += Layout;
                }
                Layout();
            }
        }

        public int HeaderViewsCount => 0;

        internal int SelectionPosition;

        public void SetSelection(int position)
        {
            SelectionPosition = position;
        }

        // Rows are made again by the adapter; a row keeps its view when its view type is unchanged, as ListView recycles.
        void Layout()
        {
            var a = adapter as BaseAdapter;
            var old = Children.ToList();
            var oldTypes = RowTypes;
            RemoveAllViews();
            RowTypes = new List<int>();
            for (int i = 0; a != null && i < a.Count; i++)
            {
                int type = a.GetItemViewType(i);
                AddView(a.GetView(i, i < old.Count && oldTypes[i] == type ? old[i] : null, this));
                RowTypes.Add(type);
            }
        }

        List<int> RowTypes = new List<int>();

        internal override string Describe() => SelectionPosition > 0 ? "(scrolled to row " + SelectionPosition + ")" : null;
    }

    // Shows the selected item; the console's "item" selects another.
    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override ISpinnerAdapter Adapter { get; set; }

        public int SelectedItemPosition { get; private set; }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            // Raises ItemSelected on every call, even for the position already selected. Android's
            // Spinner notifies only when the selection changes.
            PerformItemSelected(position);
        }

        internal override string Describe() => Adapter is ArrayAdapter a && a.Count > 0 ? "\"" + a.GetItem(SelectedItemPosition) + "\"" : null;
    }

    // The items' views are plain TextViews, whatever the item layout.
    public class ArrayAdapter : BaseAdapter, ISpinnerAdapter
    {
        readonly Context context;
        readonly string[] items;

        ArrayAdapter(Context context, string[] items)
        {
            this.context = context;
            this.items = items;
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
        {
            return new ArrayAdapter(context, context.Resources.GetStringArray(textArrayResId));
        }

        public override int Count => items.Length;

        public override Java.Lang.Object GetItem(int position) => items[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return new TextView(context) { Text = items[position] };
        }
    }

    public class ShareActionProvider : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor keeps none of its arguments in this stub. Xamarin.Android's version
        /// exposes them as Text, Start, BeforeCount and AfterCount.
        /// </summary>
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
        }
    }
}

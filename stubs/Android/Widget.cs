// Stand-in for Mono.Android's Android.Widget and the support library's DrawerLayout: widgets that keep their state, adapter views that build their rows from the adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidHost;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual string Text { get; set; }

		public virtual void SetTextColor(Color color) { }
		public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { }

		/// <summary>
		/// The unit is ignored and the size is kept as given, unlike Android, which converts it to
		/// pixels, so TextSize reads back in pixels there.
		/// </summary>
		public virtual void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = size;
		}

		public virtual float TextSize { get; set; }
		public virtual GravityFlags Gravity { get; set; }
		public virtual void SetAllCaps(bool allCaps) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual bool Checked { get; set; }

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual void SetImageResource(int resId)
		{
			imageResource = resId;
		}

		/// <summary>
		/// Drawables and bitmaps are dropped in this stub, while Android shows them.
		/// </summary>
		public virtual void SetImageDrawable(Drawable drawable) { }
		public virtual void SetImageBitmap(Bitmap bm) { }
		public void SetColorFilter(Color color) { }
		public virtual void SetAlpha(int alpha) { }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// Any value is kept here, whereas Android clamps Progress to the range from zero to the
		/// maximum.
		/// </summary>
		public virtual int Progress { get; set; }
	}

	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public interface ISpinnerAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual void NotifyDataSetChanged()
		{
			var h = Changed;
			if (h != null)
				h();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	// Rows are built from the adapter on the UI loop after a change, and on demand.
	public abstract class AdapterView : ViewGroup
	{
		IAdapter adapter;
		bool dirty;
		int selected = -1, reported = -1;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal IAdapter RawAdapter
		{
			get { return adapter; }
			set
			{
				var old = adapter as BaseAdapter;
				if (old != null)
					old.Changed -= Invalidated;
				adapter = value;
				var b = adapter as BaseAdapter;
				if (b != null)
					b.Changed += Invalidated;
				selected = adapter != null && adapter.Count > 0 ? 0 : -1;
				reported = -1;
				foreach (var c in children)
					c.Parent = null;
				children.Clear();
				Invalidated();
			}
		}

		internal void Invalidated()
		{
			if (dirty)
				return;
			dirty = true;
			Host.Post(() => { if (dirty) BuildRows(); });
		}

		internal void BuildRows()
		{
			dirty = false;
			var rows = new List<View>();
			int n = adapter == null ? 0 : adapter.Count;
			// A row is built for every position, unlike Android's ListView, which only builds rows
			// for the positions on screen.
			for (int i = 0; i < n; i++)
			{
				var old = i < children.Count ? children[i] : null;
				if (old != null)
					old.Parent = null;
				var row = adapter.GetView(i, old, this);
				if (row.Parent != null && row.Parent != this)
					((ViewGroup)row.Parent).RemoveView(row);
				row.Parent = this;
				rows.Add(row);
			}
			foreach (var c in children.Except(rows))
				c.Parent = null;
			children.Clear();
			children.AddRange(rows);
			if (selected >= n)
				selected = n - 1;
			if (selected != reported && selected >= 0)
			{
				reported = selected;
				var h = ItemSelected;
				if (h != null)
					h(this, new ItemSelectedEventArgs(this, children[selected], selected, adapter.GetItemId(selected)));
			}
		}

		internal void ClickItem(int position)
		{
			if (dirty)
				BuildRows();
			var h = ItemClick;
			if (h != null)
				h(this, new ItemClickEventArgs(this, children[position], position, adapter.GetItemId(position)));
		}

		internal void Select(int position)
		{
			selected = position;
			Invalidated();
		}

		public virtual int Count { get { return adapter == null ? 0 : adapter.Count; } }
		public virtual int SelectedItemPosition { get { return selected; } }

		public virtual View SelectedView
		{
			get
			{
				if (dirty)
					BuildRows();
				return selected >= 0 && selected < children.Count ? children[selected] : null;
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

			public AdapterView Parent { get; set; }
			public View View { get; set; }
			public int Position { get; set; }
			public long Id { get; set; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; set; }
			public View View { get; set; }
			public int Position { get; set; }
			public long Id { get; set; }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : IAdapter
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public abstract T Adapter { get; set; }
		public abstract void SetSelection(int position);
	}

	public abstract class AbsListView : AdapterView<IListAdapter>
	{
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void InvalidateViews()
		{
			Invalidated();
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override IListAdapter Adapter { get { return (IListAdapter)RawAdapter; } set { RawAdapter = value; } }

		/// <summary>
		/// Does nothing in this stub, while Android's ListView moves its selection to the position.
		/// </summary>
		public override void SetSelection(int position)
		{
		}
	}

	public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
	{
		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override ISpinnerAdapter Adapter { get { return (ISpinnerAdapter)RawAdapter; } set { RawAdapter = value; } }

		public override void SetSelection(int position)
		{
			Select(position);
		}
	}

	public class Gallery : AbsSpinner
	{
		public Gallery(Context context) : base(context) { }
		public Gallery(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
	}

	public enum LayoutRules
	{
		Below = 3,
		AlignParentBottom = 12,
		CenterHorizontal = 14,
		CenterVertical = 15
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual void SetGravity(GravityFlags gravity) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }

			/// <summary>
			/// Rules are not recorded here, unlike Android, which applies them when laying out.
			/// </summary>
			public virtual void AddRule(LayoutRules verb) { }
			public virtual void AddRule(LayoutRules verb, int subject) { }
		}
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual Orientation Orientation { get; set; }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
		}
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context) { }
		public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			/// <summary>
			/// x and y are dropped here, while Android keeps them as the view's position.
			/// </summary>
			public LayoutParams(int w, int h, int x, int y) : base(w, h) { }
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// The context and duration are ignored, and Show only records the text in Host.Toasts,
		/// where Android would show it on screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast { text = text };
		}

		public virtual void Show()
		{
			lock (Host.Toasts)
				Host.Toasts.Add(text);
		}
	}
}

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<Android.Views.View> open = new HashSet<Android.Views.View>();

		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public virtual void CloseDrawer(Android.Views.View drawerView) { open.Remove(drawerView); }
		/// <summary>
		/// Any view is recorded as open at once, unlike Android, which throws for a view that is
		/// not a drawer and animates the opening.
		/// </summary>
		public virtual void OpenDrawer(Android.Views.View drawerView) { open.Add(drawerView); }
		public virtual bool IsDrawerOpen(Android.Views.View drawer) { return open.Contains(drawer); }
	}
}

// Stand-in for Mono.Android's Android.Views, Android.Views.Animations and Android.Views.InputMethods: a view tree that keeps its state, layouts inflated from the app's Resources/layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public class ContextThemeWrapper : ContextWrapper
	{
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum LayerType
	{
		Software = 1
	}

	[Flags]
	public enum GravityFlags
	{
		Top = 48,
		CenterVertical = 16,
		CenterHorizontal = 1,
		Center = CenterHorizontal | CenterVertical
	}

	[Flags]
	public enum SystemUiFlags
	{
		HideNavigation = 2,
		Fullscreen = 4,
		LayoutHideNavigation = 512,
		LayoutFullscreen = 1024,
		ImmersiveSticky = 4096
	}

	public enum WindowFeatures
	{
		NoTitle = 1
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 1024
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; set; }

		/// <summary>
		/// Empty in this stub: the event's coordinates are never shifted, unlike Android, where
		/// OffsetLocation moves them by the given deltas.
		/// </summary>
		public void OffsetLocation(float deltaX, float deltaY)
		{
		}
	}

	public interface IViewParent : IJavaObject
	{
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		internal string idName;
		internal Context context;
		internal int imageResource;
		readonly List<EventHandler> clicks = new List<EventHandler>();

		public View(Context context)
		{
			this.context = context;
			Id = NoId;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public event EventHandler Click
		{
			add { clicks.Add(value); }
			remove { clicks.Remove(value); }
		}

		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		internal bool HasClick { get { return clicks.Count > 0 || Touch != null; } }

		// The device's touch: down and up to Touch handlers, then a click unless a handler took it.
		internal void Tap()
		{
			if (!Enabled)
				return;
			var t = Touch;
			if (t != null)
			{
				var down = new TouchEventArgs(false, new MotionEvent { Action = MotionEventActions.Down });
				t(this, down);
				var up = new TouchEventArgs(false, new MotionEvent { Action = MotionEventActions.Up });
				t(this, up);
				if (down.Handled || up.Handled)
					return;
			}
			PerformClick();
		}

		/// <summary>
		/// Only the view's own Touch handlers run here, with no dispatch to children for a
		/// ViewGroup and no click, unlike Android's touch dispatch.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			var t = Touch;
			if (t == null)
				return false;
			var args = new TouchEventArgs(false, e);
			t(this, args);
			return args.Handled;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			BackgroundColor = color;
		}

		internal Color? BackgroundColor;

		/// <summary>
		/// Does nothing in this stub, so the view keeps no background drawable, unlike Android,
		/// which sets it.
		/// </summary>
		public virtual void SetBackgroundDrawable(Drawable d)
		{
		}

		public virtual ViewStates Visibility { get; set; }
		public IViewParent Parent { get; internal set; }

		public View FindViewById(int id)
		{
			return id == NoId ? null : FindView(id);
		}

		internal virtual View FindView(int id)
		{
			return Id == id ? this : null;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public virtual Resources Resources { get { return Resources.Instance; } }

		public virtual void SetLayerType(LayerType layerType, Paint paint)
		{
		}

		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
		public virtual Java.Lang.Object Tag { get; set; }

		bool enabled = true;
		public virtual bool Enabled { get { return enabled; } set { enabled = value; } }
		public virtual bool Focusable { get; set; }
		public virtual bool FocusableInTouchMode { get; set; }
		public virtual bool Selected { get; set; }
		public virtual bool HasFocus { get { return focused; } }
		bool focused;

		/// <summary>
		/// Always returns true and never takes focus from another view or checks Focusable, unlike
		/// Android, which returns false for a view that cannot take focus.
		/// </summary>
		public bool RequestFocus()
		{
			if (!focused)
			{
				focused = true;
				var h = FocusChange;
				if (h != null)
					h(this, new FocusChangeEventArgs(true));
			}
			return true;
		}

		public virtual void Invalidate()
		{
		}

		int scrollY;
		public virtual int ScrollY
		{
			get { return scrollY; }
			// The horizontal scroll is always passed as 0 here, since this stub keeps no ScrollX.
			set { int old = scrollY; scrollY = value; if (old != value) OnScrollChanged(0, value, 0, old); }
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}
		public virtual int Id { get; set; }
		public virtual Animation Animation { get; set; }

		// Start and end are raised from the UI loop, after the caller has returned, as on Android.
		public virtual void StartAnimation(Animation animation)
		{
			Animation = animation;
			Host.Post(() =>
			{
				animation.RaiseStart();
				animation.RaiseEnd();
			});
		}

		public virtual bool PerformClick()
		{
			if (clicks.Count == 0)
				return false;
			foreach (var h in clicks.ToArray())
				h(this, EventArgs.Empty);
			return true;
		}

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		public virtual SystemUiFlags SystemUiVisibility { get; set; }

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public MotionEvent Event { get; set; }
			public bool Handled { get; set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; private set; }
		}
	}

	public abstract class ViewGroup : View, IViewParent
	{
		internal readonly List<View> children = new List<View>();

		protected ViewGroup(Context context) : base(context)
		{
		}

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal override View FindView(int id)
		{
			if (Id == id)
				return this;
			foreach (var c in children.ToArray())
			{
				var v = c.FindView(id);
				if (v != null)
					return v;
			}
			return null;
		}

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view))
				view.Parent = null;
		}

		public virtual void RemoveAllViews()
		{
			foreach (var c in children)
				c.Parent = null;
			children.Clear();
		}

		public virtual void AddView(View child)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			children.Add(child);
			child.Parent = this;
		}

		public virtual int ChildCount { get { return children.Count; } }

		public virtual View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			/// <summary>
			/// Width and height are ignored in this stub; Android's LayoutParams keeps them as
			/// Width and Height.
			/// </summary>
			public LayoutParams(int width, int height)
			{
			}
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public int TopMargin;
		}
	}

	// Builds view trees from the app's Resources/layout/<name>.xml.
	public class LayoutInflater : Java.Lang.Object
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		readonly Context context;

		internal LayoutInflater(Context context)
		{
			this.context = context;
		}

		public virtual View Inflate(int resource, ViewGroup root)
		{
			var file = Host.ResourceFile("layout", resource);
			var v = Build(XDocument.Load(file).Root, root);
			if (root == null)
				return v;
			if (v != root)
				root.AddView(v);
			return root;
		}

		View Build(XElement e, ViewGroup parent)
		{
			var name = e.Name.LocalName;
			if (name == "merge")
			{
				foreach (var c in e.Elements())
					parent.AddView(Build(c, parent));
				return parent;
			}
			if (name == "include")
			{
				var layout = (string)e.Attribute("layout");
				var inc = Build(XDocument.Load(Host.ResourceFile("layout", Host.ResourceId("Layout", layout.Substring(layout.IndexOf('/') + 1)))).Root, parent);
				SetId(inc, (string)e.Attribute(XName.Get("id", AndroidNs)));
				return inc;
			}
			var type = ViewType(name, e.HasElements);
			var attrs = new AttributeSet(e);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			View v;
			try
			{
				v = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs }) : (View)Activator.CreateInstance(type, context);
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
			Apply(v, e);
			var group = v as ViewGroup;
			if (group != null)
			{
				foreach (var c in e.Elements())
				{
					var child = Build(c, group);
					if (child != group)
						group.AddView(child);
				}
			}
			return v;
		}

		static void SetId(View v, string id)
		{
			if (string.IsNullOrEmpty(id) || id.StartsWith("@android:"))
				return;
			v.idName = id.Substring(id.IndexOf('/') + 1);
			v.Id = Host.ResourceIdOrNone("Id", v.idName);
		}

		static void Apply(View v, XElement e)
		{
			foreach (var a in e.Attributes().Where(a => a.Name.NamespaceName == AndroidNs))
			{
				var s = a.Value;
				switch (a.Name.LocalName)
				{
					case "id":
						SetId(v, s);
						break;
					case "text":
						var tv = v as Android.Widget.TextView;
						if (tv != null)
							tv.Text = s.StartsWith("@string/") ? Host.GetString(Host.ResourceId("String", s.Substring(8))) : s.Replace("\\n", "\n").Replace("\\'", "'");
						break;
					case "tag":
						v.Tag = s;
						break;
					case "visibility":
						v.Visibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
						break;
					case "enabled":
						v.Enabled = s != "false";
						break;
					case "checked":
						var cb = v as Android.Widget.CompoundButton;
						if (cb != null)
							cb.Checked = s == "true";
						break;
					case "src":
						if (s.StartsWith("@drawable/"))
							v.imageResource = Host.ResourceId("Drawable", s.Substring(10));
						break;
				}
			}
		}

		// A full class name gives the app's own view (or a support view); a plain name a widget of this stand-in.
		static Type ViewType(string name, bool hasChildren)
		{
			lock (types)
			{
				Type t;
				if (types.TryGetValue(name, out t))
					return t;
				var own = typeof(View).Assembly.GetTypes().Where(x => x.IsPublic && typeof(View).IsAssignableFrom(x));
				if (name.Contains("."))
				{
					t = Host.AppTypes.Concat(own).FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
					if (t == null)
						throw new InflateException("Binary XML file: Error inflating class " + name);
				}
				else
				{
					t = own.FirstOrDefault(x => x.Name == name && !x.IsAbstract && (x.Namespace == "Android.Widget" || x.Namespace == "Android.Webkit" || x.Namespace == "Android.Views"));
					if (t == null)
						t = hasChildren ? typeof(Android.Widget.LinearLayout) : typeof(View);
				}
				types[name] = t;
				return t;
			}
		}

		class AttributeSet : Java.Lang.Object, IAttributeSet
		{
			readonly XElement e;

			public AttributeSet(XElement e)
			{
				this.e = e;
			}

			public string GetAttributeValue(string namespaceURI, string name)
			{
				return (string)e.Attribute(XName.Get(name, namespaceURI ?? ""));
			}
		}
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message)
		{
		}
	}

	public abstract class Window : Java.Lang.Object
	{
		public abstract View DecorView { get; }

		public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
		}
	}

	// The activity's window: a decor view holding the content frame (android.R.id.content).
	internal class HostWindow : Window
	{
		readonly Android.Widget.FrameLayout decor;
		internal readonly Android.Widget.FrameLayout Content;

		public HostWindow(Context context)
		{
			decor = new Android.Widget.FrameLayout(context);
			Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
			decor.AddView(Content);
		}

		public override View DecorView { get { return decor; } }
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get { return new Display(); } }
	}

	public class Display : Java.Lang.Object
	{
		public virtual void GetMetrics(DisplayMetrics outMetrics)
		{
			Host.Metrics.CopyTo(outMetrics);
		}

		public virtual void GetRealMetrics(DisplayMetrics outMetrics)
		{
			Host.Metrics.CopyTo(outMetrics);
		}

		public virtual void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}

		public virtual int Width { get { return Host.Metrics.WidthPixels; } }
		public virtual int Height { get { return Host.Metrics.HeightPixels; } }
	}

	public interface IMenu : IJavaObject
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IMenuItem : IJavaObject
	{
		IMenuItem SetIcon(int iconRes);
		int ItemId { get; }
	}

	internal class HostMenu : Java.Lang.Object, IMenu
	{
		internal readonly List<HostMenuItem> Items = new List<HostMenuItem>();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var m = new HostMenuItem { ItemId = itemId, Title = title, Order = order };
			Items.Add(m);
			return m;
		}
	}

	internal class HostMenuItem : Java.Lang.Object, IMenuItem
	{
		internal string Title;
		internal int Order;

		public IMenuItem SetIcon(int iconRes)
		{
			return this;
		}

		public int ItemId { get; set; }
	}
}

namespace Android.Views.Animations
{
	public interface IInterpolator : IJavaObject
	{
	}

	public class AccelerateInterpolator : Java.Lang.Object, IInterpolator
	{
	}

	public class DecelerateInterpolator : Java.Lang.Object, IInterpolator
	{
	}

	public abstract class Animation : Java.Lang.Object
	{
		public virtual long Duration { get; set; }
		public virtual bool FillAfter { get; set; }
		public virtual IInterpolator Interpolator { get; set; }

		public event EventHandler<AnimationStartEventArgs> AnimationStart;
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		internal void RaiseStart()
		{
			var h = AnimationStart;
			if (h != null)
				h(this, new AnimationStartEventArgs(this));
		}

		internal void RaiseEnd()
		{
			var h = AnimationEnd;
			if (h != null)
				h(this, new AnimationEndEventArgs(this));
		}

		public class AnimationStartEventArgs : EventArgs
		{
			public AnimationStartEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation)
			{
				Animation = animation;
			}

			public Animation Animation { get; private set; }
		}
	}

	public class AlphaAnimation : Animation
	{
		/// <summary>
		/// The alpha values are ignored in this stub, so the animation changes no transparency.
		/// </summary>
		public AlphaAnimation(float fromAlpha, float toAlpha)
		{
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags
	{
		Implicit = 1
	}

	public sealed class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Always returns true and shows nothing in this stub, unlike Android, where the result
		/// tells whether the request succeeded.
		/// </summary>
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			return true;
		}
	}
}

/*
 * Applies theme options to Norralor.Resources colors whenever the theme changes, and hands the
 * shell stub popups and a stub toolbar. The progress popup wraps an Android ProgressDialog whose
 * text is TitleText or a default message. ShowWhileExecutingEx shows that dialog on the main
 * thread, runs the work through Threading.InvokeOnWorkerThread, then hides it and calls the
 * completion callback. The status popup and command bar do nothing, and each getter returns a new
 * instance.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Cymetra.Interfaces;
using Cyvetix.Folio.Api;
using Cymetra.UI;
using System.Collections.Generic;
using Cymetra;

namespace folio_android
{
	public class ShellController : Cyvetix.Folio.Controllers.ShellController
	{
		public override void OnThemeChanged(Theme theme)
		{
			base.OnThemeChanged(theme);

			// A null theme skips every color update, so the previous colors stay in effect.
			if (theme != null)
			{
                Norralor.Resources.ColorCaption = theme.Options.GetAsColor("caption-color", Color.DarkGray);

                Norralor.Resources.ColorSelectorBackground = theme.Options.GetAsColor("toolbar-color", Color.DarkGray);
                // The menu title copies the caption color, so it follows caption-color.
                Norralor.Resources.ColorMenuTitle = Norralor.Resources.ColorCaption;
                Norralor.Resources.ColorStatus = theme.Options.GetAsColor("status-color", Color.DarkGray);
                Norralor.Resources.ColorBackground = theme.Background.Color;

                // for home page
                var darkness = Norralor.Globals.Dashboard.Options.GetAsInt("background-darkness", 0);
                // The darkness option is read in tenths: 5 gives an alpha of 0.5, and the default
                // 0 gives a fully transparent overlay.
                Norralor.Resources.ColorHomeOverlay = Color.FromRGBA(0f, 0f, 0f, darkness / 10f);
			}
		}

		public override IPopupProgress GetNewProgressPopup()
		{
			return new DummyPopupProgress();
		}

		public override IPopupProgress GetCurrentProgressPopup()
		{
			// This also builds a new instance, so it does not hold a dialog shown through an
			// earlier popup.
			return new DummyPopupProgress();
		}

		public override IToolbar CommandBar
		{
			get { return new DummyCommandBar(); }
		}

		public override IPopupStatus StatusPopup
		{
			get { return new DummyPopupStatus(); }
		}
	}

	public class DummyPopupStatus : IPopupStatus
	{
		public void Hide(bool animate) { }
		public void Show(string s, IconType iconType, int i) { }
		public void Show(string s, IconType iconType) { }
		public void Show(string s, int i) { }
		public void Show(string s) { }
		public void ShowCreated(string s) { }
		public void ShowAction(string s) { }
		public void ShowFailed(string s) { }
		public void ShowSuccess(string s) { }
	}

	public class DummyPopupProgress : IPopupProgress
	{
		public string TitleText { get; set; }
		public string DetailText { get; set; }

		/// <summary>
		/// Null means this instance shows no dialog, which is what IsVisible reports.
		/// </summary>
		private ProgressDialog m_pd;

		public void Show(bool animate)
		{
			Console.WriteLine("Entering ShellController:Show()");

			// Any dialog this instance already shows is dismissed first, so only one is ever held.
			Hide(false);

			try
			{
                if (TitleText != null)
                {
					m_pd = ProgressDialog.Show(App.Current, null, TitleText);
                }
                else
                {
					m_pd = ProgressDialog.Show(App.Current, null, "Working...please wait");
                }
			}
			catch (Exception)
			{
				// If showing fails, the popup reports itself as not visible.
				m_pd = null;
			}
		}

		public bool IsVisible
		{
			get { return m_pd != null; }
		}

		public void Show(Context context, bool animate)
		{
			Console.WriteLine("Entering ShellController:Show()");

			Hide(false);

			try
			{
				if (TitleText != null)
				{
					m_pd = ProgressDialog.Show(context, null, TitleText);
				}
				else
				{
					m_pd = ProgressDialog.Show(context, null, "Working...please wait");
				}
			}
			catch (Exception)
			{
				m_pd = null;
			}
		}

		public void Hide(bool animate)
		{
			Console.WriteLine("Entering ShellController:Hide()");

			if (m_pd != null)
			{
				try
				{
					m_pd.Dismiss();
					m_pd = null;
				}
				catch (Exception ex)
				{
					// The field is cleared even when Dismiss throws, so IsVisible turns false
					// either way.
					Android.Util.Log.Debug("Vanity", "Exception: " + ex.Message);

					m_pd = null;
				}
			}
		}

		public float Progress { get; set; }
		public PopupProgressMode Mode { get; set; }

		public void ShowWhileExecuting(Action method, bool animated)
		{
			// Runs the work synchronously on the calling thread and shows no dialog.
			if (method != null)
				method();
		}

		public void ShowWhileExecutingEx(Action method, Action finishedMethod, bool animated)
		{
			Threading.InvokeOnMainThread(() =>
			{
				Show(animated);

				// The second callback passed here hides the dialog and then calls finishedMethod.
				Threading.InvokeOnWorkerThread(() =>
				{
				if (method != null)
					method();
				}, () =>
				{
				Hide(animated);

				if (finishedMethod != null)
					finishedMethod();
				});
			});
		}
	}

	class DummyCommandBar : IToolbar
	{
		/// <summary>
		/// The list is static and shared by all instances, and Items copies it into a new array on
		/// each read.
		/// </summary>
		private static List<ToolbarButton> _items = new List<ToolbarButton>();

		public void SetItems(ToolbarButton[] items, bool animate)
		{
		}

		public void ClearItems()
		{
		}

		public ToolbarButton[] Items
		{
			get { return _items.ToArray(); }
		}
	}
}

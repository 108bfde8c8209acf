/*
 * Declares contracts for a modal progress popup, a status banner and a toolbar. They use IconType
 * and ToolbarButton from Cymetra.UI and PopupProgressMode from Cymetra.
 */
using System;
using Cymetra.UI;

namespace Cymetra.Interfaces
{
	/// <summary>
	/// A modal progress popup.
	/// </summary>
	public interface IPopupProgress
	{
		string TitleText { get; set; }
		string DetailText { get; set; }
		PopupProgressMode Mode { get; set; }
		float Progress { get; set; }
		void Show(bool animate);
		void Hide(bool animate);
		void ShowWhileExecuting(Action method, bool animate);
	}

	/// <summary>
	/// A transient status banner.
	/// </summary>
	public interface IPopupStatus
	{
		void Show(string text);
		void Show(string text, int seconds);
		void Show(string text, IconType icon);
		void Show(string text, IconType icon, int seconds);
		void Hide(bool animate);
		void ShowCreated(string text);
		void ShowAction(string text);
		void ShowFailed(string text);
		void ShowSuccess(string text);
	}

	/// <summary>
	/// A toolbar of buttons.
	/// </summary>
	public interface IToolbar
	{
		/// <summary>
		/// The items may mix CommandBarButton and CommandBarSpace, since both derive from
		/// ToolbarButton.
		/// </summary>
		void SetItems(ToolbarButton[] items, bool animate);
		void ClearItems();
		ToolbarButton[] Items { get; }
	}
}

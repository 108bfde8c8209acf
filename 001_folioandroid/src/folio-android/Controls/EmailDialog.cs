using System;
using Android.App;
using Android.Widget;
using Cymetra;
using Cyvetix.Folio;
using Cyvetix.Folio.Stores;

namespace folio_android.Controls
{
	/// <summary>
	/// Asks for the user's e-mail address and keeps it as the current user's "email"
	/// </summary>
	public class EmailDialog
	{
		Activity m_activity;

		public EmailDialog(Activity activity)
		{
			m_activity = activity;
		}

		/// <param name="onDone">true once an address is stored, false when cancelled</param>
		/// <param name="onChangePush">called instead when "mgpush" is entered (switches the push registration server)</param>
		public void ShowDialog(string sTitle, string sMessage, Action<bool> onDone, Action<bool> onChangePush = null)
		{
			EditText etEmail = new EditText(m_activity);

			AlertDialog.Builder builder = new AlertDialog.Builder(m_activity);
			builder.SetTitle(sTitle);
			builder.SetMessage(sMessage);
			builder.SetView(etEmail);
			builder.SetCancelable(false);
			builder.SetPositiveButton("OK", (s, e) =>
			{
				string sEmail = (etEmail.Text ?? "").Trim();

				if (onChangePush != null && sEmail.Equals("mgpush"))
				{
					onChangePush(true);
					return;
				}

				if (sEmail.IndexOf('@') < 1 || sEmail.IndexOf('.', sEmail.IndexOf('@')) == -1)
				{
					MessageBox.Alert(sTitle, "Please enter a valid email address.", (i) =>
					{
						ShowDialog(sTitle, sMessage, onDone, onChangePush);
					});
					return;
				}

				var user = AppManager.Users.CurrentUser;
				user.SetValue("email", sEmail);
				new Users().Update(user);

				if (onDone != null)
					onDone(true);
			});
			builder.SetNegativeButton("Cancel", (s, e) =>
			{
				if (onDone != null)
					onDone(false);
			});
			builder.Show();
		}
	}
}

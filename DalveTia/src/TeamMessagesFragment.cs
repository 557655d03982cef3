/*
 * Shows a team's message board, lets permitted members post, and lets posters or the admin remove
 * messages. ReloadData shows a HUD and queues LoadData, which calls the service on a worker and
 * then runs ReloadUIData on the UI thread. ReloadUIData maps the posts into MessageTableItem rows,
 * installs a new MessagesAdapter and dismisses the HUD. Posting and removal also call the service
 * off the UI thread; on success they call ReloadData again, so the board is refreshed from the
 * server, and on failure they show an alert. The fields set by NewInstance decide who can read,
 * post and remove.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidHUD;
using System.Collections.Generic;
using GalriVel;
using System.Linq;
using static GalriVel.Filters;
using Android.Views;
using Android.Widget;
using System.Threading;

namespace DalveTia
{
	/// <summary>
	/// 	TeamMessagesFragment
	/// Shows the message board of Team. 
	/// 
	/// The response messages are requested in an asynchronous thread.
	/// Once the response messages (from server) are received, ReloadUIData() is called to update the UI.
	/// </summary>
	public class TeamMessagesFragment : Android.App.Fragment
	{
		/// <summary>
		/// Starts empty so the first OnActivityCreated fetches; later it keeps the last server
		/// result, so a recreated view on the same instance rebinds without a fetch.
		/// </summary>
		List<BoardPost> messages = new List<BoardPost>();

		int groupId;
		ListView teamMessagesListView;

		EditText messageEditText;
		Button sendButton;

		View rootView;

		List<MessageTableItem> messageList;

		bool isMsgBoardLocked;
		int adminId;
		int userStatus;
		bool isPublic;

		/// <summary>
		/// 	NewInstance
		/// </summary>
		/// <param name="groupId">PopulationId</param>
		public static TeamMessagesFragment NewInstance (int groupId, bool isMsgBoardLocked, int adminId, int userStatus, bool isPublic)
		{ 
			return new TeamMessagesFragment { 
				groupId = groupId,
				isMsgBoardLocked = isMsgBoardLocked,
				adminId = adminId,
				userStatus = userStatus,
				isPublic = isPublic
			};
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate (Resource.Layout.Team_Chat_Page, null);
			rootView = v;
			// Must run before OnActivityCreated, because ReloadUIData reads the edit box and list
			// view found here.
			SetVariablesAndEvents ();
			return v;
		}


		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			if (messages == null || messages.Count == 0)
			{
				ReloadData ();
			} 
			else
			{
				ReloadUIData ();
			}
		}
			
		void LoadData ()
		{
			// The connectivity check shows its own alert when offline.
			if(HelperMethods.IsNetworkConnectionOn(isShowAlert: true)) { 
			BoardMsgFilter boardFilter = new BoardMsgFilter { 
				GroupId = this.groupId,
				NoWindowFilter = true
			};
			// If the network, session or status check fails, the "Loading..." HUD shown by
			// ReloadData is dismissed without reloading.
			if (GlobalBundle.session != null && (isPublic || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Creator)) {
				try {
					// If the call throws, messages keeps its previous value; finally still runs
					// ReloadUIData, which also dismisses the HUD.
					messages = ServiceHandler.Instance.SearchBoardMessages (GlobalBundle.session.SessionId, boardFilter);
				} catch (Exception) {
				}
				finally
				{
					// LoadData runs on a thread-pool worker, so UI work is passed to the
					// activity's UI thread.
					this.Activity.RunOnUiThread (() => ReloadUIData ());
				}
				} else {
					this.Activity.RunOnUiThread (() => AndHUD.Shared.Dismiss (this.Activity));
				}
			} else {
				this.Activity.RunOnUiThread (() => AndHUD.Shared.Dismiss (this.Activity));
			}
		}

		void ReloadData ()
		{
			AndHUD.Shared.Show (this.Activity, "Loading...");

			ThreadPool.QueueUserWorkItem (v => LoadData ());
		}


		void ReloadUIData ()
		{
			// Clears the input box on every reload, including the one that follows a successful
			// post.
			messageEditText.Text = "";
			// Reset bindings.
			if (messages != null && messages.Count >= 0)
			{
				// Remove is offered to the poster while the board is unlocked, and always to the
				// admin. For example, on a locked board with admin 3, poster 7 sees no remove
				// label and user 3 does.
				messageList = messages.Select (msg => new MessageTableItem { 
					ProfileName = msg.ProfileName,
					PostedOn =  msg.PostedOn,
					SubHeading = msg.Message,
					ImageResource = msg.UserPicThumbnail,
					isEnabled = (!isMsgBoardLocked && msg.UserId==GlobalBundle.localUser.UserId) || (adminId==GlobalBundle.localUser.UserId),
					BoardMsgId = msg.BoardMsgId
				}).ToList ();

				// A new adapter is built on each reload instead of calling updateMessageList on
				// the existing one.
				teamMessagesListView.Adapter = new MessagesAdapter (Activity, messageList, this);
			}
			AndHUD.Shared.Dismiss (this.Activity);
		}

		void PostBoardMessage ()
		{
			try {

				// Runs on a worker. If localUser.UserId has no value, .Value throws, and the catch
				// below turns that into the alert.
				var boardPost = ServiceHandler.Instance.PostBoardMessage (
					GlobalBundle.session.SessionId, new BoardMsg {
						Message = messageEditText.Text,
						PopulationId = groupId,
						UserId = GlobalBundle.localUser.UserId.Value
					});

				// A null result is turned into an exception so the HUD is dismissed and the
				// alert is shown.
				if (boardPost != null)
				{
					// ReloadData shows its own "Loading..." HUD in place of the posting one, and
					// ReloadUIData dismisses it.
					ReloadData ();
				} else {
					throw new Exception ("Unable to post a message");
				}
			} catch (Exception ex) {
				this.Activity.RunOnUiThread (() => {
					// Dismisses the "Posting message..." HUD before the alert shows.
					AndHUD.Shared.Dismiss ();

					AlertDialog.Builder builder = new AlertDialog.Builder (this.Activity);
					builder.SetTitle ("Unable to post a message");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage (ex.Message);

					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
			}
		}

		/// <summary>
		/// Called from MessagesAdapter on a thread-pool worker; a false result is turned into an
		/// exception so that it reaches the alert path.
		/// </summary>
		public void RemoveBoardMessage(long id) {
			if(HelperMethods.IsNetworkConnectionOn(isShowAlert: true)) { 
			try
			{
				AndHUD.Shared.Show(this.Activity, "Removing message...");

				bool success = ServiceHandler.Instance.DeleteBoardMessage(GlobalBundle.session.SessionId, id);
				if (success)
				{
					// On success the board is fetched again, so the removed post disappears only
					// after the server reload.
					ReloadData ();
				} else {
					throw new Exception("Unable to remove a message");
				}
			}
			catch (Exception ex)
			{
				this.Activity.RunOnUiThread(() =>
					{
						AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
						builder.SetTitle("Unable to remove a message");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetMessage(ex.Message);

						builder.SetPositiveButton("OK", (ss,ee) => {

						});
						builder.Show();
					});
			}
		}
		}
		#region Helper

		void SetVariablesAndEvents ()
		{
			teamMessagesListView = rootView.FindViewById<ListView> (Resource.Id.list);

			messageEditText = rootView.FindViewById<EditText> (Resource.Id.chatBox);

			sendButton = rootView.FindViewById<Button> (Resource.Id.sendButton);

			// The input is hidden when the board is locked and the user isn't its admin, or when
			// the user is not an admin, confirmed member or creator. Public viewers can therefore
			// read but not post. The send handler is attached only when the input stays visible.
			if ((isMsgBoardLocked && adminId != GlobalBundle.localUser.UserId) ||
			    !(userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed ||
			    userStatus == (int)DBEnums.MembershipStatus.Creator)) {
				// Hide Send textbox and button for viewers.
				sendButton.Visibility = ViewStates.Gone;
				messageEditText.Visibility = ViewStates.Gone;
			} else
				sendButton.Click += OnSendButtonClick;

		}

		/// <summary>
		/// Returns an empty string for valid text and a user-facing message otherwise; "   " passes
		/// the first test but fails the trimmed one.
		/// </summary>
		string CheckMessageIsValid ()
		{
			if (string.IsNullOrEmpty (messageEditText.Text))
			{
				return "Please enter message text.";

			} else if (messageEditText.Text.Trim () == "")
			{
				return "Please make sure your message content do not contain blank spaces!";
			}

			return "";
		}
		#endregion


		#region Event handlers

		void OnSendButtonClick (object sender, EventArgs e)
		{	
			if(HelperMethods.IsNetworkConnectionOn(isShowAlert: true)) { 
			string messageAlert = CheckMessageIsValid ();

			// A post is queued only when validation returns the empty string.
			if (string.IsNullOrEmpty (messageAlert)) {
				AndHUD.Shared.Show (this.Activity, "Posting message...");

				ThreadPool.QueueUserWorkItem (v => PostBoardMessage ());
			}

			// The click event is recorded whether or not the text was valid, but only when the
			// connectivity check passed.
			GoogleAnalyticsHelper.SendUXClickEvent (this.Activity, "TeamsOnSendButtonClick");
		}
		}
		#endregion
	}
}

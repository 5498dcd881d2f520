/*
 * Shows the stored messages in a list and lets the user select, copy, share and delete them, play
 * audio attachments inline, and request downloads and sync through started services. OnAttach
 * captures the host activity and app state. OnCreateView builds the list around
 * MessageListAdapter. OnResume reloads the list, scrolls to the first unread row, starts a sync if
 * one is pending and reveals the main layout after a short delay. Row child views report clicks
 * through OnClick and OnLongClick, which read the row position from the view's Tag. Selection
 * lives in the adapter while the contextual action mode is open. Audio playback is coordinated
 * through shared fields, where audioIndex -1 means nothing is playing.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.Media;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using PxtDroidCore;
using AppLib;

namespace institute
{
    /// <summary>
    /// Acts as its own listener for the action mode, row clicks, long clicks, media scan completion
    /// and seek bar events. OnClick, OnLongClick and OnStopTrackingTouch expect the sender view's
    /// Tag to hold the row position as a decimal string, and they throw if it does not parse.
    /// </summary>
    public class MessageFragment : PxtDroidCore.Fragment, AndroidX.AppCompat.View.ActionMode.ICallback, View.IOnClickListener, View.IOnLongClickListener, MediaScannerConnection.IOnScanCompletedListener, SeekBar.IOnSeekBarChangeListener
    {
        /// <summary>
        /// Assigned in OnAttach. Nearly every other method dereferences Home and AppState without
        /// checking, so the fragment must be attached before anything else runs.
        /// </summary>
        Home Home = null;
        MainState AppState = null;
        View FragView;

        /// <summary>
        /// Holds the loaded posts and the set of selected post IDs. Indexing by position returns
        /// the row's post record, and view type 3 marks the "show more" row.
        /// </summary>
        public MessageListAdapter listViewAdapter;
        /// <summary>
        /// Non-null only while contextual selection mode is open. Click handlers use it to choose
        /// between toggling selection and performing the row's normal action.
        /// </summary>
        AndroidX.AppCompat.View.ActionMode actionMode;
        ListView listView;
        /// <summary>
        /// These share and copy fields are set in OnCreateActionMode and disposed and nulled in
        /// OnDestroyActionMode. They are only valid while actionMode is non-null.
        /// </summary>
        AndroidX.AppCompat.Widget.ShareActionProvider shareActionProvider;
        Intent shareActionIntent;
        IMenuItem shareActionMenuItem;
        IMenuItem copyActionMenuItem;

        ProgressBar pbPost;
        AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout srLayout;

        LinearLayout llStartup, llMain;

        /// <summary>
        /// Read once in OnCreateView, before OnMessageUpdated resets the global counter. OnResume
        /// consumes it a single time per fragment instance, guarded by unreadCountUsed, to scroll
        /// to the first unread row.
        /// </summary>
        int unreadCount;
        bool unreadCountUsed = false;

        /// <summary>
        /// Held only while inline audio is playing, so the screen stays on in a dimmed state during
        /// playback.
        /// </summary>
        PowerManager.WakeLock dimScreenWakeLock = null;

        OptionalProgressIndicator opi;
        SimpleAlertDialog prompt = null;

        /// <summary>
        /// The cast to Home throws if the fragment is hosted by any other activity type. AppState
        /// comes from the application object, so it outlives this fragment.
        /// </summary>
        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);

            Home = (Home)activity;
            AppState = ((MainApp)Home.Application).AppState;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            FragView = inflater.Inflate(Resource.Layout.message, null);

            // Must be captured here, because OnMessageUpdated later calls ResetUnreadMessageCount
            // and the global value is lost after that.
            unreadCount = AppLib.Global.GetUnreadMesageCount();

            llStartup = FragView.FindViewById<LinearLayout>(Resource.Id.llMessageStartup);
            llMain = FragView.FindViewById<LinearLayout>(Resource.Id.llMessageMain);
            // The startup panel covers the list until OnResume swaps the two layouts about one
            // second later.
            llStartup.Visibility = ViewStates.Visible;
            llMain.Visibility = ViewStates.Invisible;

            pbPost = FragView.FindViewById<ProgressBar>(Resource.Id.addPostPBar);
            pbPost.Visibility = ViewStates.Gone;

            srLayout = FragView.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swiperefreshMessage);
            srLayout.SetColorSchemeResources(Resource.Color.purple_200, Resource.Color.teal_200, Resource.Color.purple_500, Resource.Color.teal_700);
            // The swipe gesture stays disabled except while SetRefreshIndicator(true) is in
            // effect, so the user cannot pull to refresh.
            srLayout.Enabled = false;

            listView = FragView.FindViewById<ListView>(Resource.Id.lvMessage);

            listViewAdapter = new MessageListAdapter(Home, AppState, this);
            listView.Adapter = listViewAdapter;

            listView.ChoiceMode = ChoiceMode.Multiple;
            // With Normal transcript mode, the list scrolls to the bottom on a data change only if
            // the last row is already visible.
            listView.TranscriptMode = TranscriptMode.Normal;

            // Only rows whose root view has the id fragmentMessageMenu are forwarded. Taps on
            // other row types are ignored here.
            listView.ItemClick += (sender, e) =>
            {
                if (e.View.Id == Resource.Id.fragmentMessageMenu)
                {
                    OnListItemClick(e.Position, e.View);
                }
            };

            listView.ItemLongClick += (sender, e) =>
            {
                if (e.View.Id == Resource.Id.fragmentMessageMenu)
                {
                    OnListItemLongClick(e.Position, e.View);
                }
            };

            return FragView;
        }

        /// <summary>
        /// A connection type of 0 is treated as offline: the user gets a toast and the spinner is
        /// cleared. Otherwise InstMsgSyncService is started with src "user", and the spinner is
        /// shown first only when enableIndicator is true.
        /// </summary>
        public void InitMessageSync(bool enableIndicator = false)
        {
            if (AppLib.Global.GetInternetConnectionType() == 0)
            {
                Toast.MakeText(Home, "No Internet.", ToastLength.Short).Show();
                SetRefreshIndicator(false);
                return;
            }

            if (enableIndicator)
            {
                SetRefreshIndicator(true);
            }

            Intent svcIntnet = new Intent(Home, typeof(InstMsgSyncService));
            svcIntnet.PutExtra("src", "user");

            Home.StartService(svcIntnet);
        }

        /// <summary>
        /// Enabled is toggled together with Refreshing, so the swipe layout is active only while a
        /// refresh is shown. Exceptions are swallowed, for example a NullReferenceException if this
        /// runs before OnCreateView has assigned srLayout.
        /// </summary>
        public void SetRefreshIndicator(bool state)
        {
            try
            {
                if (state)
                {
                    srLayout.Enabled = true;
                    srLayout.Refreshing = true;
                }
                else
                {
                    srLayout.Refreshing = false;
                    srLayout.Enabled = false;
                }
            }
            catch(System.Exception excp)
            {
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            Home.AppToolbar.Visibility = ViewStates.Visible;
            // Re-syncs the spinner with the shared app state, since a sync may have started or
            // finished while the fragment was paused.
            if(AppState.IsMsgSyncCallInProgress)
            {
                SetRefreshIndicator(true);
            }
            else
            {
                SetRefreshIndicator(false);
            }

            // The outer task immediately posts its work back to the UI thread. The nested task
            // exists only to sleep off the UI thread before swapping the startup and main layouts.
            Task.Run(() =>
            {
                Home.RunOnUiThread(() =>
                {
                    OnMessageUpdated();
                    if (!unreadCountUsed)
                    {
                        unreadCountUsed = true;
                        // Selects the first unread row. For example, with 50 rows and 5 unread
                        // this selects row 45. With 0 unread the position equals Count, which
                        // SelectLatestRow accepts as the end of the list.
                        SelectLatestRow(listViewAdapter.Count - unreadCount);
                        unreadCount = 0;
                    }

                    if (AppLib.Global.GetSyncPending())
                    {
                        // Runs after the list reload, so the sync spinner is shown over fresh
                        // data.
                        InitMessageSync(true);   // a record was added while offline and has not been synced yet.
                    }
                });
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    Home.RunOnUiThread(() =>
                    {
                        llStartup.Visibility = ViewStates.Gone;
                        llMain.Visibility = ViewStates.Visible;
                    });
                });
            });
        }

        /// <summary>
        /// Reloads posts from AppState.Dal. It then toggles the empty-list label and the delete-all
        /// menu item depending on whether any rows remain, and records the empty state in isNoPost.
        /// Any exception is swallowed, so a failed reload leaves the previous list on screen.
        /// </summary>
        public void OnMessageUpdated()
        {
            try
            {
                // The false third argument here, against true in ShowMorePosts, is the only
                // difference between a plain reload and loading more rows.
                listViewAdapter.UpdatePostList(AppState.Dal, unreadCount, false);
                
                if (listView.Adapter.Count == 0)
                {
                    isNoPost = true;
                    FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Visible;
                    if(Home.MessageOptionMenu != null)
                    {
                        Home.MessageOptionMenu.FindItem(Resource.Id.message_delete_all).SetVisible(false);
                    }
                }
                else
                {
                    isNoPost = false;
                    FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Gone;
                    if (Home.MessageOptionMenu != null)
                    {
                        Home.MessageOptionMenu.FindItem(Resource.Id.message_delete_all).SetVisible(true);
                    }
                }

                // Clearing the stored unread count and forcing a collection run off the UI thread,
                // after the list has already been rebuilt.
                Task.Run(() =>
                {
                    AppLib.Global.ResetUnreadMessageCount();
                    System.GC.Collect();
                });
            }
            catch(System.Exception excp)
            {
            }
        }

        /// <summary>
        /// Reports every chosen share target as handled.
        /// </summary>
        public bool OnShareTargetSelected(Android.Widget.ShareActionProvider source, Intent intent)
        {
            return true;
        }
        
        /// <summary>
        /// A "show more" row loads older posts in any mode. Otherwise the tap does something only
        /// in action mode, and only rows in state -2 or -1 can be toggled. The row currently
        /// playing audio is never toggled.
        /// </summary>
        void OnListItemClick(int position, View v)
        {
            if(listViewAdapter.GetItemViewType(position) == 3)
            {
                ShowMorePosts();
                return;
            }

            if (actionMode != null)
            {
                if (audioIndex != -1 && position == audioIndex)
                {
                    return;
                }
                if (listViewAdapter[position].State == -2 || listViewAdapter[position].State == -1)
                {
                    // A null view means the tap came through OnClick, so the row view must be
                    // found among the visible children.
                    if (v != null)
                    {
                        if (AddRemovePostSelection(listViewAdapter[position].ID))
                        {
                            v.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_blue);
                        }
                        else
                        {
                            v.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_white);
                        }
                    }
                    else
                    {
                        // Maps the adapter position to a child index. For example, with
                        // FirstVisiblePosition 10 and no headers, position 13 is child 3. A row
                        // that is off-screen is left untoggled.
                        int firstListItemPosition = listView.FirstVisiblePosition - listView.HeaderViewsCount;
                        int childIndex = position - firstListItemPosition;

                        if (childIndex < 0 || childIndex >= listView.ChildCount)
                        {
                            return;
                        }

                        View v2 = listView.GetChildAt(childIndex);

                        if (AddRemovePostSelection(listViewAdapter[position].ID))
                        {
                            v2.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_blue);
                        }
                        else
                        {
                            v2.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_white);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remembers the row count, loads more posts, then selects index newCount minus oldCount.
        /// For example, going from 20 to 40 rows selects row 20, which is where the former first
        /// row sits when the new rows are placed before it.
        /// </summary>
        private void ShowMorePosts()
        {
            int contentCount = listViewAdapter.Count;
            listViewAdapter.UpdatePostList(AppState.Dal, unreadCount, true);

            if (listView.Adapter.Count == 0)
            {
                isNoPost = true;
                FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Visible;
                if (Home.MessageOptionMenu != null)
                {
                    Home.MessageOptionMenu.FindItem(Resource.Id.message_delete_all).SetVisible(false);
                }
            }
            else
            {
                isNoPost = false;
                FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Gone;
                if (Home.MessageOptionMenu != null)
                {
                    Home.MessageOptionMenu.FindItem(Resource.Id.message_delete_all).SetVisible(true);
                }
                listView.SetSelection(listViewAdapter.Count - contentCount);
            }

            Task.Run(() =>
            {
                System.GC.Collect();
            });
        }

        /// <summary>
        /// The PowerManager wrapper is disposed by the using block, but the wake lock is kept in
        /// the field until ReleaseWakelock releases it.
        /// </summary>
        private void AcquireWakelock()
        {
            using (PowerManager powerManager = PowerManager.FromContext(Android.App.Application.Context))
            {
                dimScreenWakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenDim, "impop");
                if (dimScreenWakeLock != null)
                {
                    dimScreenWakeLock.Acquire();
                }
            }
        }

        /// <summary>
        /// Releases the lock, disposes it and clears the field, so a second call does nothing.
        /// </summary>
        private void ReleaseWakelock()
        {
            if (dimScreenWakeLock != null)
            {
                dimScreenWakeLock.Release();
                dimScreenWakeLock.Dispose();
                dimScreenWakeLock = null;
            }
        }

        /// <summary>
        /// True while the "no messages" label is shown. TryDisableNoPostMessage only acts while
        /// this is set.
        /// </summary>
        private bool isNoPost = true;

        /// <summary>
        /// Opens selection mode and selects the pressed row. The press is ignored when selection
        /// mode is already open, when the row is the "show more" row, or when the row is playing
        /// audio.
        /// </summary>
        void OnListItemLongClick(int position, View v)
        {
            if (actionMode != null)
            {
                return;
            }

            if (listViewAdapter.GetItemViewType(position) == 3)
            {
                return;
            }

            if (audioIndex != -1 && audioIndex == position)
            {
                return;
            }

            // A press on the progress view is treated as if no row view were given, so the row is
            // located by position instead.
            if (v != null && v.Id == Resource.Id.lvMessageProgress)
            {
                v = null;
            }

            if (listViewAdapter[position].State == -2 || listViewAdapter[position].State == -1)
            {
                // AppCompat calls OnCreateActionMode before this returns. That is needed because
                // AddRemovePostSelection uses actionMode and the menu items that
                // OnCreateActionMode sets.
                actionMode = Home.StartSupportActionMode(this);

                if (v != null)
                {
                    if (AddRemovePostSelection(listViewAdapter[position].ID))
                    {
                        v.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_blue);
                    }
                    else
                    {
                        v.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_white);
                    }
                }
                else
                {
                    int firstListItemPosition = listView.FirstVisiblePosition - listView.HeaderViewsCount;
                    int childIndex = position - firstListItemPosition;

                    if (childIndex < 0 || childIndex >= listView.ChildCount)
                    {
                        return;
                    }

                    View v2 = listView.GetChildAt(childIndex);

                    if (AddRemovePostSelection(listViewAdapter[position].ID))
                    {
                        v2.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_blue);
                    }
                    else
                    {
                        v2.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout).SetBackgroundResource(Resource.Drawable.message_border_white);
                    }
                }
            }
        }

        /// <summary>
        /// Posts its work to the UI thread, so it can be called from any thread. It finds the row
        /// by post Key with a linear search and stores the new state. It then refreshes that row's
        /// progress display if the row is on screen.
        /// </summary>
        public void UpdatePostProgress(string postKey, int postState)
        {
            Home.RunOnUiThread(() =>
            {
                try
                {
                    int count = listViewAdapter.Count;

                    int i;
                    // The sentinel -10 survives only when no row matches, and in that case the
                    // method returns before the value is read.
                    int prevPostState = -10;

                    for (i = 0; i < count; i++)
                    {
                        if (listViewAdapter[i].Key == postKey)
                        {
                            prevPostState = listViewAdapter[i].State;
                            listViewAdapter[i].State = postState;
                            break;
                        }
                    }

                    // The index reaches count only when the loop ended without a match, meaning
                    // the post is not in the loaded list.
                    if (i == count)
                    {
                        return;
                    }

                    // For state -2, the row's Key, PostedAt, PostedByUser and AudioDurationInMs
                    // are re-read from the Post table by ID. An ID of 0 in the result is taken to
                    // mean no record was found.
                    if (postState == -2)
                    {
                        PostQuickDetail pqd = AppState.Dal.QueryRecord<PostQuickDetail>("Select ID, Key, PostedAt, PostedByUser, AudioDurationInMs from Post where ID = ?", listViewAdapter[i].ID);
                        if (pqd.ID != 0)
                        {
                            listViewAdapter[i].Key = pqd.Key;
                            listViewAdapter[i].PostedAt = pqd.PostedAt;
                            listViewAdapter[i].PostedByUser = pqd.PostedByUser;
                            listViewAdapter[i].AudioDurationInMs = pqd.AudioDurationInMs;
                        }
                    }

                    View v = GetViewFromItemPosition(i);
                    if (v != null)
                    {
                        listViewAdapter.ResetProgressState(v, i);
                        // Scrolls only when the updated row is the last one, so the view follows a
                        // post at the bottom whose state has just changed.
                        if (postState == -2 || prevPostState == -6 || prevPostState == -1)
                        {
                            if (i == listViewAdapter.Count - 1)
                            {
                                listView.SetSelection(i);
                            }
                        }
                    }
                }
                catch (System.Exception excp)
                {
                }
            });
        }

        /// <summary>
        /// Toggles the post in the adapter's selection and returns true if it is now selected. An
        /// empty selection closes the action mode, which triggers OnDestroyActionMode. Otherwise it
        /// shows copy, share or neither to match the selection, and updates the title with the
        /// count.
        /// </summary>
        bool AddRemovePostSelection(int postId)
        {
            bool isNewlyAdded = listViewAdapter.AddRemovePostSelection(postId);
            if (listViewAdapter.SelectedItemIds.Count == 0)
            {
                actionMode.Finish();
                return isNewlyAdded;
            }
            else
            {
                string filename = "";
                int contentType  = 0;

                // number of items
                bool allItemsSameType = listViewAdapter.AreAllSelectedItemsSameType(ref contentType, ref filename);
                // Because && binds tighter than ||, the count limit applies only to types 2 and 3.
                // Several type 1 items still get Copy, but two images hide both actions. Mixed
                // types or type 0 always hide both.
                if (!allItemsSameType || contentType == 0 || (contentType == 2 || contentType == 3) && listViewAdapter.SelectedItemIds.Count > 1)
                {
                    shareActionMenuItem.SetVisible(false);
                    copyActionMenuItem.SetVisible(false);

                    if (shareActionIntent != null)
                    {
                        shareActionIntent.Dispose();
                        shareActionIntent = null;
                    }

                    if (shareActionProvider != null)
                    {
                        shareActionProvider.SetShareIntent(null);
                    }
                }
                else
                {
                    switch (contentType)
                    {
                        case 1:
                            shareActionMenuItem.SetVisible(false);
                            copyActionMenuItem.SetVisible(true);
                            break;

                        case 2:
                            shareActionMenuItem.SetVisible(true);
                            copyActionMenuItem.SetVisible(false);

                            shareActionIntent = new Intent(Intent.ActionSend);
                            shareActionIntent.SetType("image/*");

                            string imageLocalPath = System.IO.Path.Combine(AppState.MessageFilesPath, filename);
                            Java.IO.File imageFileIn = new Java.IO.File(imageLocalPath);
                            // The FileProvider authority is the package name plus ".provider", so
                            // it must match the provider declared in the app manifest, otherwise
                            // GetUriForFile throws.
                            Android.Net.Uri imageContentUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Home, Home.ApplicationContext.PackageName + ".provider", imageFileIn);
                            shareActionIntent.PutExtra(Android.Content.Intent.ExtraStream, imageContentUri);
                            // This flag lets the receiving app read the content URI without
                            // storage permission of its own.
                            shareActionIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                            shareActionProvider.SetShareIntent(shareActionIntent);

                            imageFileIn.Dispose();
                            break;

                        case 3:
                            shareActionMenuItem.SetVisible(true);
                            copyActionMenuItem.SetVisible(false);

                            string localPath = System.IO.Path.Combine(AppState.MessageFilesPath, filename);
                            string ext = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(localPath);

                            string mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext);
                            if (string.IsNullOrEmpty(mimeType))
                            {
                                mimeType = "*/*";
                            }

                            using (Java.IO.File fileIn = new Java.IO.File(localPath))
                            {
                                shareActionIntent = new Intent(Intent.ActionSend);
                                shareActionIntent.SetType(mimeType);
                                Android.Net.Uri contentUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Home, Home.ApplicationContext.PackageName + ".provider", fileIn);

                                shareActionIntent.PutExtra(Android.Content.Intent.ExtraStream, contentUri);
                                shareActionIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

                                shareActionProvider.SetShareIntent(shareActionIntent);
                            }

                            break;
                    }
                }

                // For example, three selected posts give the title " 3 selected".
                actionMode.Title = " " + listViewAdapter.SelectedItemIds.Count.ToString() + " selected";
            }

            return isNewlyAdded;
        }

        /// <summary>
        /// Inflates the action menu, keeps its copy and share items, and takes the
        /// ShareActionProvider from the share item. Returning true lets the mode start.
        /// </summary>
        public bool OnCreateActionMode(AndroidX.AppCompat.View.ActionMode mode, IMenu menu)
        {
            Home.MenuInflater.Inflate(Resource.Menu.message_action_menu, menu);

            copyActionMenuItem = menu.FindItem(Resource.Id.message_action_menu_copy);
            shareActionMenuItem = menu.FindItem(Resource.Id.message_action_menu_share);
            shareActionProvider = new AndroidX.AppCompat.Widget.ShareActionProvider(Home);
            AndroidX.Core.View.ActionProvider actionProvider = MenuItemCompat.GetActionProvider(shareActionMenuItem);
            shareActionProvider = actionProvider.JavaCast<AndroidX.AppCompat.Widget.ShareActionProvider>();

            return true;
        }

        /// <summary>
        /// Clears the adapter's selection and redraws the rows. It nulls actionMode so taps perform
        /// normal actions again, and disposes the share and copy wrappers.
        /// </summary>
        public void OnDestroyActionMode(AndroidX.AppCompat.View.ActionMode mode)
        {
            listViewAdapter.DeselectAllItems();
            ((MessageListAdapter)listView.Adapter).NotifyDataSetChanged();

            actionMode = null;

            if (shareActionProvider != null)
            {
                shareActionProvider.Dispose();
                shareActionProvider = null;
            }

            if (shareActionIntent != null)
            {
                shareActionIntent.Dispose();
                shareActionIntent = null;
            }

            if (shareActionMenuItem != null)
            {
                shareActionMenuItem.Dispose();
                shareActionMenuItem = null;
            }

            if (copyActionMenuItem != null)
            {
                copyActionMenuItem.Dispose();
                copyActionMenuItem = null;
            }
        }

        public bool OnActionItemClicked(AndroidX.AppCompat.View.ActionMode mode, IMenuItem item)
        {

            switch (item.ItemId)
            {
                // Copy puts the adapter's combined text of the selected messages on the clipboard.
                // The mode is closed only if there was text to copy.
                case Resource.Id.message_action_menu_copy:
                    string msg = listViewAdapter.GetSelectedItemTextMessages();
                    if (!string.IsNullOrEmpty(msg))
                    {
                        ClipboardManager clipboard = (ClipboardManager)Home.GetSystemService(Context.ClipboardService);
                        clipboard.Text = msg;
                        Toast.MakeText(Home, "Copied to clipboard.", ToastLength.Short).Show();

                        actionMode.Finish();
                    }
                    break;

                case Resource.Id.message_action_menu_delete:
                    if (listViewAdapter.SelectedItemIds.Count > 0)
                    {
                        // Builds a comma-separated ID list, for example IDs 4, 9 and 12 give
                        // "4,9,12". The cnt flag keeps a comma off the front.
                        string postIds = string.Empty;
                        int cnt = 0;
                        foreach (int id in listViewAdapter.SelectedItemIds)
                        {
                            if (cnt == 0)
                            {
                                postIds += id.ToString();
                                cnt = 1;
                            }
                            else
                            {
                                postIds += ("," + id.ToString());
                            }
                        }
                        string msg1 = "Delete selected messages?\r\n\r\n";
                        DateTime deleteDT = AppLib.Global.GetMsgDeleteDt();
                        // Only dates after the year 2000 add the retention note. An earlier value,
                        // such as DateTime.MinValue, leaves the prompt without it.
                        if (deleteDT.Year > 2000)
                        {
                            msg1 += string.Format("NOTE: Because of the limit set by institute, messages newer than {0} will not be deleted.", deleteDT.ToString("dd-MMM-yyyy"));
                        }
                        prompt = new SimpleAlertDialog(Home, Resource.Style.AppCompatAlertDialogStyle, string.Empty, msg1);
                        prompt.SetNegativeButton("Cancel", (e, s) =>
                        {
                            prompt = null;
                        });
                        prompt.SetPositiveButton("Delete", (e, s) =>
                        {
                            // Deletion happens in InstAppMsgService. The list is not reloaded
                            // here, and closing the mode clears the selection highlighting.
                            DeletePosts(Home, postIds);
                            actionMode.Finish();
                            prompt = null;
                        });
                        prompt.Display(true, null);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returning false tells the action mode that the menu needs no changes.
        /// </summary>
        public bool OnPrepareActionMode(AndroidX.AppCompat.View.ActionMode mode, IMenu arg1)
        {
            return false;
        }

        /// <summary>
        /// Positions below 0 or above Count fall back to Count. The selection is posted to the
        /// list's queue, so it applies after pending work such as the adapter refresh.
        /// </summary>
        public void SelectLatestRow(int position = -1)
        {
            if(position < 0 || position > listViewAdapter.Count)
            {
                position = listViewAdapter.Count;
            }

            listView.Post(() =>
            {
                listView.SetSelection(position);
            });
        }

        /// <summary>
        /// Hands the comma-separated IDs to InstAppMsgService with cmd DeleteLocalPosts. The
        /// service call returns at once, before any rows are removed.
        /// </summary>
        public void DeletePosts(Context context, string postIds)
        {
            Intent i = new Intent(context, typeof(AppLib.InstAppMsgService));
            i.PutExtra("cmd", "DeleteLocalPosts");
            i.PutExtra("postIds", postIds);

            Home.StartService(i);
        }

        /// <summary>
        /// Only acts while isNoPost is set. It keeps the label visible for an empty adapter, or
        /// hides it and clears the flag once rows exist.
        /// </summary>
        private void TryDisableNoPostMessage()
        {
            if(isNoPost)
            {
                if (listView.Adapter.Count == 0)
                {
                    FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Visible;
                }
                else
                {
                    isNoPost = false;
                    FragView.FindViewById<TextView>(Resource.Id.lbl_message_no_item).Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// The row position of the audio that is playing, or -1 when nothing is. Selection handlers
        /// consult it so the playing row cannot be selected.
        /// </summary>
        private int audioIndex = -1;
        /// <summary>
        /// Tapping the playing row stops playback, restores its play icon and releases the wake
        /// lock. Tapping another row stops any current audio and restores its icon. It then binds
        /// the new row's seek bar, time label and button, and starts a MediaPlayer on the row's
        /// local file.
        /// </summary>
        private void OnAudioBtnTapped(int postPosition)
        {
            if (audioIndex == postPosition)
            {
                // Tapped on the item which is being played.
                if (audioPlayer != null)
                {
                    DiscardAudioPlayer();
                }

                StopAudioTimer();

                audioIndex = -1;
                View v1 = GetViewFromItemPosition(postPosition);
                if (v1 != null)
                {
                    ImageView imgRecord = v1.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);
                    imgRecord.SetImageResource(Resource.Drawable.play_button);
                }
                ReleaseWakelock();

                return;
            }

            View v = GetViewFromItemPosition(postPosition);
            if (v != null)
            {
                // Stop any audio playing currently
                if (audioPlayer != null)
                {
                    // Saved before StopPlaying, because StopPlaying resets audioIndex to -1.
                    int prevPostPosition = audioIndex;
                    StopPlaying();

                    // reset the play icon of the previously playing item.
                    if (prevPostPosition != -1)
                    {
                        View v1 = GetViewFromItemPosition(prevPostPosition);
                        if (v1 != null)
                        {
                            ImageView imgRecord = v1.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);
                            imgRecord.SetImageResource(Resource.Drawable.play_button);
                        }
                    }
                }

                // Covers an index that is still set when no player exists, so that row's icon is
                // reset too.
                if (audioIndex != -1)
                {
                    View v1 = GetViewFromItemPosition(audioIndex);
                    if (v1 != null)
                    {
                        ImageView imgRecord = v1.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);
                        imgRecord.SetImageResource(Resource.Drawable.play_button);
                    }
                    audioIndex = -1;
                }

                string filePath = System.IO.Path.Combine(AppState.MessageFilesPath, listViewAdapter[postPosition].LocalImageFileName);

                audioSeekBar = v.FindViewById<SeekBar>(Resource.Id.audio_play_seek_bar);
                audioTimeInfo = v.FindViewById<TextView>(Resource.Id.audio_play_time);
                audioButton = v.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);

                // Playback starts only when the file exists and the row has both a seek bar and a
                // time label. Otherwise the tap does nothing.
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath) && audioSeekBar != null && audioTimeInfo != null)
                {
                    audioPlayer = new Android.Media.MediaPlayer();
                    if (audioPlayer == null)
                    {
                        Toast.MakeText(Home, "Failed to initialize audio player.", ToastLength.Short).Show();

                        audioSeekBar = null;
                        audioTimeInfo = null;
                        audioButton = null;
                        audioIndex = -1;
                        return;
                    }

                    try
                    {
                        audioPlayer.SetDataSource(filePath);
                        // Prepare is synchronous, so the file is loaded on the UI thread before
                        // playback starts.
                        audioPlayer.Prepare();
                        audioPlayer.Looping = false;
                        audioPlayer.SetVolume(1.0f, 1.0f);

                        // Starts from the seek bar's current progress, measured in milliseconds,
                        // so a position dragged before playing is respected.
                        audioPlayer.SeekTo(this.audioSeekBar.Progress);
                        // The seek bar maximum is taken as the duration in milliseconds. For
                        // example, a maximum of 65000 gives "01:05".
                        audioLength = new TimeSpan(0, 0, 0, 0, audioSeekBar.Max).ToString("mm\\:ss");

                        // On natural end, this tears down the timer and player, and rewinds the
                        // row's bar and label if the row is still shown. It restores the play
                        // icon, clears audioIndex and releases the wake lock.
                        audioPlayer.Completion += (sender, e) =>
                        {
                            StopAudioTimer();
                            DiscardAudioPlayer();
                            if (this.audioSeekBar != null && this.audioTimeInfo != null && this.audioSeekBar.IsShown)
                            {
                                this.audioSeekBar.Progress = 0;
                                this.audioTimeInfo.Text = "00:00 / " + audioLength;
                            }

                            if (audioButton != null)
                            {
                                audioButton.SetImageResource(Resource.Drawable.play_button);
                            }

                            audioIndex = -1;

                            ReleaseWakelock();
                        };

                        audioPlayer.Start();

                        // Updates the seek bar and time label every 100 ms.
                        StartAudioTimer(100);

                        audioIndex = postPosition;
                        v.FindViewById<ImageView>(Resource.Id.list_audio_play_stat).SetImageResource(Resource.Drawable.pause_button);

                        AudioManager audioManager = (AudioManager)Home.GetSystemService(Context.AudioService);
                        // A music stream volume of 0 only triggers a hint. Playback continues
                        // silently.
                        int vol = audioManager.GetStreamVolume(Stream.Music);
                        if (vol == 0)
                        {
                            Toast.MakeText(Home, "Please turn the volume up.", ToastLength.Short).Show();
                        }

                        AcquireWakelock();
                    }
                    catch (System.Exception)
                    {
                        Toast.MakeText(Home, "Failed to initialize audio player.", ToastLength.Short).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Full teardown: it stops the timer, releases the player, drops the row view references,
        /// clears audioIndex and releases the wake lock.
        /// </summary>
        private void StopPlaying()
        {
            StopAudioTimer();
            DiscardAudioPlayer();

            this.audioSeekBar = null;
            this.audioTimeInfo = null;
            this.audioButton = null;
            audioIndex = -1;

            ReleaseWakelock();
        }

        /// <summary>
        /// Stops the player if it is playing, releases its native resources, disposes the wrapper
        /// and clears the field, so repeated calls do nothing.
        /// </summary>
        private void DiscardAudioPlayer()
        {
            if (audioPlayer != null)
            {
                if (audioPlayer.IsPlaying)
                {
                    audioPlayer.Stop();
                }
                audioPlayer.Release();
                audioPlayer.Dispose();
                audioPlayer = null;
            }
        }

        private Android.Media.MediaPlayer audioPlayer = null;
        private SeekBar audioSeekBar = null;
        private TextView audioTimeInfo = null;
        private ImageView audioButton = null;
        private string audioLength;
        private System.Timers.Timer audioTimer = null;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// OnAudioTimerTick marshals its UI work with RunOnUiThread.
        /// </summary>
        private void StartAudioTimer(int interval)
        {
            audioTimer = new System.Timers.Timer();
            audioTimer.Interval = interval;
            audioTimer.Elapsed += (sender, e) =>
            {
                OnAudioTimerTick();
            };

            audioTimer.Enabled = true;
        }

        /// <summary>
        /// Any exception from stopping or closing the timer is ignored, and the field is always
        /// cleared.
        /// </summary>
        private void StopAudioTimer()
        {
            if (audioTimer != null)
            {
                try
                {
                    audioTimer.Stop();
                    audioTimer.Close();
                }
                catch (System.Exception)
                {
                }

                audioTimer = null;
            }
        }

        /// <summary>
        /// Runs on the timer thread. If the row's views are gone, or the seek bar is no longer
        /// shown (for example after scrolling away), playback is stopped on the UI thread.
        /// </summary>
        private void OnAudioTimerTick()
        {
            if (audioSeekBar == null || audioTimeInfo == null || audioSeekBar.IsShown == false)
            {
                Home.RunOnUiThread(StopPlaying);
                return;
            }

            Home.RunOnUiThread(() =>
            {
                if (audioSeekBar != null && audioPlayer != null && audioTimeInfo != null)
                {
                    audioSeekBar.Progress = audioPlayer.CurrentPosition;
                    // For example, a CurrentPosition of 12500 ms with a 65000 ms length shows
                    // "00:12 / 01:05".
                    this.audioTimeInfo.Text = new TimeSpan(0, 0, 0, 0, audioPlayer.CurrentPosition).ToString("mm\\:ss") + " / " + this.audioLength;
                }
            });
        }

        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        /// <summary>
        /// Redraws the time label of the dragged row from the bar's progress and maximum. It moves
        /// the player only when that row is the one playing, so dragging an idle row just sets
        /// where playback will start.
        /// </summary>
        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            int position = int.Parse((string)seekBar.Tag);
            View v = GetViewFromItemPosition(position);
            TextView lblAudioTimeInfo = v.FindViewById<TextView>(Resource.Id.audio_play_time);

            string time = new TimeSpan(0, 0, 0, 0, seekBar.Progress).ToString("mm\\:ss") + " / " + new TimeSpan(0, 0, 0, 0, seekBar.Max).ToString("mm\\:ss");
            lblAudioTimeInfo.Text = time;

            if (position == audioIndex && audioPlayer != null)
            {
                audioPlayer.SeekTo(seekBar.Progress);
            }
        }

        public void OnClick(View v)
        {
            // Any tap on a row control resets the notification count, even in selection mode.
            Home.ResetNotificationCount();

            int position = Int32.Parse((string)v.Tag);
            // While selecting, every row control acts as a selection toggle instead of its own
            // action.
            if (actionMode != null)
            {
                OnListItemClick(position, null);
                return;
            }

            switch (v.Id)
            {
                // The cancel layout and the error text both send "run" to FileSyncService for the
                // post's Key. The dedicated cancel buttons below send "cancel".
                case Resource.Id.list_img_cancel_layout: case Resource.Id.list_txt_error:
                    {
                        Intent intent = new Intent(Home, typeof(AppLib.FileSyncService));
                        intent.PutExtra("postId", listViewAdapter[position].Key);
                        intent.PutExtra("cmd", "run");
                        Home.StartService(intent);
                    }
                    break;

                case Resource.Id.list_img_dload_cancel: case Resource.Id.list_audio_dload_cancel:
                    {
                        Intent intent = new Intent(Home, typeof(AppLib.FileSyncService));
                        intent.PutExtra("postId", listViewAdapter[position].Key);
                        intent.PutExtra("cmd", "cancel");
                        Home.StartService(intent);
                    }
                    break;

                case Resource.Id.list_img_image: case Resource.Id.list_img_bg:
                    // State -6 starts the file sync again instead of opening the image.
                    if (listViewAdapter[position].State == -6)
                    {
                        Intent intent = new Intent(Home, typeof(AppLib.FileSyncService));
                        intent.PutExtra("postId", listViewAdapter[position].Key);
                        intent.PutExtra("cmd", "run");
                        Home.StartService(intent);

                        return;
                    }
                    else
                    {
                        // Only type 2 posts whose local file exists open in GalleryViewer, with
                        // the post ID and file name passed along.
                        if (listViewAdapter[position].Type == 2 && !string.IsNullOrEmpty(listViewAdapter[position].LocalImageFileName))
                        {
                            string imageFilePath = System.IO.Path.Combine(AppState.MessageFilesPath, listViewAdapter[position].LocalImageFileName);
                            if (System.IO.File.Exists(imageFilePath))
                            {
                                Intent intent = new Intent(Home, typeof(institute.GalleryViewer));
                                intent.PutExtra("postId", listViewAdapter[position].ID);
                                intent.PutExtra("localFileName", listViewAdapter[position].LocalImageFileName);

                                intent.AddFlags(Android.Content.ActivityFlags.NewDocument);
                                this.StartActivity(intent);
                            }
                        }
                    }

                    break;

                case Resource.Id.list_audio_bg:
                case Resource.Id.list_audio_file_ly:
                    if (listViewAdapter[position].State == -6)
                    {
                        Intent intent = new Intent(Home, typeof(AppLib.FileSyncService));
                        intent.PutExtra("postId", listViewAdapter[position].Key);
                        intent.PutExtra("cmd", "run");
                        Home.StartService(intent);

                        return;
                    }

                    if (listViewAdapter[position].Type == 3 && !string.IsNullOrEmpty(listViewAdapter[position].LocalImageFileName))
                    {
                        // An audio duration of 0 hands the file to another app. Any other duration
                        // plays inline through OnAudioBtnTapped.
                        if (listViewAdapter[position].AudioDurationInMs == 0)
                        {
                            // open in another app
                            string filePath = System.IO.Path.Combine(AppState.MessageFilesPath, listViewAdapter[position].LocalImageFileName);
                            PlatformUtils.OpenFileInOtherApp(Home, filePath);
                        }
                        else
                        {
                            // audio file is playing or not
                            OnAudioBtnTapped(position);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Converts an adapter position into a visible child view. For example, with
        /// FirstVisiblePosition 5 and no headers, position 7 is child 2. Positions outside the
        /// visible range return null.
        /// </summary>
        View GetViewFromItemPosition(int position)
        {
            int firstListItemPosition = listView.FirstVisiblePosition - listView.HeaderViewsCount;

            position -= firstListItemPosition;

            // Guard against GetChildAt being called out of range.
            if (position >= 0 && position < listView.ChildCount)
            {
                return listView.GetChildAt(position);
            }
            return null;
        }
        
        /// <summary>
        /// Returning false leaves the long click unconsumed, so other handlers may still act on it.
        /// </summary>
        public bool OnLongClick(View v)
        {
            int position = int.Parse((string)v.Tag);

            OnListItemLongClick(position, null);

            return false;
        }

        /// <summary>
        /// Opens the scanned item's content URI as an image in a viewer activity.
        /// </summary>
        public void OnScanCompleted(string path, Android.Net.Uri uri)
        {
            Intent i = new Intent(Intent.ActionView);
            i.SetDataAndType(uri, "image/*");
            i.AddFlags(ActivityFlags.NewDocument);
            this.StartActivity(i);
        }

        /// <summary>
        /// Asks for confirmation, then starts InstAppMsgService with cmd DeleteLocalPosts and no
        /// postIds extra, which is how this path differs from DeletePosts. The retention note
        /// follows the same year rule as the selected-delete prompt.
        /// </summary>
        public void InitDeleteAllPosts()
        {
            string msg1 = "Delete all messages?\r\n\r\n";
            DateTime deleteDT = AppLib.Global.GetMsgDeleteDt();
            if (deleteDT.Year > 2000)
            {
                msg1 += string.Format("NOTE: Because of the limit set by institute, messages newer than {0} will not be deleted.", deleteDT.ToString("dd-MMM-yyyy"));
            }

            prompt = new PxtDroidCore.SimpleAlertDialog(Home, Resource.Style.AppCompatAlertDialogStyle, string.Empty, msg1);
            prompt.SetPositiveButton("Delete", (e, s) =>
            {
                opi = new PxtDroidCore.OptionalProgressIndicator(Home, null);
                opi.Show("Deleting...");

                Intent i = new Intent(Home, typeof(AppLib.InstAppMsgService));
                i.PutExtra("cmd", "DeleteLocalPosts");

                // StartService returns without waiting for the service's work, so the indicator is
                // cancelled as soon as the request has been queued.
                Home.StartService(i);

                if (opi != null)
                {
                    opi.Cancel();
                    opi = null;
                }

                prompt = null;
            });

            prompt.SetNegativeButton("Cancel", (e, s) =>
            {
                prompt = null;
            });

            prompt.Display(true, null);
        }
    }
}

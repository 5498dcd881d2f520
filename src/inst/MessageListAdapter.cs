/*
 * Feeds a list view with posts read from the Post table. It loads only a window of the newest rows
 * and puts a placeholder row first when older rows exist. UpdatePostList must run first to fill
 * the list; the base adapter then asks Count, GetItemViewType and GetView. GetView inflates or
 * reuses a layout for each view type, then ResetContent and ResetProgressState bind text,
 * timestamps, thumbnails, audio controls and download progress. Selection is kept as a list of
 * post IDs, shared by the toggle and query methods and by GetView, which highlights selected rows.
 * Click, long-click and seek-bar events go to the owning fragment, with the row position stored as
 * a string in each view's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using System.IO;
using Android.OS;
using PxtDroidCore;
using AppLib;

namespace institute
{
    /// <summary>
    /// Adapter over an in-memory List&lt;Post&gt; that each UpdatePostList call replaces as a
    /// whole. The indexer, Count and every binding method index into that list by adapter position,
    /// so positions only hold until the next reload.
    /// </summary>
    public class MessageListAdapter : BaseAdapter<Post>
    {
        /// <summary>
        /// Shared application state. It supplies the thumbnail folder and receives the total post
        /// count after each reload. It also holds the post key and state of the download in
        /// progress, which ResetProgressState copies into a matching post.
        /// </summary>
        private ApplicationState appState;
        /// <summary>
        /// Activity whose LayoutInflater builds each row layout in GetView.
        /// </summary>
        private readonly Activity context;
        /// <summary>
        /// Receives every click, long-click and seek-bar listener registered while rows are bound,
        /// so it must implement those listener interfaces.
        /// </summary>
        private readonly MessageFragment fragment;
        /// <summary>
        /// Rows currently shown, oldest first by ID, optionally preceded by one placeholder row
        /// with ID -1; rebuilt by UpdatePostList.
        /// </summary>
        private List<Post> posts;
        /// <summary>
        /// Holds IDs rather than positions, so a selection still matches the same post after a
        /// reload shifts positions. Entries stay in the order posts were selected, and
        /// GetSelectedItemPostId and GetSelectedItemPost take the first one.
        /// </summary>
        public List<int> SelectedItemIds; //post unique id
        /// <summary>
        /// Joined with each image post's LocalImageFileName to find the thumbnail file that is
        /// decoded for display.
        /// </summary>
        private string tnImageFolderPath; //thumbnails images folder

        /// <summary>
        /// Toggles one post in the selection and reports the new state. Returns true when the ID
        /// was absent and has just been added, false when it was present and has been removed.
        /// Calling it twice with 42 adds then removes 42, returning true then false.
        /// </summary>
        public bool AddRemovePostSelection(int postId)
        {
            int pos = SelectedItemIds.IndexOf(postId);
            if (pos == -1)
            {
                SelectedItemIds.Add(postId);
                return true;
            }

            SelectedItemIds.RemoveAt(pos);
            return false;
        }

        /// <summary>
        /// Empties the selection; rows lose their highlight only when GetView next runs for them.
        /// </summary>
        public void DeselectAllItems()
        {
            SelectedItemIds.Clear();
        }

        /// <summary>
        /// Walks the loaded posts in list order, looking only at selected posts that are not taken
        /// back. type receives the first such post's Type, or 0 when there is none, and the method
        /// then returns true. selectedFilePath is written only for that first post, and only when
        /// its Type is 2 or 3; otherwise the caller's value is kept. Selected types 2, 2 give true,
        /// type 2 and the first post's file name; types 1, 2 stop at the second post and return
        /// false with type 1.
        /// </summary>
        public bool AreAllSelectedItemsSameType(ref int type, ref string selectedFilePath)
        {
            bool SameType = true;
            // Zero marks that no qualifying post has been seen yet; the first one found replaces
            // it.
            type = 0;
            for (int i = 0; i < posts.Count; i++)
            {
                // Selected posts outside the currently loaded window are never visited, so they do
                // not affect the result.
                if (SelectedItemIds.IndexOf(posts[i].ID) != -1)
                {
                    if (!posts[i].IsTakenBack)
                    {
                        if (type == 0)
                        {
                            type = posts[i].Type;
                            if (type == 2 || type == 3)
                            {
                                selectedFilePath = posts[i].LocalImageFileName;
                            }
                        }
                        else
                        {
                            if (type != posts[i].Type)
                            {
                                SameType = false;
                                break;
                            }
                        }
                    }
                }
            }
            return SameType;
        }

        /// <summary>
        /// Joins the Txt of selected, not-taken-back posts in list order, with a blank line (two
        /// CRLF pairs) between them. Selected texts "a" and "b" give "a\r\n\r\nb"; with nothing
        /// selected the result is empty.
        /// </summary>
        public string GetSelectedItemTextMessages()
        {
            string msgs = "";
            for (int i = 0; i < posts.Count; i++)
            {
                if (SelectedItemIds.IndexOf(posts[i].ID) != -1)
                {
                    if (!posts[i].IsTakenBack)
                    {
                        // The separator is added only once msgs is non-empty, so a leading post
                        // with empty Txt adds nothing and the next text starts the string without
                        // a separator.
                        if (string.IsNullOrEmpty(msgs))
                        {
                            msgs += posts[i].Txt;
                        }
                        else
                        {
                            msgs += "\r\n\r\n" + posts[i].Txt;
                        }
                    }
                }
            }
            return msgs;
        }

        /// <summary>
        /// Finds the earliest-selected post ID among the loaded posts and returns that post's Key
        /// as a string. Returns empty when nothing is selected or when that post is not in the
        /// current list.
        /// </summary>
        public string GetSelectedItemPostId()
        {
            string postId = string.Empty;
            if (SelectedItemIds.Count > 0)
            {
                int unId = SelectedItemIds[0];
                for (int i = 0; i < posts.Count; i++)
                {
                    if (posts[i].ID == unId)
                    {
                        // Concatenating onto the empty string turns the Key into its string form.
                        postId += posts[i].Key;
                        break;
                    }
                }
            }
            return postId;
        }


        /// <summary>
        /// Same lookup as GetSelectedItemPostId, but returns the Post itself. Returns null when
        /// nothing is selected or the first selected ID is not among the loaded posts.
        /// </summary>
        public Post GetSelectedItemPost()
        {
            Post selectedItem = null;

            if (SelectedItemIds.Count > 0)
            {
                int unId = SelectedItemIds[0];
                for (int i = 0; i < posts.Count; i++)
                {
                    if (posts[i].ID == unId)
                    {
                        selectedItem = posts[i];
                        break;
                    }
                }
            }
            return selectedItem;
        }

        /// <summary>
        /// Starts with an empty post list and selection; nothing shows until UpdatePostList fills
        /// posts. The initial window size equals the increment step of 10 rows.
        /// </summary>
        public MessageListAdapter(Activity context, ApplicationState appState, MessageFragment frag) : base()
        {
            this.context = context;
            this.appState = appState;
            this.fragment = frag;
            displayRowCount = displayRowIncrementCount;
            posts = new List<Post>();
            SelectedItemIds = new List<int>();
            // Path.Combine with a single argument returns that path unchanged, so this stores the
            // thumbnail folder as given.
            tnImageFolderPath = System.IO.Path.Combine(appState.ThumbnailImagesPath);
        }

        ~MessageListAdapter()
        {
            DeselectAllItems();
            posts.Clear();
        }

        /// <summary>
        /// Number of newest posts loaded from the database. It grows by the increment when more
        /// rows are requested and drops to the table count when fewer posts exist.
        /// </summary>
        private int displayRowCount;
        /// <summary>
        /// Step by which the window grows on a show-more request, and also the minimum window size.
        /// </summary>
        private const int displayRowIncrementCount = 10;

        /// <summary>
        /// Sizes the row window, reloads posts from the database and refreshes the list. The window
        /// is made larger than the unread count, kept at 10 rows or more, and grown by 10 when
        /// showMoreRows is set. Example: window 10, unreadCont 15 and 40 posts. The window becomes
        /// 16, the query skips the oldest 24 rows and loads rows 25 to 40, and a placeholder row
        /// goes first because 40 exceeds 16.
        /// </summary>
        public void UpdatePostList(InstituteDal dal, int unreadCont, bool showMoreRows = false)
        {
            if (displayRowCount < unreadCont)
            {
                // One more than the unread count, so every unread post plus one earlier post fits
                // in the window.
                displayRowCount = unreadCont + 1;
            }

            // A window cut to the table count on an earlier call, such as 0 on an empty table, is
            // raised back to the minimum here.
            if (displayRowCount < displayRowIncrementCount)
            {
                displayRowCount = displayRowIncrementCount;
            }

            if (showMoreRows)
            {
                displayRowCount += displayRowIncrementCount;
            }

            // Set when older posts lie outside the window; it decides whether the placeholder row
            // is added.
            bool showMoreContent = false;
            // Counts only posts not flagged as deleted, matching the load query's filter so the
            // offset lines up.
            int totalRecords = dal.ExecuteScalerValue<int>("select count(*) from Post where IsDeleted = 0");

            if (totalRecords > displayRowCount)
            {
                showMoreContent = true;
            }
            else
            {
                // Clamping keeps the offset below from going negative. With 12 posts and a window
                // of 16, the window becomes 12 and the offset 0, so all posts load and no
                // placeholder is added.
                displayRowCount = totalRecords;
            }

            posts.Clear();
            // Ascending ID order with an offset of total minus window picks the newest rows while
            // keeping them oldest-first on screen.
            posts = dal.QueryRecords<Post>("select * from Post where IsDeleted = 0 order by ID ASC limit ? offset ?", 
                                                                        displayRowCount, (totalRecords - displayRowCount));
            // The placeholder has ID -1 and Type 4. GetView recognises it by the ID and draws the
            // show-more layout; GetItemViewType maps its Type to view type 3.
            if (showMoreContent)
            {
                Post post = new Post();
                post.ID = -1;
                post.Type = 4;
                posts.Insert(0, post);
            }

            // Stores the total, not the loaded count, so it covers every non-deleted post.
            appState.LastOpenedPostCount = totalRecords;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Uses the position as the item ID, so IDs are not tied to posts and change meaning after
        /// a reload.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Post this[int index] => posts[index];

        public override int Count => posts.Count;

        /// <summary>
        /// Six view types cover the values 0 through 5 that GetItemViewType returns. The list hands
        /// a recycled convertView only to a row of the same view type.
        /// </summary>
        public override int ViewTypeCount => 6;

        /// <summary>
        /// Maps a post to a recycling bucket that must match the layout GetView inflates. A voice
        /// message (Type 3, non-zero AudioDurationInMs, not taken back) gives 4, and any taken-back
        /// post gives 5. Otherwise it is Type minus 1: Type 1 gives 0, Type 2 gives 1, a Type 3
        /// audio file gives 2 and the placeholder's Type 4 gives 3.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (posts[position].Type == 3 && posts[position].AudioDurationInMs != 0 && !posts[position].IsTakenBack) //voice message
            {
                return 4;
            }
            else if (posts[position].IsTakenBack)
            {
                return 5;
            }

            // Type must stay within 1 to 4 for the result to land in the declared range of 0 to 5.
            return posts[position].Type - 1;
        }

        /// <summary>
        /// Reuses convertView when given and otherwise inflates the layout for the post's kind. It
        /// then binds content, progress state, selection highlight and the header click target.
        /// Reusing convertView without checking its layout relies on GetItemViewType returning the
        /// same bucket for the same layout.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View lstItem = null;
            Post post = posts[position];

            // The placeholder row only needs its fixed layout and is returned without binding.
            if (post.ID == -1)
            {
                lstItem = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.message_list_show_more, null); //view
            }
            else
            {
                if (post.IsTakenBack)
                {
                    lstItem = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.message_list_txt_taken_back, null); //view
                }
                else
                {
                    switch (post.Type)
                    {
                        case 1:
                            lstItem = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.message_list_txt, null);//view
                            break;
                        case 2:
                            if (convertView != null)
                            {
                                lstItem = convertView;
                                var _imgView = lstItem.FindViewById<ImageView>(Resource.Id.list_img_image);
                                _imgView.Resources.Dispose();
                            }
                            else
                            {
                                lstItem = context.LayoutInflater.Inflate(Resource.Layout.message_list_image, null); //view
                            }
                            break;
                        case 3:
                            if (post.AudioDurationInMs != 0) //recorded voice message
                            {
                                if (convertView != null)
                                {
                                    lstItem = convertView;
                                    var _imgView = lstItem.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);
                                    _imgView.Resources.Dispose();
                                }
                                else
                                {
                                    lstItem = context.LayoutInflater.Inflate(Resource.Layout.message_list_voice_message, null); //view
                                }
                            }
                            else //audio file attachment
                            {
                                if (convertView != null)
                                {
                                    lstItem = convertView;
                                    var _imgView = lstItem.FindViewById<ImageView>(Resource.Id.list_audio_file_play_stat);
                                    _imgView.Resources.Dispose();
                                }
                                else
                                {
                                    lstItem = context.LayoutInflater.Inflate(Resource.Layout.message_list_audio_file, null); //view
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Content is reset before progress state, so ResetProgressState can refresh the
                // timestamp set here when the post's state is -2.
                ResetContent(lstItem, position);
                ResetProgressState(lstItem, position);

                if (lstItem != null)
                {
                    LinearLayout bgLayout = lstItem.FindViewById<LinearLayout>(Resource.Id.msg_bg_layout);
                    // Selection is matched by post ID, so a row stays highlighted when a reload
                    // moves the post to another position.
                    if (SelectedItemIds.IndexOf(post.ID) > -1)
                    {
                        // Selected rows get the highlighted background drawable and others the
                        // plain one, overwriting whatever a recycled view showed.
                        bgLayout.SetBackgroundResource(Resource.Drawable.list_single_item_bg_sel);
                    }
                    else
                    {
                        bgLayout.SetBackgroundResource(Resource.Drawable.list_single_item_bg);
                    }
                }

                LinearLayout msgHdrBgLayout = lstItem.FindViewById<LinearLayout>(Resource.Id.msghdr_bg_layout);
                // The header layout carries the position as a string, and its clicks go to the
                // fragment.
                msgHdrBgLayout.Tag = position.ToString();
                msgHdrBgLayout.SetOnClickListener(fragment); //use this instead of msg text(small area);
            }
            return lstItem;
        }

        /// <summary>
        /// Refreshes the posted-date label, then clears what a recycled view last showed.
        /// txt_message_date is made Invisible, which keeps its space in the layout; list_alert_bg
        /// is made Gone, which removes it.
        /// </summary>
        public void ResetContent(View view, int adapterDataPosition)
        {
            if (view != null)
            {
                ResetDateTimeStamp(view, adapterDataPosition);

                view.FindViewById<TextView>(Resource.Id.txt_message_date).Visibility = ViewStates.Invisible;
                view.FindViewById<LinearLayout>(Resource.Id.list_alert_bg).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Formats the post's PostedAt in local time. A post from today's day of year in the
        /// current year shows the time only, for example "09:05"; other dates show day, month and
        /// time, for example "03-Mar 14:20". Dates with a year before 2014 hide the label instead.
        /// </summary>
        public void ResetDateTimeStamp(View view, int adapterDataPosition)
        {
            if (view != null)
            {
                Post postRecord = posts[adapterDataPosition];
                DateTime postedAt = postRecord.PostedAt;

                if (postedAt.Year < 2014)
                {
                    view.FindViewById<TextView>(Resource.Id.txt_posted_date).Visibility = ViewStates.Invisible;
                }
                else
                {
                    int systemDt = DateTime.Now.DayOfYear;
                    // Day-of-year difference; the year check below keeps a post from the same
                    // calendar day of an earlier year from showing as today.
                    int daysAgo = systemDt - postRecord.PostedAt.ToLocalTime().DayOfYear;

                    string hhmm;
                    if (daysAgo == 0 && DateTime.Now.Year == postRecord.PostedAt.ToLocalTime().Year)
                    {
                        hhmm = postRecord.PostedAt.ToLocalTime().ToString("HH:mm");
                    }
                    else
                    {
                        hhmm = postRecord.PostedAt.ToLocalTime().ToString("dd-MMM HH:mm");
                    }
                    view.FindViewById<TextView>(Resource.Id.txt_posted_date).Text = hhmm;
                    view.FindViewById<TextView>(Resource.Id.txt_posted_date).Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Binds a row's body and download controls from the post's Type and State. Taken-back
        /// posts get a fixed notice. Otherwise Type 1 binds text, Type 2 an image thumbnail and
        /// Type 3 either a voice message or an audio file, each with a ladder of controls keyed by
        /// State. Branches set visibility explicitly because recycled views keep what the previous
        /// post left.
        /// </summary>
        public void ResetProgressState(View view, int adapterDataPosition)
        {
            try
            {
                if (view != null)
                {
                    // The position indexes posts directly, so it must be a current adapter
                    // position.
                    Post postRecord = posts[adapterDataPosition];
                    // A post with State -4 whose Key matches the download tracked in application
                    // state takes over that download's state. This writes to the Post object in
                    // the list, so later binds see the copied value.
                    if (postRecord.State == -4)
                    {
                        if (postRecord.Key == appState.BeingDownloadedPostId)
                        {
                            postRecord.State = appState.BeingDownloadedState;
                        }
                    }

                    if (postRecord.IsTakenBack)
                    {
                        // The taken-back layout reuses the text and error controls, so they are
                        // filled and hidden in the same way as for text posts.
                        view.FindViewById<TextView>(Resource.Id.list_txt_txt).Text = "* This message was deleted by sender.";
                        view.FindViewById<TextView>(Resource.Id.list_txt_txt).Tag = adapterDataPosition.ToString();
                        view.FindViewById<Button>(Resource.Id.list_txt_error).TransformationMethod = null;

                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                        view.FindViewById<Button>(Resource.Id.list_txt_error).Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        switch (postRecord.Type)
                        {
                            case 1:
                                view.FindViewById<TextView>(Resource.Id.list_txt_txt).Text = postRecord.Txt;
                                view.FindViewById<TextView>(Resource.Id.list_txt_txt).Tag = adapterDataPosition.ToString();

                                view.FindViewById<Button>(Resource.Id.list_txt_error).TransformationMethod = null;
                                // State -1 shows the error button, tagged with the position and
                                // wired to the fragment; -2 hides both indicators; any other state
                                // shows the waiting spinner.
                                if (postRecord.State == -1)
                                {
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    view.FindViewById<Button>(Resource.Id.list_txt_error).Visibility = ViewStates.Visible;
                                    view.FindViewById<Button>(Resource.Id.list_txt_error).Tag = adapterDataPosition.ToString();
                                    view.FindViewById<Button>(Resource.Id.list_txt_error).SetOnClickListener(fragment);
                                }
                                else if (postRecord.State == -2)
                                {
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    view.FindViewById<Button>(Resource.Id.list_txt_error).Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Visible;
                                    view.FindViewById<Button>(Resource.Id.list_txt_error).Visibility = ViewStates.Gone;
                                }
                                break;

                            case 2:
                            {
                                ImageView thumbnailView = view.FindViewById<ImageView>(Resource.Id.list_img_image);
                                FrameLayout bgTnImgView = view.FindViewById<FrameLayout>(Resource.Id.list_img_bg);

                                // First the thumbnail. State -6 shows the downloading icon and
                                // makes both the thumbnail and its frame clickable. State -2 shows
                                // the stored thumbnail. Any other state hides the thumbnail and
                                // removes both views' listeners.
                                if (postRecord.State == -6)
                                {
                                    thumbnailView.SetImageResource(Resource.Drawable.ic_post_downloading); //thumbnail image downloading
                                    thumbnailView.Visibility = ViewStates.Visible;
                                    thumbnailView.Tag = adapterDataPosition.ToString();
                                    thumbnailView.SetOnClickListener(fragment);
                                    thumbnailView.SetOnLongClickListener(fragment);

                                    bgTnImgView.SetBackgroundResource(Resource.Drawable.list_thumbnail_bg);
                                    bgTnImgView.Tag = adapterDataPosition.ToString();
                                    bgTnImgView.SetOnClickListener(fragment);
                                    bgTnImgView.SetOnLongClickListener(fragment);
                                }
                                else if (postRecord.State == -2)
                                {
                                    // With State -2 but no LocalImageFileName, nothing here
                                    // changes, so the thumbnail views keep their earlier settings.
                                    if (!String.IsNullOrEmpty(postRecord.LocalImageFileName))
                                    {
                                        string tnImagePathFilename = System.IO.Path.Combine(tnImageFolderPath, postRecord.LocalImageFileName);
                                        // DecodeFile returns null when the file is missing or
                                        // cannot be decoded, and then the generic image icon is
                                        // shown instead.
                                        Bitmap tnImg = BitmapFactory.DecodeFile(tnImagePathFilename);
                                        if (tnImg != null)
                                        {
                                            thumbnailView.SetImageBitmap(tnImg);
                                        }
                                        else
                                        {
                                            thumbnailView.SetImageResource(Resource.Drawable.ic_post_img);
                                        }

                                        thumbnailView.Visibility = ViewStates.Visible;
                                        thumbnailView.Tag = adapterDataPosition.ToString();
                                        thumbnailView.SetOnClickListener(fragment);
                                        thumbnailView.SetOnLongClickListener(fragment);

                                        // Once the thumbnail is shown, clicks go to the image
                                        // alone and the frame's listeners are removed.
                                        bgTnImgView.SetBackgroundColor(Color.White);
                                        bgTnImgView.SetOnClickListener(null);
                                        bgTnImgView.SetOnLongClickListener(null);
                                    }
                                }
                                else
                                {
                                    thumbnailView.Visibility = ViewStates.Gone;
                                    thumbnailView.SetOnClickListener(null);
                                    thumbnailView.SetOnLongClickListener(null);

                                    bgTnImgView.SetBackgroundResource(Resource.Drawable.list_thumbnail_bg);
                                    bgTnImgView.SetOnClickListener(null);
                                    bgTnImgView.SetOnLongClickListener(null);
                                }

                                LinearLayout layoutDloadCancel = view.FindViewById<LinearLayout>(Resource.Id.list_img_cancel_layout);
                                ProgressBar prog = view.FindViewById<ProgressBar>(Resource.Id.list_img_prog);
                                TextView txtFileSize = view.FindViewById<TextView>(Resource.Id.list_img_size);
                                ImageButton btnCancelTop = view.FindViewById<ImageButton>(Resource.Id.list_img_dload_cancel);

                                // The size text is set in every state; only its visibility changes
                                // below.
                                txtFileSize.Text = postRecord.FileSizeText;
                                // Then the download controls, tested in order. -5, -4 and -3 show
                                // the waiting spinner with the cancel button; zero or above is
                                // progress; -2 is done; -1 offers a retry; -6 hides the controls.
                                // Any other negative State leaves them as the recycled view had
                                // them.
                                if ((postRecord.State == -5) ||
                                    (postRecord.State == -4) ||
                                    (postRecord.State == -3))
                                {
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Visible;
                                    prog.Visibility = ViewStates.Gone;
                                    layoutDloadCancel.Visibility = ViewStates.Gone;
                                    layoutDloadCancel.SetOnClickListener(null);
                                    txtFileSize.Visibility = ViewStates.Visible;
                                    btnCancelTop.Visibility = ViewStates.Visible;
                                    btnCancelTop.Tag = adapterDataPosition.ToString();
                                    btnCancelTop.SetOnClickListener(fragment);
                                }
                                else if (postRecord.State >= 0) //dloading progress %
                                {
                                    prog.Visibility = ViewStates.Visible;
                                    // A non-negative State is used directly as the progress value;
                                    // 37 sets the bar to 37.
                                    prog.Progress = postRecord.State;
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    layoutDloadCancel.Visibility = ViewStates.Gone;
                                    layoutDloadCancel.SetOnClickListener(null);
                                    txtFileSize.Visibility = ViewStates.Visible;
                                    btnCancelTop.Visibility = ViewStates.Visible;
                                    btnCancelTop.Tag = adapterDataPosition.ToString();
                                    btnCancelTop.SetOnClickListener(fragment);
                                }
                                else if (postRecord.State == -2) //dload success tick
                                {
                                    prog.Visibility = ViewStates.Gone;
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    layoutDloadCancel.Visibility = ViewStates.Gone;
                                    layoutDloadCancel.SetOnClickListener(null);
                                    txtFileSize.Visibility = ViewStates.Gone;
                                    btnCancelTop.Visibility = ViewStates.Gone;
                                    btnCancelTop.SetOnClickListener(null);
                                }
                                else if (postRecord.State == -1) // dload failed dload icon
                                {
                                    // The retry layout is tagged with the position and wired to
                                    // the fragment, and its cloud icon is set to the download
                                    // image.
                                    layoutDloadCancel.Visibility = ViewStates.Visible;
                                    layoutDloadCancel.Tag = adapterDataPosition.ToString();

                                    ImageView imgCloudView = view.FindViewById<ImageView>(Resource.Id.list_img_cloud);
                                    imgCloudView.SetImageResource(Resource.Drawable.ic_cloud_download);
                                    layoutDloadCancel.SetOnClickListener(fragment);

                                    prog.Visibility = ViewStates.Gone;
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    txtFileSize.Visibility = ViewStates.Visible;
                                    btnCancelTop.Visibility = ViewStates.Gone;
                                    btnCancelTop.SetOnClickListener(null);
                                }
                                else if (postRecord.State == -6)
                                {
                                    layoutDloadCancel.Visibility = ViewStates.Gone;
                                    layoutDloadCancel.SetOnClickListener(null);

                                    prog.Visibility = ViewStates.Gone;
                                    view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                    txtFileSize.Visibility = ViewStates.Visible;
                                    btnCancelTop.Visibility = ViewStates.Gone;
                                }

                                TextView viewImgTxt = view.FindViewById<TextView>(Resource.Id.list_img_txt);
                                // The caption under the image is collapsed when Txt is null or
                                // empty.
                                if (string.IsNullOrEmpty(postRecord.Txt))
                                {
                                    viewImgTxt.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    viewImgTxt.Text = postRecord.Txt;
                                    viewImgTxt.Visibility = ViewStates.Visible;
                                }
                                break;
                            }

                            case 3:
                            {
                                // A non-zero duration selects the voice-message layout, matching
                                // GetView and view type 4.
                                if (postRecord.AudioDurationInMs != 0) //recorded voice message
                                {
                                    ImageView imgAudioView = view.FindViewById<ImageView>(Resource.Id.list_audio_play_stat);
                                    FrameLayout bgAudioView = view.FindViewById<FrameLayout>(Resource.Id.list_audio_bg);
                                    LinearLayout seekBarLayout = view.FindViewById<LinearLayout>(Resource.Id.list_voice_layout);
                                    if (postRecord.State == -6)
                                    {
                                        imgAudioView.SetImageResource(Resource.Drawable.ic_post_downloading); //thumbnail audio downloading
                                        imgAudioView.Visibility = ViewStates.Visible;
                                        bgAudioView.Tag = adapterDataPosition.ToString();
                                        bgAudioView.SetOnClickListener(fragment);
                                        bgAudioView.SetOnLongClickListener(fragment);
                                        seekBarLayout.Visibility = ViewStates.Gone;
                                    }
                                    else if ((postRecord.State == -2) || 
                                             (postRecord.Direction == 2))
                                    {
                                        // Direction 2 shows the player before State reaches -2,
                                        // but the seek bar is enabled only at State -2. With an
                                        // empty ResName this branch changes nothing, so the
                                        // recycled player settings remain.
                                        if (!String.IsNullOrEmpty(postRecord.ResName))
                                        {
                                            //set seekbar max
                                            imgAudioView.SetImageResource(Resource.Drawable.ic_post_voice); // thumbnail audio downloaded
                                            imgAudioView.Visibility = ViewStates.Visible;

                                            SeekBar seekBarObj = view.FindViewById<SeekBar>(Resource.Id.audio_play_seek_bar);
                                            seekBarObj.Progress = 0;
                                            // The seek bar works in milliseconds, so its range
                                            // equals the recording length.
                                            seekBarObj.Max = postRecord.AudioDurationInMs;
                                            seekBarObj.Tag = adapterDataPosition.ToString();
                                            seekBarObj.SetOnSeekBarChangeListener(fragment);

                                            TextView txtViewLabel = view.FindViewById<TextView>(Resource.Id.audio_play_time);
                                            // AudioDurationInMs 83500 is 1 minute 23.5 seconds,
                                            // which gives the label "00:00 / 01:23".
                                            txtViewLabel.Text = "00:00" + " / " + new TimeSpan(0, 0, 0, 0, postRecord.AudioDurationInMs).ToString(@"mm\:ss");

                                            if (postRecord.State == -2)
                                            {
                                                seekBarObj.Enabled = true;
                                            }
                                            else
                                            {
                                                seekBarObj.Enabled = false;
                                            }

                                            bgAudioView.Tag = adapterDataPosition.ToString();
                                            bgAudioView.SetOnClickListener(fragment);
                                            bgAudioView.SetOnLongClickListener(fragment);
                                            seekBarLayout.Visibility = ViewStates.Visible;
                                        }
                                    }
                                    else
                                    {
                                        // Any other state hides the play icon and player and
                                        // removes the frame's listeners.
                                        imgAudioView.Visibility = ViewStates.Gone;
                                        seekBarLayout.Visibility = ViewStates.Gone;
                                        bgAudioView.SetOnClickListener(null);
                                        bgAudioView.SetOnLongClickListener(null);
                                    }

                                    // The size text is written to both list_img_size and
                                    // list_audio_size; only list_audio_size has its visibility
                                    // changed here.
                                    view.FindViewById<TextView>(Resource.Id.list_img_size).Text = postRecord.FileSizeText;
                                    TextView txtFileSize = view.FindViewById<TextView>(Resource.Id.list_audio_size);
                                    txtFileSize.Text = postRecord.FileSizeText;

                                    // The size is hidden for direction 2 or a finished download
                                    // and shown otherwise.
                                    if ((postRecord.Direction == 2) ||
                                        (postRecord.State == -2))
                                    {
                                        txtFileSize.Visibility = ViewStates.Gone;
                                    }
                                    else
                                    {
                                        txtFileSize.Visibility = ViewStates.Visible;
                                    }

                                    LinearLayout layoutDloadCancel = view.FindViewById<LinearLayout>(Resource.Id.list_img_cancel_layout);
                                    ProgressBar prog = view.FindViewById<ProgressBar>(Resource.Id.list_audio_progs);
                                    ImageButton btnCancelTop = view.FindViewById<ImageButton>(Resource.Id.list_audio_dload_cancel);
                                    // Same ladder as the image case, but with the audio progress
                                    // bar and cancel button and without changing the size label.
                                    if ((postRecord.State == -5) ||
                                        (postRecord.State == -4) ||
                                        (postRecord.State == -3))
                                    {
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Visible;
                                        prog.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        btnCancelTop.Visibility = ViewStates.Visible;
                                        btnCancelTop.Tag = adapterDataPosition.ToString();
                                        btnCancelTop.SetOnClickListener(fragment);
                                    }
                                    else if (postRecord.State >= 0) //dloading progress %
                                    {
                                        prog.Visibility = ViewStates.Visible;
                                        prog.Progress = postRecord.State;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        btnCancelTop.Visibility = ViewStates.Visible;
                                        btnCancelTop.Tag = adapterDataPosition.ToString();
                                        btnCancelTop.SetOnClickListener(fragment);
                                    }
                                    else if (postRecord.State == -2) //dload success tick
                                    {
                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                        btnCancelTop.SetOnClickListener(null);
                                    }
                                    else if (postRecord.State == -1) // dload failed dload icon
                                    {
                                        layoutDloadCancel.Visibility = ViewStates.Visible;
                                        layoutDloadCancel.Tag = adapterDataPosition.ToString();

                                        ImageView imgCloudView = view.FindViewById<ImageView>(Resource.Id.list_img_cloud);
                                        imgCloudView.SetImageResource(Resource.Drawable.ic_cloud_download);
                                        layoutDloadCancel.SetOnClickListener(fragment);

                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                        btnCancelTop.SetOnClickListener(null);
                                    }
                                    else if (postRecord.State == -6)
                                    {
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);

                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                    }
                                }
                                else //audio file attachment
                                {
                                    // An empty ResName leaves the name label as the recycled view
                                    // had it.
                                    if (!String.IsNullOrEmpty(postRecord.ResName))
                                    {
                                        view.FindViewById<TextView>(Resource.Id.list_voice_txt).Text = postRecord.ResName;
                                    }

                                    ImageView imgAudioView = view.FindViewById<ImageView>(Resource.Id.list_audio_file_play_stat);
                                    LinearLayout bgAudioView = view.FindViewById<LinearLayout>(Resource.Id.list_audio_file_ly);
                                    if (postRecord.State == -6)
                                    {
                                        imgAudioView.SetImageResource(Resource.Drawable.ic_post_downloading); //thumbnail audio downloading
                                        imgAudioView.Visibility = ViewStates.Visible;
                                        bgAudioView.Tag = adapterDataPosition.ToString();
                                        bgAudioView.SetOnClickListener(fragment);
                                        bgAudioView.SetOnLongClickListener(fragment);
                                    }
                                    else if ((postRecord.State == -2) ||
                                             (postRecord.Direction == 2))
                                    {
                                        // As with voice messages, direction 2 shows the play icon
                                        // without waiting for State -2; an empty ResName leaves
                                        // the icon and listeners unchanged.
                                        if (!String.IsNullOrEmpty(postRecord.ResName))
                                        {
                                            imgAudioView.SetImageResource(Resource.Drawable.ic_post_audio); // thumbnail audio downloaded
                                            imgAudioView.Visibility = ViewStates.Visible;
                                            bgAudioView.Tag = adapterDataPosition.ToString();
                                            bgAudioView.SetOnClickListener(fragment);
                                            bgAudioView.SetOnLongClickListener(fragment);
                                        }
                                    }
                                    else
                                    {
                                        imgAudioView.Visibility = ViewStates.Gone;
                                        bgAudioView.SetOnClickListener(null);
                                        bgAudioView.SetOnLongClickListener(null);
                                    }

                                    TextView txt_FileExt = view.FindViewById<TextView>(Resource.Id.list_voice_type);
                                    // FileExtension goes into its own label beside the name.
                                    txt_FileExt.Text = postRecord.FileExtension;

                                    LinearLayout layoutDloadCancel = view.FindViewById<LinearLayout>(Resource.Id.list_img_cancel_layout);
                                    ProgressBar prog = view.FindViewById<ProgressBar>(Resource.Id.list_img_prog);
                                    TextView txtFileSize = view.FindViewById<TextView>(Resource.Id.list_img_size);
                                    ImageButton btnCancelTop = view.FindViewById<ImageButton>(Resource.Id.list_audio_dload_cancel);
                                    txtFileSize.Text = postRecord.FileSizeText;
                                    // Same ladder as the image case, using the shared image
                                    // progress and size controls with the audio cancel button.
                                    if ((postRecord.State == -5) ||
                                        (postRecord.State == -4) ||
                                        (postRecord.State == -3))
                                    {
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Visible;
                                        prog.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        txtFileSize.Visibility = ViewStates.Visible;
                                        btnCancelTop.Visibility = ViewStates.Visible;
                                        btnCancelTop.Tag = adapterDataPosition.ToString();
                                        btnCancelTop.SetOnClickListener(fragment);
                                    }
                                    else if (postRecord.State >= 0) //dloading progress %
                                    {
                                        prog.Visibility = ViewStates.Visible;
                                        prog.Progress = postRecord.State;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        txtFileSize.Visibility = ViewStates.Visible;
                                        btnCancelTop.Visibility = ViewStates.Visible;
                                        btnCancelTop.Tag = adapterDataPosition.ToString();
                                        btnCancelTop.SetOnClickListener(fragment);
                                    }
                                    else if (postRecord.State == -2) //dload success tick
                                    {
                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);
                                        txtFileSize.Visibility = ViewStates.Gone;
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                        btnCancelTop.SetOnClickListener(null);
                                    }
                                    else if (postRecord.State == -1) // dload failed dload icon
                                    {
                                        layoutDloadCancel.Visibility = ViewStates.Visible;
                                        layoutDloadCancel.Tag = adapterDataPosition.ToString();

                                        ImageView imgCloudView = view.FindViewById<ImageView>(Resource.Id.list_img_cloud);
                                        imgCloudView.SetImageResource(Resource.Drawable.ic_cloud_download);
                                        layoutDloadCancel.SetOnClickListener(fragment);

                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        txtFileSize.Visibility = ViewStates.Visible;
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                        btnCancelTop.SetOnClickListener(null);
                                    }
                                    else if (postRecord.State == -6)
                                    {
                                        layoutDloadCancel.Visibility = ViewStates.Gone;
                                        layoutDloadCancel.SetOnClickListener(null);

                                        prog.Visibility = ViewStates.Gone;
                                        view.FindViewById<ProgressBar>(Resource.Id.list_img_waiting_prog).Visibility = ViewStates.Gone;
                                        txtFileSize.Visibility = ViewStates.Visible;
                                        btnCancelTop.Visibility = ViewStates.Gone;
                                    }
                                }

                                // The caption is handled here for both audio variants.
                                TextView viewImgTxt = view.FindViewById<TextView>(Resource.Id.list_img_txt);
                                if (string.IsNullOrEmpty(postRecord.Txt))
                                {
                                    viewImgTxt.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    viewImgTxt.Text = postRecord.Txt;
                                    viewImgTxt.Visibility = ViewStates.Visible;
                                }
                                break;
                            }

                            default:
                                break;
                        }
                    }

                    // A state of -2, possibly just copied from application state above, refreshes
                    // the posted date again.
                    if (postRecord.State == -2)
                    {
                        ResetDateTimeStamp(view, adapterDataPosition);
                    }

                    // A Visibility value of 1 shows the last-send-time label; any other value
                    // collapses it.
                    if (postRecord.Visibility == 1)
                    {
                        view.FindViewById<TextView>(Resource.Id.txt_last_send_time).Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.txt_last_send_time).Visibility = ViewStates.Gone;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

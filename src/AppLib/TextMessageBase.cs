/*
 * Drives the writing screen. A subclass assigns the views and resource ids below before calling
 * Init. Init keeps the character counter current and wires the buttons; both send buttons first
 * require non-blank text. Sending as text posts the trimmed text as Type 1. Sending as image opens
 * a prompt where the theme spinner, the alignment buttons, the watermark check box and the seek
 * bar each redraw the preview through DrawPreview, which keeps the latest bitmap in picture.
 * SendAsImage writes that bitmap as a PNG and posts it as Type 2.
 */
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace AppLib
{
    // A dialog for writing a post, sent as text or as a picture of the text drawn on one of the themes' backgrounds.
    public class TextMessageBase : PxtDroidCore.Activity
    {
        /// <summary>
        /// Used only as the total shown beside the typed count.
        /// </summary>
        const int MaxTextLength = 1000;

        public string TempStoragePath { get; set; }
        public int SimpleAlertDlgThemeId { get; set; }
        public TextMessageEditText EtMessage { get; set; }
        public Button BtnDone { get; set; }
        public Button BtnSendAsText { get; set; }
        public Button BtnSendAsImage { get; set; }
        public Button BtnCancel { get; set; }
        public LinearLayout OuterLayout { get; set; }
        public TextView TvChar { get; set; }
        public TextView TvTotal { get; set; }
        public TextView TvFor { get; set; }
        /// <summary>
        /// Ids looked up inside the prompt layout that ShowImagePrompt inflates.
        /// </summary>
        public int PromptViewResId { get; set; }
        public int PbProgressResId { get; set; }
        public int PreviewImageResId { get; set; }
        public int ChkWatermarkResId { get; set; }
        public int SbWatermarkResId { get; set; }
        public int LlWatermarkResId { get; set; }
        public int SpinnerResId { get; set; }
        public int AdapterDataResId { get; set; }
        public int AdapterViewResId { get; set; }
        public int LeftBtnResId { get; set; }
        public int CenterBtnResId { get; set; }
        public int RightBtnResId { get; set; }
        public Color BtnColor { get; set; }
        public Color TipTileBorderColor { get; set; }
        /// <summary>
        /// Background drawable and text colour pairs. Their order in DrawPicture must match the
        /// items of AdapterDataResId, because the spinner position indexes both arrays.
        /// </summary>
        public int ThemeYellowNoteResId { get; set; }
        public int ThemeYellowNoteTxtClrId { get; set; }
        public int ThemeBlueNoteResId { get; set; }
        public int ThemeBlueNoteTxtClrId { get; set; }
        public int ThemeGreenNoteResId { get; set; }
        public int ThemeGreenNoteTxtClrId { get; set; }
        public int ThemeClassicBoardResId { get; set; }
        public int ThemeClassicBoardTxtClrId { get; set; }
        public int ThemeBlackBoardResId { get; set; }
        public int ThemeBlackBoardTxtClrId { get; set; }
        public int ThemeGreenBoardResId { get; set; }
        public int ThemeGreenBoardTxtClrId { get; set; }
        public int ThemeCorkBoardResId { get; set; }
        public int ThemeCorkBoardTxtClrId { get; set; }
        public int ThemeCalmIvoryResId { get; set; }
        public int ThemeCalmIvoryTxtClrId { get; set; }
        public int ThemeBrightBlueResId { get; set; }
        public int ThemeBrightBlueTxtClrId { get; set; }
        public int ThemeVintageResId { get; set; }
        public int ThemeVintageTxtClrId { get; set; }
        public int ThemeAngelPinkResId { get; set; }
        public int ThemeAngelPinkTxtClrId { get; set; }
        public int ThemeElegantStripsResId { get; set; }
        public int ThemeElegantStripsTxtClrId { get; set; }
        public int ThemeVibrantResId { get; set; }
        public int ThemeVibrantTxtClrId { get; set; }
        public int ThemeVividResId { get; set; }
        public int ThemeVividTxtClrId { get; set; }
        public int ThemeBrickWallResId { get; set; }
        public int ThemeBrickWallTxtClrId { get; set; }
        public int ThemeRedLeatherResId { get; set; }
        public int ThemeRedLeatherTxtClrId { get; set; }

        /// <summary>
        /// Set by ShowImagePrompt and read by DrawPicture, so drawing cannot happen before the
        /// prompt exists.
        /// </summary>
        Spinner spinner;
        CheckBox chkWatermark;
        SeekBar sbWatermark;
        ImageView ivPreview;
        /// <summary>
        /// Kept for the life of the activity, so reopening the prompt keeps the alignment chosen
        /// last time.
        /// </summary>
        Paint.Align alignment = Paint.Align.Center;
        /// <summary>
        /// The latest preview; SendAsImage compresses this bitmap rather than drawing a new one.
        /// </summary>
        Bitmap picture;

        public void Init()
        {
            TvFor.Text = "/";
            TvTotal.Text = MaxTextLength.ToString();
            // The counter counts untrimmed characters, including spaces and newlines.
            TvChar.Text = EtMessage.Text.Length.ToString();
            EtMessage.TextChanged += (s, e) => TvChar.Text = EtMessage.Text.Length.ToString();

            // Done only hides the keyboard and sends nothing.
            BtnDone.Click += (s, e) => ((InputMethodManager)GetSystemService(InputMethodService)).HideSoftInputFromWindow(EtMessage.WindowToken, HideSoftInputFlags.None);
            BtnCancel.Click += (s, e) => Finish();
            BtnSendAsText.Click += (s, e) =>
            {
                if (IsTextAccepted())
                {
                    // A text post has no file, so null is passed for the path.
                    NewPost.Send(this, new Post { Type = 1, Txt = EtMessage.Text.Trim() }, null);
                }
            };
            BtnSendAsImage.Click += (s, e) =>
            {
                if (IsTextAccepted())
                {
                    ShowImagePrompt();
                }
            };
        }

        bool IsTextAccepted()
        {
            // Whitespace-only text is rejected; text is counted untrimmed but sent trimmed.
            if (EtMessage.Text.Trim().Length == 0)
            {
                Toast.MakeText(this, "Type a message first.", ToastLength.Short).Show();
                return false;
            }
            return true;
        }

        void ShowImagePrompt()
        {
            View promptView = LayoutInflater.Inflate(PromptViewResId, null);
            ivPreview = promptView.FindViewById<ImageView>(PreviewImageResId);
            ivPreview.SetBackgroundColor(TipTileBorderColor);   // the preview's border

            spinner = promptView.FindViewById<Spinner>(SpinnerResId);
            spinner.Adapter = ArrayAdapter.CreateFromResource(this, AdapterDataResId, AdapterViewResId);
            spinner.ItemSelected += (s, e) => DrawPreview();

            LinearLayout llWatermark = promptView.FindViewById<LinearLayout>(LlWatermarkResId);
            llWatermark.Visibility = ViewStates.Gone;
            sbWatermark = promptView.FindViewById<SeekBar>(SbWatermarkResId);
            // The watermark row stays hidden until the box is checked, and the seek bar starts at
            // half, giving a half-opaque watermark.
            sbWatermark.Progress = sbWatermark.Max / 2;
            sbWatermark.ProgressChanged += (s, e) => DrawPreview();
            chkWatermark = promptView.FindViewById<CheckBox>(ChkWatermarkResId);
            chkWatermark.CheckedChange += (s, e) =>
            {
                llWatermark.Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Gone;
                DrawPreview();
            };

            Button[] alignButtons = { promptView.FindViewById<Button>(LeftBtnResId), promptView.FindViewById<Button>(CenterBtnResId), promptView.FindViewById<Button>(RightBtnResId) };
            Paint.Align[] alignments = { Paint.Align.Left, Paint.Align.Center, Paint.Align.Right };
            for (int i = 0; i < alignButtons.Length; i++)
            {
                // Copied on each pass so that every click handler captures its own alignment.
                // Capturing i would give 3 by click time, which is past the end of alignments.
                Paint.Align buttonAlignment = alignments[i];
                // Highlights the button for the current alignment with BtnColor and clears the
                // others.
                alignButtons[i].SetBackgroundColor(buttonAlignment == alignment ? BtnColor : Color.Transparent);
                alignButtons[i].Click += (s, e) =>
                {
                    alignment = buttonAlignment;
                    for (int j = 0; j < alignButtons.Length; j++)
                    {
                        alignButtons[j].SetBackgroundColor(alignments[j] == alignment ? BtnColor : Color.Transparent);
                    }
                    DrawPreview();
                };
            }

            // Send posts the last preview; Cancel only closes the dialog, leaving the typed text
            // in place.
            new AndroidX.AppCompat.App.AlertDialog.Builder(this, SimpleAlertDlgThemeId)
                .SetView(promptView)
                .SetPositiveButton("Send", (s, e) => SendAsImage())
                .SetNegativeButton("Cancel", (s, e) => { })
                .Create()
                .Show();

            // The first preview is drawn once every control it reads is assigned; the progress bar
            // is hidden afterwards.
            DrawPreview();
            promptView.FindViewById<ProgressBar>(PbProgressResId).Visibility = ViewStates.Gone;
        }

        void DrawPreview()
        {
            picture = DrawPicture(EtMessage.Text.Trim());
            ivPreview.SetImageBitmap(picture);
        }

        void SendAsImage()
        {
            // The name is fixed, so each image send overwrites the previous message.png in
            // TempStoragePath.
            string imagePath = Path.Combine(TempStoragePath, "message.png");
            using (FileStream stream = File.Create(imagePath))
            {
                picture.Compress(Bitmap.CompressFormat.Png, 100, stream);
            }
            NewPost.Send(this, new Post { Type = 2 }, imagePath);
        }

        // The text, wrapped and shrunk to fit, on the selected theme's background in its text colour, with the institute's name as a watermark.
        Bitmap DrawPicture(string text)
        {
            int[] backgrounds = { ThemeYellowNoteResId, ThemeBlueNoteResId, ThemeGreenNoteResId, ThemeClassicBoardResId, ThemeBlackBoardResId, ThemeGreenBoardResId, ThemeCorkBoardResId, ThemeCalmIvoryResId,
                ThemeBrightBlueResId, ThemeVintageResId, ThemeAngelPinkResId, ThemeElegantStripsResId, ThemeVibrantResId, ThemeVividResId, ThemeBrickWallResId, ThemeRedLeatherResId };
            int[] textColors = { ThemeYellowNoteTxtClrId, ThemeBlueNoteTxtClrId, ThemeGreenNoteTxtClrId, ThemeClassicBoardTxtClrId, ThemeBlackBoardTxtClrId, ThemeGreenBoardTxtClrId, ThemeCorkBoardTxtClrId, ThemeCalmIvoryTxtClrId,
                ThemeBrightBlueTxtClrId, ThemeVintageTxtClrId, ThemeAngelPinkTxtClrId, ThemeElegantStripsTxtClrId, ThemeVibrantTxtClrId, ThemeVividTxtClrId, ThemeBrickWallTxtClrId, ThemeRedLeatherTxtClrId };
            // The spinner position indexes both arrays, so the spinner may offer at most 16 items.
            int theme = spinner.SelectedItemPosition;

            Bitmap bitmap;
            using (Bitmap background = BitmapFactory.DecodeResource(Resources, backgrounds[theme]))
            {
                // A decoded resource bitmap is immutable; the mutable ARGB copy is what the Canvas
                // draws on, and the decoded original is disposed.
                bitmap = background.Copy(Bitmap.Config.Argb8888, true);
            }
            Canvas canvas = new Canvas(bitmap);
            Paint paint = new Paint { AntiAlias = true, TextAlign = alignment };
            paint.Color = textColors[theme] == 0 ? Color.White : Resources.GetColor(textColors[theme]);   // the boards have chalk-white text

            float margin = bitmap.Width / 16f;
            // Each side gets a margin of a sixteenth of the width, and text starts at an eighth of
            // the height. An 800x600 background gives 50 px margins, 75 px text and a 700 px wrap
            // width.
            paint.TextSize = bitmap.Height / 8f;
            List<string> lines = WrapText(text, paint, bitmap.Width - 2 * margin);
            // Each line takes 1.25 text heights. While the lines overflow the height minus both
            // margins, the size shrinks by 10% and the text is rewrapped, stopping at 8 px even if
            // it still overflows. At 600 px the limit is 500: six lines at 75 need 562.5, then
            // 506.25 at 67.5, then 455.6 at 60.75 if there are still six lines.
            while (lines.Count * paint.TextSize * 1.25f > bitmap.Height - 2 * margin && paint.TextSize > 8)
            {
                paint.TextSize *= 0.9f;
                lines = WrapText(text, paint, bitmap.Width - 2 * margin);
            }

            // x is the anchor that Paint.TextAlign measures from: the left margin, the right
            // margin or the centre.
            float x = alignment == Paint.Align.Left ? margin : alignment == Paint.Align.Right ? bitmap.Width - margin : bitmap.Width / 2f;
            // Centres the block vertically; adding one TextSize moves from the block's top down to
            // the first baseline.
            float y = (bitmap.Height - lines.Count * paint.TextSize * 1.25f) / 2 + paint.TextSize;
            foreach (string line in lines)
            {
                canvas.DrawText(line, x, y, paint);
                y += paint.TextSize * 1.25f;
            }

            if (chkWatermark.Checked)
            {
                paint.TextAlign = Paint.Align.Center;
                paint.TextSize = bitmap.Height / 12f;
                // Opacity follows the seek bar in integer arithmetic: at 50 of 100 it is
                // 255*50/100 = 127.
                paint.Alpha = 255 * sbWatermark.Progress / sbWatermark.Max;
                // The watermark is drawn centred, half a margin above the bottom edge, on top of
                // any message text it meets.
                canvas.DrawText(ApplicationState.Current.InstTitle, bitmap.Width / 2f, bitmap.Height - margin / 2, paint);
            }
            return bitmap;
        }

        static List<string> WrapText(string text, Paint paint, float width)
        {
            List<string> lines = new List<string>();
            // Each newline starts a paragraph, and CR is removed so CRLF counts once. Words are
            // split on single spaces, so runs of spaces produce empty words.
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    // A word joins the current line unless the longer line would exceed the width.
                    // A single word wider than the width still gets its own line and is never
                    // broken.
                    if (line.Length > 0 && paint.MeasureText(longer) > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = longer;
                    }
                }
                // Every paragraph adds at least one line, so an empty line in the text stays blank
                // in the picture.
                lines.Add(line);
            }
            return lines;
        }
    }
}

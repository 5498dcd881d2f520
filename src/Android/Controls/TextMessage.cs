/*
 * A dialog-themed activity that sets its layout and passes this app's views, layout ids, view ids,
 * colours and theme resources to the base class through its properties. It then calls Init. The
 * order matters: SetContentView must come before the FindViewById lookups, and Init is called only
 * after every assignment.
 */
using AppLib;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using System;
using Android.Database;
using Android.Provider;
using Android.Webkit;

namespace institute
{
    /// <summary>
    /// Uses the custom dialog theme, so the activity is displayed as a dialog rather than a full
    /// screen.
    /// </summary>
    [Activity(Label = "Text Message", Theme = "@style/Theme.CustomDialog")]
    public class TextMessage : TextMessageBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // This must come first, because FindViewById searches the content view set here.
            this.SetContentView(Resource.Layout.text_message);

            // The temporary storage path is taken from the shared application state in MainApp.
            TempStoragePath = (Application as MainApp).AppState.TempStoragePath;
            SimpleAlertDlgThemeId = Resource.Style.ThemeDialogAlert;

            EtMessage = FindViewById<TextMessageEditText>(Resource.Id.etMessage);
            BtnDone = FindViewById<Button>(Resource.Id.btnDone);
            OuterLayout = FindViewById<LinearLayout>(Resource.Id.outerLayout);
            TvChar = FindViewById<TextView>(Resource.Id.tvChar);
            BtnSendAsText = FindViewById<Button>(Resource.Id.btnSendAsText);
            BtnSendAsImage = FindViewById<Button>(Resource.Id.btnSendAsImage);
            BtnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            TvTotal = FindViewById<TextView>(Resource.Id.tvTotal);
            TvFor = FindViewById<TextView>(Resource.Id.tvFor);

            // Only resource ids are stored from here on. These views are not looked up here, and
            // the base class receives them as raw ids.
            PromptViewResId = Resource.Layout.image_stat_layout;

            PbProgressResId = Resource.Id.pbProgress;
            PreviewImageResId = Resource.Id.ivPreview;
            ChkWatermarkResId = Resource.Id.chkWatermark;
            SbWatermarkResId = Resource.Id.sbWatermark;
            LlWatermarkResId = Resource.Id.llWatermark;
            SpinnerResId = Resource.Id.spinner;
            AdapterDataResId = Resource.Array.backgroundThemeArray;
            // The spinner rows use the platform's built-in simple spinner item layout, while the
            // entries come from the app's background theme array.
            AdapterViewResId = Android.Resource.Layout.SimpleSpinnerItem;

            LeftBtnResId = Resource.Id.btnLeft;
            // Colours are resolved to actual colour values here, unlike the theme text-colour
            // fields below, which stay as resource ids.
            BtnColor = Resources.GetColor(Resource.Color.ButtonColor);
            CenterBtnResId = Resource.Id.btnCenter;
            RightBtnResId = Resource.Id.btnRight;

            TipTileBorderColor = Resources.GetColor(Resource.Color.PrimaryDarkColor);

            // Each theme is given as a background drawable id paired with a text colour id. The
            // black and green boards get no text colour id in this method.
            ThemeYellowNoteResId = Resource.Drawable.note_yellow;
            ThemeYellowNoteTxtClrId = Resource.Color.TxtColorBlack;
            ThemeBlueNoteResId = Resource.Drawable.note_blue;
            ThemeBlueNoteTxtClrId = Resource.Color.TxtColorBlack;
            ThemeGreenNoteResId = Resource.Drawable.note_green;
            ThemeGreenNoteTxtClrId = Resource.Color.TxtColorBlack;
            ThemeClassicBoardResId = Resource.Drawable.board_dustgrey;
            ThemeClassicBoardTxtClrId = Resource.Color.TxtColorDuskWhite;
            ThemeBlackBoardResId = Resource.Drawable.board_black;
            ThemeGreenBoardResId = Resource.Drawable.board_green;
            ThemeCorkBoardResId = Resource.Drawable.board_cork;
            ThemeCorkBoardTxtClrId = Resource.Color.TxtColorGoldenrod;
            ThemeCalmIvoryResId = Resource.Drawable.theme_calmivory;
            ThemeCalmIvoryTxtClrId = Resource.Color.TxtColorZuccini;
            ThemeBrightBlueResId = Resource.Drawable.theme_brightblue;
            ThemeBrightBlueTxtClrId = Resource.Color.TxtColorYellow;
            ThemeVintageResId = Resource.Drawable.theme_vintage;
            ThemeVintageTxtClrId = Resource.Color.TxtColorVividBlue;
            ThemeAngelPinkResId = Resource.Drawable.theme_angelpink;
            ThemeAngelPinkTxtClrId = Resource.Color.TxtColorGolden;
            ThemeElegantStripsResId = Resource.Drawable.theme_elegant_strips;
            ThemeElegantStripsTxtClrId = Resource.Color.TxtColorCrimson;
            ThemeVibrantResId = Resource.Drawable.theme_vibrant;
            ThemeVibrantTxtClrId = Resource.Color.TxtColorZuccini;
            ThemeVividResId = Resource.Drawable.theme_vivid;
            ThemeVividTxtClrId = Resource.Color.TxtColorZuccini;
            ThemeBrickWallResId = Resource.Drawable.theme_brickwall;
            ThemeBrickWallTxtClrId = Resource.Color.TxtColorCharcoal;
            ThemeRedLeatherResId = Resource.Drawable.theme_redleather;
            ThemeRedLeatherTxtClrId = Resource.Color.TxtColorCrimson;

            // Init runs last, after every view, id and colour above has been assigned.
            Init();
        }

    }
}

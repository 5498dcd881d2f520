using Android.Graphics;
using Android.Widget;

namespace AppLib
{
    public class TextMessageBase : PxtDroidCore.Activity
    {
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

        public void Init()
        {
        }
    }
}

namespace AppLib
{
    public class GalleryPhotoMessageBase : PxtDroidCore.Activity
    {
        public int ImagePostPromptResId { get; set; }
        public int ImgPromptResId { get; set; }

        public void Init()
        {
        }
    }
}

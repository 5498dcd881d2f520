namespace AppLib
{
    public class FileMessageBase : PxtDroidCore.Activity
    {
        public void Init()
        {
        }
    }
}

/*
 * An EditText subclass with no added behaviour, created from layout XML through its attribute
 * constructor.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace AppLib
{
    public class TextMessageEditText : EditText
    {
        public TextMessageEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

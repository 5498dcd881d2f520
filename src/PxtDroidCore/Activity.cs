namespace PxtDroidCore
{
    // The base of the app's AppCompat activities.
    public abstract class Activity : AndroidX.AppCompat.App.AppCompatActivity
    {
    }

    // The base of the app's AndroidX fragments.
    public abstract class Fragment : AndroidX.Fragment.App.Fragment
    {
    }
}

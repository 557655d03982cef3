// Stands in for Android.Text.Method.IKeyListener and TextKeyListener: what lets the user type into a field
// (an EditText with KeyListener = null is read-only).
namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    public class TextKeyListener : Java.Lang.Object, IKeyListener
    {
        public static TextKeyListener Instance { get; } = new TextKeyListener();
    }
}

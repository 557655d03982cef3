namespace Android.App { public class Placeholder {} }

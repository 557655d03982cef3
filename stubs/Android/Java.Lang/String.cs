// Stands in for Java.Lang.String, Integer and the ICharSequence they share: boxed values compared by value.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Declares none of the members Xamarin.Android's ICharSequence has, such as CharAt and Length.
    /// </summary>
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString() => value;

        public override bool Equals(object obj) => obj is String s && s.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public int IntValue() => value;

        public override string ToString() => value.ToString();

        public override bool Equals(object obj) => obj is Integer i && i.value == value;

        public override int GetHashCode() => value;
    }
}

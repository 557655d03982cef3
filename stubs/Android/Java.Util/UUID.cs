// Stands in for Java.Util.UUID: a 128-bit id kept as its lowercase text form.
using System;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => value.ToString("D");

        public override bool Equals(object obj) => obj is UUID u && u.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}

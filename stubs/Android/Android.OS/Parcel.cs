// Stands in for Android.OS.Parcel, IParcelable and IParcelableCreator: values written in order and read
// back in order; a parcelable is rebuilt through its CREATOR, as Android does between activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.OS
{
    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    public interface IParcelable : Android.Runtime.IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : Android.Runtime.IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> values = new List<object>();
        int position;

        public static Parcel Obtain() => new Parcel();

        public void WriteString(string value) => values.Add(value);
        public void WriteInt(int value) => values.Add(value);
        public void WriteLong(long value) => values.Add(value);
        public void WriteDouble(double value) => values.Add(value);
        public void WriteFloat(float value) => values.Add(value);
        public void WriteByte(sbyte value) => values.Add(value);
        public string ReadString() => (string)values[position++];
        public int ReadInt() => (int)values[position++];
        public long ReadLong() => (long)values[position++];
        public double ReadDouble() => (double)values[position++];
        public float ReadFloat() => (float)values[position++];
        public sbyte ReadByte() => (sbyte)values[position++];
        public void Recycle() { }

        internal sealed class Marshalled
        {
            public Type Type;
            public Parcel Parcel;
            public IParcelable Direct;

            public Java.Lang.Object Unmarshal()
            {
                var creator = Type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    .FirstOrDefault(m => m.GetParameters().Length == 0 && m.GetCustomAttributesData().Any(a =>
                        a.AttributeType.Name == "ExportFieldAttribute" && a.ConstructorArguments.Count > 0
                        && (string)a.ConstructorArguments[0].Value == "CREATOR"));
                if (creator == null)
                    return Direct as Java.Lang.Object;
                Parcel.position = 0;
                return ((IParcelableCreator)creator.Invoke(null, null)).CreateFromParcel(Parcel);
            }
        }

        internal static Marshalled Marshal(IParcelable value)
        {
            var p = new Parcel();
            value.WriteToParcel(p, ParcelableWriteFlags.None);
            return new Marshalled { Type = value.GetType(), Parcel = p, Direct = value };
        }
    }
}

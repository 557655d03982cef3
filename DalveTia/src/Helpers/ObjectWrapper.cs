/*
 * Wraps a value of any type in a Java.Lang.Object. The constructor sets the value, and it is
 * private to change afterward.
 */
using System;
using Java.Lang;

namespace DalveTia.Helpers
{
    internal class ObjectWrapper<T> : Java.Lang.Object
    {
        #region Constructors and Destructors

        public ObjectWrapper(T value)
        {
            Value = value;
        }

        #endregion

        #region Public Properties

        public T Value { get; private set; }

        #endregion
    }
}

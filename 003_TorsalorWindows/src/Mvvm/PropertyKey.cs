using System;

namespace Torsalor.Windows.Mvvm
{
    /// <summary>
    /// A property key for use in <see cref="PropertyStore"/>.  It provides type checking and avoids weak strings.
    /// </summary>
    public abstract class PropertyKey
    {
        /// <summary>
        /// The value type of the property.
        /// </summary>
        public abstract Type Type { get; }

        /// <summary>
        /// The weakly typed form of the property name.
        /// </summary>
        public abstract string PropertyName { get; }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="PropertyKey"/>.
        /// </summary>
        /// <param name="other">The <see cref="Object"/> to compare with the current <see cref="PropertyKey"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="Object"/> is equal to the current <see cref="PropertyKey"/>; otherwise, <c>false</c>.</returns>
        public bool Equals(PropertyKey other)
        {
            if (other == null)
                return false;

            // Two keys match only when both the value type and the name match, so keys that share
            // a name but hold different types stay distinct.
            return Equals(Type, other.Type) && Equals(PropertyName, other.PropertyName);
        }

        public override bool Equals(object obj)
        {
            // The same instance is equal without comparing its fields.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any object that is not a PropertyKey becomes null here and compares as unequal.
            return Equals(obj as PropertyKey);
        }

        public override int GetHashCode()
        {
            // This hashes the same two fields that Equals compares, so equal keys produce equal
            // hashes.
            return Type.GetHashCode() ^ PropertyName.GetHashCode();
        }
    }

    /// <summary>
    /// A strongly typed property key.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class PropertyKey<T> : PropertyKey
    {
        public override Type Type
        {
            // The type comes from T, so it can never disagree with the generic argument.
            get { return typeof (T); }
        }

        public override string PropertyName { get; }

        /// <summary>
        /// Creates a new instance of <see cref="PropertyKey{T}" />.
        /// </summary>
        public PropertyKey(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="PropertyKey{T}"/>.
        /// </summary>
        /// <param name="other">The <see cref="Object"/> to compare with the current <see cref="PropertyKey{T}"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="Object"/> is equal to the current <see cref="PropertyKey{T}"/>; otherwise, <c>false</c>.</returns>
        public bool Equals(PropertyKey<T> other)
        {
            if (other == null)
                return false;

            // Only the name is compared because T already fixes the type. Equals(object) never
            // reaches this overload; it goes through the base comparison of type and name.
            return Equals(PropertyName, other.PropertyName);
        }
    }
}

using System;
using System.IO;

namespace ProgrammableAppSigner
{
    /// <summary>
    /// A struct guaranteed to always contain an absolute path, hence one that doesn't depend on the current working directory.
    /// </summary>
    public struct AbsolutePath : IEquatable<AbsolutePath>
    {
        /// <summary>
        /// Never null for instances built by the factory methods, but default(AbsolutePath) holds
        /// null, which is why GetHashCode guards against it.
        /// </summary>
        private readonly string value;

        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Private so that every instance goes through a factory that either checks rootedness,
        /// combines with an absolute base or reads the working directory.
        /// </summary>
        private AbsolutePath(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Initializes an <see cref="AbsolutePath"/> from the passed string.
        /// </summary>
        /// <remarks>
        /// This overload should be used if the passed path should not be interpreted as a relative path, even if it isn't absolute.
        /// This could be helpful to detect user errors like <c>myApp</c> instead of the actually needed <c>myApp\</c>,
        /// because the former is a relative path while the latter is an absolute path.
        /// </remarks>
        /// <param name="value">The string to use for initialization. Must be an absolute path and must not be <c>null</c>.</param>
        /// <returns>A non-null nullable <see cref="AbsolutePath"/> if <paramref name="value"/> is an absolute path, otherwise <c>null</c>.</returns>
        /// <exception cref="ArgumentException"><paramref name="value"/> contains one or more of the invalid characters defined in <see cref="Path.GetInvalidPathChars"/></exception>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        public static AbsolutePath? FromString(string value)
        {
            // Path.IsPathRooted also accepts drive-relative forms such as "\dir" or "C:dir", so a
            // non-null result is rooted but not necessarily fully qualified.
            return Path.IsPathRooted(value) ? new AbsolutePath(value) : (AbsolutePath?)null;
        }

        /// <summary>
        /// Creates an absolute path from a path that might be absolute or relative to a given base path.
        /// </summary>
        /// <remarks>
        /// This overload should be used if the passed path might be relative or absolute and both cases make sense.
        /// </remarks>
        /// <param name="relativeOrAbsolute">An absolute or relative path string.</param>
        /// <param name="baseIfRelative">If relativeOrAbsolute is a relative path string, this parameter defines the path relative to.</param>
        /// <returns>An <see cref="AbsolutePath"/> initialized to <paramref name="relativeOrAbsolute"/> interpreted relative to
        /// <paramref name="baseIfRelative"/> if <paramref name="relativeOrAbsolute"/> is a relative path.</returns>
        public static AbsolutePath FromRelativePath(string relativeOrAbsolute, AbsolutePath baseIfRelative)
        {
            // When relativeOrAbsolute is rooted, baseIfRelative is ignored entirely; Path.Combine
            // would do the same, but the explicit branch keeps the result independent of the base.
            return Path.IsPathRooted(relativeOrAbsolute) 
                ? new AbsolutePath(relativeOrAbsolute)
                : new AbsolutePath(Path.Combine(baseIfRelative.value, relativeOrAbsolute));
        }

        /// <summary>
        /// Returns an <see cref="AbsolutePath"/> object initialized with the path of the current process's working directory
        /// </summary>
        /// <returns>An <see cref="AbsolutePath"/> initialized to the path of the current process's working directory.</returns>
        public static AbsolutePath CurrentWorkingDirectory()
        {
            return new AbsolutePath(Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Combines an absolute path with a relative path.
        /// </summary>
        /// <param name="relative">The second path to combine with this one.</param>
        /// <returns>An <see cref="AbsolutePath"/> representing the result of concatenating the two paths.</returns>
        public AbsolutePath Combine(string relative)
        {
            // If relative is itself rooted, Path.Combine discards this path and returns relative,
            // so the result is still rooted.
            return new AbsolutePath(Path.Combine(this.Value, relative));
        }

        /// <summary>
        /// Appends a certain string to the last path component of this path. Only useful in a few very specific cases.
        /// Trailing directory separator chars are removed before appending, otherwise <paramref name="appended"/>
        /// would be appended to the second last path component.
        /// </summary>
        /// <param name="appended">The string to append to the last path component of this path.</param>
        /// <returns>A new path with the last path component having <paramref name="appended"/> appended to it.</returns>
        public AbsolutePath AppendToLastComponent(string appended)
        {
            // Example: "C:\out\" with ".zip" gives "C:\out.zip", not "C:\out\.zip".
            return new AbsolutePath(value.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + appended);
        }

        public override string ToString()
        {
            return value;
        }

        public bool Equals(AbsolutePath other)
        {
            // Ordinal, case-sensitive comparison: "C:\A" and "c:\a" are unequal even though
            // Windows treats them as the same path.
            return string.Equals(value, other.value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is AbsolutePath && Equals((AbsolutePath)obj);
        }

        public override int GetHashCode()
        {
            return (value != null ? value.GetHashCode() : 0);
        }
    }
}

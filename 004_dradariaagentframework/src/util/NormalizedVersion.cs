using System;
using System.Linq;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// A dotted version compared by value, part by part, with trailing zero parts dropped: "10",
    /// "10.0" and "10.0.0" are equal, and "", null and new NormalizedVersion() are the empty
    /// version, equal to "0". Each part counts only its leading digits ("19045 S" is 19045, "x" 0).
    /// </summary>
    public class NormalizedVersion : IComparable<NormalizedVersion>
    {
        private readonly long[] _parts;

        public NormalizedVersion() : this(null)
        {
        }

        public NormalizedVersion(string version) : this(version, int.MaxValue)
        {
        }

        /// <summary>
        /// Keeps only the first parts, e.g. ("6.3.9600", 2) is 6.3.
        /// </summary>
        public NormalizedVersion(string version, int parts)
        {
            var all = (version ?? string.Empty).Split('.').Take(parts)
                .Select(p => long.Parse("0" + new string(p.Trim().TakeWhile(char.IsDigit).ToArray()))).ToList();
            while (all.Count > 0 && all[all.Count - 1] == 0)
            {
                all.RemoveAt(all.Count - 1);
            }
            _parts = all.ToArray();
        }

        public static NormalizedVersion Parse(string version)
        {
            return new NormalizedVersion(version);
        }

        public int CompareTo(NormalizedVersion other)
        {
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                int compared = (i < _parts.Length ? _parts[i] : 0).CompareTo(i < other._parts.Length ? other._parts[i] : 0);
                if (compared != 0)
                {
                    return compared;
                }
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as NormalizedVersion;
            return !ReferenceEquals(other, null) && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return string.Join(".", _parts).GetHashCode();
        }

        public static bool operator ==(NormalizedVersion a, NormalizedVersion b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(NormalizedVersion a, NormalizedVersion b)
        {
            return !(a == b);
        }

        public static bool operator >=(NormalizedVersion a, NormalizedVersion b)
        {
            return a.CompareTo(b) >= 0;
        }

        public static bool operator <=(NormalizedVersion a, NormalizedVersion b)
        {
            return a.CompareTo(b) <= 0;
        }
    }
}

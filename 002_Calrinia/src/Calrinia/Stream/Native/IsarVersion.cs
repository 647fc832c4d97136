using System;

namespace Calrinia.Stream.Native
{
    /// <summary>
    /// A version packed into one uint as the native library passes it: major in the high 16 bits,
    /// then 8 bits of minor and 8 of patch. Packed values therefore order like versions, so 2024.0.0
    /// is above every 2023 version.
    /// </summary>
    public struct IsarVersion : IEquatable<IsarVersion>
    {
        private uint _packedValue;

        public IsarVersion(uint major, uint minor, uint patch)
        {
            _packedValue = (major & 0xFFFF) << 16 | (minor & 0xFF) << 8 | (patch & 0xFF);
        }

        public IsarVersion(uint packedValue)
        {
            _packedValue = packedValue;
        }

        public uint PackedValue => _packedValue;

        public static bool operator ==(IsarVersion a, IsarVersion b) => a._packedValue == b._packedValue;

        public static bool operator !=(IsarVersion a, IsarVersion b) => a._packedValue != b._packedValue;

        public bool Equals(IsarVersion other) => _packedValue == other._packedValue;

        public override bool Equals(object obj) => obj is IsarVersion other && Equals(other);

        public override int GetHashCode() => (int)_packedValue;

        /// <summary>
        /// Major, minor and patch joined by dots, e.g. "2024.0.0".
        /// </summary>
        public override string ToString()
        {
            return $"{_packedValue >> 16}.{(_packedValue >> 8) & 0xFF}.{_packedValue & 0xFF}";
        }
    }
}

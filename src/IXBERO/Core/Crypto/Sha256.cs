using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace IXBERO.Core.Crypto {
    /// <summary>
    /// SHA-256 of one or more byte sequences taken one after the other.
    /// </summary>
    public static class Sha256 {
        public static List<byte> HashBytes(params IEnumerable<byte>[] parts) {
            using (var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256)) {
                foreach (IEnumerable<byte> part in parts) {
                    sha.AppendData(part.ToArray());
                }
                return new List<byte>(sha.GetHashAndReset());
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace IXBERO.Core.Crypto {
    public class HmacSha256 {
        const int BlockSize = 64;

        byte[] _key;

        /// <summary>
        /// Create an keyed hash algorithm with the specified key.
        /// </summary>
        /// <param name="key">Key to use</param>
        public HmacSha256(byte[] key) {
            // Key is normalized to one 64-byte block: longer keys are replaced by their hash,
            // shorter ones are zero-padded.
            _key = new byte[BlockSize];
            if (key.Length > BlockSize) {
                var hashedKey = Sha256.HashBytes(key);
                hashedKey.CopyTo(_key, 0);
            } else {
                Array.Copy(key, _key, key.Length);
            }
        }

		/// <summary>
		/// Compute HMAC on the given message.
		/// </summary>
		/// <param name="message">Message to authenticate</param>
		/// <returns>The HMAC of the message</returns>
        public byte[] ComputeHash(byte[] message) {
            // Pads are built on copies so _key stays intact across calls.
            var keyOpad = new byte[BlockSize];
            Array.Copy(_key, keyOpad, BlockSize);

            var keyIpad = new byte[BlockSize];
            Array.Copy(_key, keyIpad, BlockSize);

            for (int i = 0; i < BlockSize; i++) {
                keyOpad[i] ^= 0x5c;
                keyIpad[i] ^= 0x36;
            }

            // Per HMAC, the inner hash of the ipad key and message comes first, and the outer hash
            // wraps it.
            var hash = Sha256.HashBytes(keyOpad, Sha256.HashBytes(keyIpad, message));

            byte[] result = new byte[hash.Count];
            hash.CopyTo(result, 0);

            return result;
        }
    }
}

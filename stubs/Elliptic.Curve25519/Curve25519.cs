// Stand-in for the Elliptic.Curve25519 library, which NuGet does not serve: the three calls that
// 026's UserManager makes, handed on to BouncyCastle's X25519 (RFC 7748), raw 32-byte keys.
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace Elliptic
{
    public static class Curve25519
    {
        /// <summary>
        /// Returns a clamped copy of a 32-byte random private key.
        /// </summary>
        public static byte[] ClampPrivateKey(byte[] rawKey)
        {
            byte[] key = (byte[])rawKey.Clone();
            X25519.ClampPrivateKey(key);
            return key;
        }

        public static byte[] GetPublicKey(byte[] privateKey)
        {
            byte[] publicKey = new byte[X25519.PointSize];
            X25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
            return publicKey;
        }

        public static byte[] GetSharedSecret(byte[] privateKey, byte[] peerPublicKey)
        {
            byte[] secret = new byte[X25519.PointSize];
            X25519.ScalarMult(privateKey, 0, peerPublicKey, 0, secret, 0);
            return secret;
        }
    }
}

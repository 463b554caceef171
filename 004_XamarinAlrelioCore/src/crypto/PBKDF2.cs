/*
 * Derives a key from a password and salt with PBKDF2 over HMAC-SHA1. digest splits the requested
 * length into 20-byte blocks, F computes each block by chaining the MAC, and digestHex passes the
 * result to KHash.Byte2Hex. The object holds one HMac instance, which is re-keyed with the
 * password before every MAC it computes.
 */
using System;
using Org.BouncyCastle.Crypto;
using XamarinAlrelioCore.signer;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;

namespace XamarinAlrelioCore.crypto
{
    public class PBKDF2
    {
        private readonly IMac hMac = new Org.BouncyCastle.Crypto.Macs.HMac(new Sha1Digest());

        private void F(byte[] P, byte[] S, int c, byte[] iBuf, byte[] outBytes, int outOff)
        {

            byte[] state = new byte[hMac.GetMacSize()];

            ICipherParameters param = new KeyParameter(P);

            hMac.Init(param);

            if (S != null)
            {
                hMac.BlockUpdate(S, 0, S.Length);
            }

            hMac.BlockUpdate(iBuf, 0, iBuf.Length);

            hMac.DoFinal(state, 0);


            Array.Copy(state, 0, outBytes, outOff, state.Length);

            // Each further round MACs the previous output and XORs it into the block; with c of 1
            // the block is just the first MAC.
            for (int count = 1; count != c; count++)
            {
                hMac.Init(param);
                hMac.BlockUpdate(state, 0, state.Length);
                hMac.DoFinal(state, 0);

                for (int j = 0; j != state.Length; j++)
                {
                    outBytes[outOff + j] ^= state[j];
                }
            }
        }

        //
        // int to octet string.
        //
        private void IntToOctet(byte[] Buffer, int i)
        {
            // Writes i big-endian, so block 1 becomes 00 00 00 01, which F feeds in after the
            // salt.
            Buffer[0] = (byte)((uint)i >> 24);
            Buffer[1] = (byte)((uint)i >> 16);
            Buffer[2] = (byte)((uint)i >> 8);
            Buffer[3] = (byte)((uint)i);
        }


        public byte[] digest(int dkLen, byte[] mPassword, byte[] mSalt, int mIterationCount)
        {
            var hLen = hMac.GetMacSize();
            // The block count rounds up: dkLen 32 with hLen 20 gives l = 2, so 40 bytes are
            // computed and the first 32 are returned.
            var l = (int)(Math.Ceiling(((double)dkLen / (double)hLen)));
            var ibuf = new byte[4];
            var outBytes = new byte[l * hLen];
            for (var i = 1; i <= l; i++)
            {
                IntToOctet(ibuf, i);
                F(mPassword, mSalt, mIterationCount, ibuf, outBytes, (i - 1) * hLen);
            }
            var dk = new byte[dkLen];
            Buffer.BlockCopy(outBytes, 0, dk, 0, dkLen);
            return dk;
        }

        public string digestHex(int dkLen, byte[] mPassword, byte[] mSalt, int mIterationCount)
        {
            return KHash.Byte2Hex(digest(dkLen, mPassword, mSalt, mIterationCount));
        }
    }
}

/*
 * Reversible byte transform for crypto streams: each byte is XORed with the key bytes in a
 * repeating cycle, so applying it twice restores the input.
 */
using System.Linq;
using System.Security.Cryptography;
using Encoding = System.Text.Encoding;

namespace Britetec.SystemData
{
  public class XorCryptoTransform : ICryptoTransform
  {
    public bool CanReuseTransform
    {
      get { return true; }
    }

    private static byte[] DefaultCryptionKeys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

    /// <summary>
    /// The default is copied per instance, while a constructor key is kept by reference.
    /// </summary>
    private byte[] cryptionKeys = DefaultCryptionKeys.ToArray();

    public XorCryptoTransform(byte[] key = null)
    {
      if (key != null)
      {
        this.cryptionKeys = key;
      }
    }

    public bool CanTransformMultipleBlocks => true;

    public int InputBlockSize
    {
      // Block size equals key length, so stream callers pass whole key multiples and restarting
      // keyIndex at zero each call keeps the key aligned.
      get { return this.cryptionKeys.Length; }
    }

    public int OutputBlockSize
    {
      get { return this.cryptionKeys.Length; }
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
      int keyIndex = 0;
      int outputCount = 0;
      for (int i = 0; i < inputCount; i++)
      {
        outputCount++;
        outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ this.cryptionKeys[keyIndex]);
        // With a 7-byte key and 10 input bytes, bytes 7 to 9 reuse key bytes 0 to 2; an empty key
        // makes this modulo throw.
        keyIndex = (keyIndex + 1) % this.cryptionKeys.Length;
      }

      return outputCount;
    }

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
      byte[] outputBuffer = new byte[inputCount];
      int keyIndex = 0;
      for (int i = 0; i < inputCount; i++)
      {
        outputBuffer[i] = (byte)(inputBuffer[inputOffset + i] ^ this.cryptionKeys[keyIndex]);
        keyIndex = (keyIndex + 1) % this.cryptionKeys.Length;
      }

      return outputBuffer;
    }

    public void Dispose()
    {
      // nothing to dispose here, just as a reminder to be aware of the Dispose method
    }
  }
}

using System;

namespace MilaDor.Services
{
    /// <summary>
    /// The exam library is shipped and downloaded encrypted to keep its content from readers. Its
    /// decoder is not part of this repository, so decrypting refuses.
    /// </summary>
    public static class StringCipher
    {
        public static string Decrypt(string cipherText) =>
            throw new NotSupportedException("The exam library is encrypted and its decoder is not part of this repository.");
    }
}

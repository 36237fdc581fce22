using System;
using System.Security.Cryptography;

namespace MSGAlert
{
    /// <summary>
    /// Encrypts and decrypts data with the data-protection key of the chosen store, so that only
    /// the same user can decrypt what was encrypted.
    /// </summary>
    public class DataProtection
    {
        public enum Store
        {
            USE_USER_STORE
        }

        DataProtectionScope scope;

        public DataProtection(Store store)
        {
            scope = DataProtectionScope.CurrentUser;
        }

        public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
        {
            return ProtectedData.Protect(plainText, optionalEntropy, scope);
        }

        public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
        {
            return ProtectedData.Unprotect(cipherText, optionalEntropy, scope);
        }
    }
}

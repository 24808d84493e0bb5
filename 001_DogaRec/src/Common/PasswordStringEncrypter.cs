/*
 * Encrypts and decrypts text with Rijndael, using a key and IV both derived from a password and
 * salt, so the two methods round-trip only when given the same salt and password. EncryptString
 * goes from UTF-8 bytes to ciphertext to Base64, and DecryptString reverses each step.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace DogaRec.Common
{
    /// <summary>
    /// 文字列を指定したパスワードで暗号化するクラス
    /// </summary>
    public static class PasswordStringEncrypter
    {
        /// <summary>
        /// 文字列を指定したパスワードで暗号化する
        /// </summary>
        /// <param name="sourceString">暗号化する文字列</param>
        /// <param name="saltString">SALT文字列</param>
        /// <param name="password">パスワード</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string sourceString, string saltString, string password)
        {
            //RijndaelManagedオブジェクトを作成
            System.Security.Cryptography.RijndaelManaged rijndael =
                new System.Security.Cryptography.RijndaelManaged();
            //パスワードから共有キーと初期化ベクタを作成
            byte[] key, iv;
            // With the RijndaelManaged defaults of a 256-bit key and a 128-bit block, this asks
            // for a 32-byte key and a 16-byte IV. The cipher runs in its default CBC mode with
            // PKCS7 padding.
            GenerateKeyFromPassword(saltString, password, rijndael.KeySize, out key,
                rijndael.BlockSize, out iv);
            // Padding rounds the data up to whole 16-byte blocks. A 5-byte string yields 16 bytes
            // of ciphertext and 24 Base64 characters, and a 16-byte string yields 32 bytes because
            // a full padding block is added.
            rijndael.Key = key;
            rijndael.IV = iv;

            //文字列をバイト型配列に変換する
            byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);

            //対称暗号化オブジェクトの作成
            System.Security.Cryptography.ICryptoTransform encryptor =
                rijndael.CreateEncryptor();
            //バイト型配列を暗号化する
            byte[] encBytes = encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
            //閉じる
            encryptor.Dispose();

            //バイト型配列を文字列に変換して返す
            return System.Convert.ToBase64String(encBytes);
        }

        /// <summary>
        /// 文字列を指定したパスワードで復号化する
        /// </summary>
        /// <param name="sourceString">暗号化された文字列</param>
        /// <param name="saltString">SALT文字列</param>
        /// <param name="password">パスワード</param>
        /// <returns>復号化された文字列</returns>
        public static string DecryptString(string sourceString, string saltString, string password)
        {
            //RijndaelManagedオブジェクトを作成
            System.Security.Cryptography.RijndaelManaged rijndael =
                new System.Security.Cryptography.RijndaelManaged();
            //パスワードから共有キーと初期化ベクタを作成
            byte[] key, iv;
            // Must derive exactly the key and IV used for encryption, which requires the same salt
            // text and password and the unchanged iteration count and sizes.
            GenerateKeyFromPassword(saltString, password, rijndael.KeySize, out key,
                rijndael.BlockSize, out iv);
            rijndael.Key = key;
            // Input that is not valid Base64 throws FormatException before any decryption happens.
            rijndael.IV = iv;

            //文字列をバイト型配列に戻す
            byte[] strBytes = System.Convert.FromBase64String(sourceString);

            //対称暗号化オブジェクトの作成
            System.Security.Cryptography.ICryptoTransform decryptor =
                rijndael.CreateDecryptor();
            //バイト型配列を復号化する
            //復号化に失敗すると例外CryptographicExceptionが発生
            byte[] decBytes = decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
            //閉じる
            decryptor.Dispose();

            //バイト型配列を文字列に戻して返す
            return System.Text.Encoding.UTF8.GetString(decBytes);
        }

        /// <summary>
        /// パスワードから共有キーと初期化ベクタを生成する
        /// </summary>
        /// <param name="saltString">SALT文字列</param>
        /// <param name="password">基になるパスワード</param>
        /// <param name="keySize">共有キーのサイズ（ビット）</param>
        /// <param name="key">作成された共有キー</param>
        /// <param name="blockSize">初期化ベクタのサイズ（ビット）</param>
        /// <param name="iv">作成された初期化ベクタ</param>
        private static void GenerateKeyFromPassword(string saltString , string password ,int keySize ,out byte[] key,
            int blockSize, out byte[] iv)
        {
            //パスワードから共有キーと初期化ベクタを作成する
            //saltは最低でも8バイト以上必要
            byte[] salt = System.Text.Encoding.UTF8.GetBytes(saltString);
            // The constructor throws if the UTF-8 salt is shorter than 8 bytes. Derivation uses
            // HMAC-SHA1 by default.
            System.Security.Cryptography.Rfc2898DeriveBytes deriveBytes =
                new System.Security.Cryptography.Rfc2898DeriveBytes(password, salt);
            //反復処理回数を指定する デフォルトで1000回
            deriveBytes.IterationCount = 1000;
            // Key and IV are consecutive slices of one derived stream: the first keySize/8 bytes
            // become the key and the next blockSize/8 bytes the IV. Swapping these two calls would
            // change both values.
            key = deriveBytes.GetBytes(keySize / 8);
            iv = deriveBytes.GetBytes(blockSize / 8);
        }
    }
}

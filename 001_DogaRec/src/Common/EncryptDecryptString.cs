namespace DogaRec.Common
{
    /// <summary>
    /// 設定に保存したパスワードの復号。暗号化・復号の処理は PasswordStringEncrypter が行う
    /// (保存するときは PasswordStringEncrypter.EncryptString(パスワード, Salt, キー))
    /// </summary>
    public static class EncryptDecryptString
    {
        /// <summary>
        /// 保存時と復号時に共通の SALT (8バイト以上)
        /// </summary>
        public const string Salt = "DogaRec.password.salt";

        /// <summary>
        /// 未設定 (空) のパスワードは空のまま返す
        /// </summary>
        public static string DecryptString(string cipher, string key)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return "";
            }
            return PasswordStringEncrypter.DecryptString(cipher, Salt, key);
        }
    }
}

/*
 * Makes strings fit for Windows file and folder names. EscapeTitleString swaps each reserved
 * character for its full-width look-alike, and Delete drops it. Both drop control characters, trim
 * spaces and trailing dots, and turn null into "".
 */
namespace DogaRec.Share
{
    using System.Text;

    /// <summary>
    /// ファイル名・フォルダ名に使えない文字の処理
    /// </summary>
    public static class SpecialChars
    {
        private const string Invalid = "\\/:*?\"<>|";
        /// <summary>
        /// Same order as Invalid, so the character at index i replaces the one at index i.
        /// </summary>
        private const string Wide = "＼／：＊？＂＜＞｜";

        /// <summary>
        /// タイトルをファイル名にする: 使えない文字は全角に置き換え、制御文字は消す
        /// </summary>
        public static string EscapeTitleString(string title)
        {
            var sb = new StringBuilder();
            foreach (var ch in title ?? "")
            {
                var i = Invalid.IndexOf(ch);
                if (i >= 0)
                {
                    sb.Append(Wide[i]);
                }
                else if (!char.IsControl(ch))
                {
                    sb.Append(ch);
                }
            }
            // 末尾の . と空白は Windows で消えるため取る
            return sb.ToString().Trim().TrimEnd('.');
        }

        /// <summary>
        /// ファイル名に使えない文字と制御文字を消す (extractor名やidをフォルダ名にする)
        /// </summary>
        public static string Delete(string value)
        {
            var sb = new StringBuilder();
            foreach (var ch in value ?? "")
            {
                if (Invalid.IndexOf(ch) < 0 && !char.IsControl(ch))
                {
                    sb.Append(ch);
                }
            }
            // For example, "a/b." becomes "ab".
            return sb.ToString().Trim().TrimEnd('.');
        }
    }
}

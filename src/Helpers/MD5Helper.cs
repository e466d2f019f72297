/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as text.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALNOVIA.M3App.Helpers;

/// <summary>
/// MD5帮助类
/// </summary>
internal static class MD5Helper
{
    /// <summary>
    /// MD5加密
    /// </summary>
    /// <param name="str">输入的字符串</param>
    /// <returns></returns>
    public static string md5(string str)
    {
        var data = Encoding.UTF8.GetBytes(str);
        byte[] hashed = MD5.Create().ComputeHash(data);

        StringBuilder sb = new StringBuilder();
        foreach (byte b in hashed)
        {
            // X2 gives two uppercase hex digits per byte, so the 16-byte digest becomes 32
            // characters.
            sb.Append(b.ToString("X2"));
        }

        return sb.ToString();
    }
}

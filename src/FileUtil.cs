/*
 * Returns the MD5 of a file as lowercase hex, 32 characters for the 16-byte hash, or an empty
 * string after logging any exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class FileUtil {
    /// <summary>
    /// A single hash instance shared by all calls.
    /// </summary>
    private static MD5 _md5 = new MD5CryptoServiceProvider();

    public static string GetMD5HashFromFile(string fileName) {
        try {
            var stream = new FileStream(fileName, FileMode.OpenOrCreate);
            byte[] retVal = _md5.ComputeHash(stream);
            stream.Close();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++) {
                // x2 writes each byte as two lowercase hex digits, so 0x0A becomes 0a.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        } catch(Exception ex) {
            fxLog.Error("FileUtil.GetMD5HashFromFile", string.Format("Exception is {0}, message is {1}, stacktrace is {2}", ex, ex.Message, ex.StackTrace));
            return string.Empty;
        }
    }
}

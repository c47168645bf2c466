using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

public static class UsefulFunctions
{
    /// <summary>
    /// The UTF-8 text gzipped and Base64-encoded, so a serialized object travels as one short string.
    /// </summary>
    public static string Zip(string text)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            gzip.Write(bytes, 0, bytes.Length);
        }
        return Convert.ToBase64String(output.ToArray());
    }

    public static string Unzip(string zipped)
    {
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(zipped)), CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// One-way hash of a password: SHA-256 of its UTF-8 bytes as lowercase hex, what MariaDB's
    /// SHA2(password, 256) gives for the stored passwords.
    /// </summary>
    public static string Encrypt(string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();
}

using System.IO;
using System.IO.Compression;
using System.Text;

namespace Assets.Platform.Common
{
    /// <summary>
    /// Helper class to compress/uncompress strings.
    /// </summary>
    public class ZipUtil
    {
        /// <summary>
        /// Copies all bytes from the source to the destination stream.
        /// </summary>
        /// <param name="src">The source stream to copy from.</param>
        /// <param name="dest">The destination stream to copy to.</param>
        public static void CopyTo(Stream src, Stream dest)
        {
            // Copies in 4096-byte chunks until Read returns 0, which marks the end of the stream.
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Zip a string by using C# ZIP utilities.
        /// </summary>
        /// <param name="str">String to be zipped.</param>
        /// <returns>Returns a byte array (zipped).</returns>
        public static byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so it writes its final block and
                // footer.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    ZipUtil.CopyTo(msi, gs);
                }

                // MemoryStream.ToArray still works after the gzip stream has closed it.
                return mso.ToArray();
            }
        }

        /// <summary>
        /// Unzip a byte array to a string using C# ZIP utitlities.
        /// </summary>
        /// <param name="bytes">Bytes to be unzipped.</param>
        /// <returns>Returns the unzipped bytes in a string format.</returns>
        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    ZipUtil.CopyTo(gs, mso);
                }

                // Assumes the packed data is UTF-8 text, as Zip produces.
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }
    }
}

// Stand-in for the SevenZipHelper of the LZMA SDK, on SharpCompress's LZMA. A file it writes is: the head
// (when given) as UTF-8 text padded with spaces to 100 bytes, as SaveMgr writes its text saves, then the LZMA
// body: 5 bytes of coder properties, the length of the plain data (8 bytes, little-endian), the packed data.
using System;
using System.IO;
using System.Text;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public static class SevenZipHelper
    {
        public const int HeadLength = 100;

        // packs what is left of input into the file path, after head
        public static void Zip(Stream input, string path, string head)
        {
            using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                if (head != null)
                {
                    byte[] h = Encoding.UTF8.GetBytes(head);
                    if (h.Length > HeadLength)
                        throw new ArgumentException("head longer than " + HeadLength + " bytes");
                    output.Write(h, 0, h.Length);
                    for (int i = h.Length; i < HeadLength; i++)
                    {
                        output.WriteByte((byte)' ');
                    }
                }
                MemoryStream packed = new MemoryStream();
                byte[] props;
                long length = 0;
                using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(), false, packed))
                {
                    byte[] buffer = new byte[81920];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lzma.Write(buffer, 0, n);
                        length += n;
                    }
                    props = lzma.Properties;
                }
                output.Write(props, 0, props.Length);
                output.Write(BitConverter.GetBytes(length), 0, 8);
                byte[] body = packed.ToArray();
                output.Write(body, 0, body.Length);
            }
        }

        public static void Zip(string srcPath, string dstPath, string head)
        {
            using (FileStream input = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
            {
                Zip(input, dstPath, head);
            }
        }

        // unpacks the file srcPath into dstPath; head: the file starts with a head to skip
        public static void Unzip(string srcPath, string dstPath, bool head)
        {
            using (FileStream input = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
            using (FileStream output = new FileStream(dstPath, FileMode.Create, FileAccess.Write))
            {
                if (head)
                    input.Seek(HeadLength, SeekOrigin.Begin);
                byte[] props = new byte[5];
                byte[] len = new byte[8];
                if (input.Read(props, 0, 5) != 5 || input.Read(len, 0, 8) != 8)
                    throw new InvalidDataException("not an LZMA file: " + srcPath);
                long length = BitConverter.ToInt64(len, 0);
                using (LzmaStream lzma = new LzmaStream(props, input, input.Length - input.Position, length))
                {
                    lzma.CopyTo(output);
                }
            }
        }
    }
}

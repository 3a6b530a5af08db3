/*
 * Builds byte arrays in the layouts that the TelbeDor readers parse, so tests can write small
 * database files. Block gives a zeroed block with a file id in its first two bytes, Put writes one
 * value at an offset, and Off gives a field offset from a reader struct's marshalled layout.
 * NormHeader, Norm and Region lay out blocks at fixed offsets instead. WriteFile and NewFolder put
 * the result on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

// The forms share one Windows Forms thread state under Mono
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Builds the byte blocks of the database files in the layout that the readers read.
    /// </summary>
    static class Bytes
    {
        public static byte[] Block(int size, ushort fileId = 0)
        {
            byte[] block = new byte[size];
            Put(block, 0, fileId);
            return block;
        }

        /// <summary>
        /// The encoding is chosen by the boxed value's runtime type, and BitConverter writes in
        /// machine byte order. Any other type is unboxed as double, so a plain int such as 2 throws
        /// InvalidCastException; callers pass 2u, 0.5 or a cast instead. Strings are written as
        /// ASCII with no terminator, so the zeros already in the block end them.
        /// </summary>
        public static void Put(byte[] block, int offset, object value)
        {
            byte[] bytes = value is string s ? Encoding.ASCII.GetBytes(s)
                : value is byte b ? new[] { b }
                : value is ushort u ? BitConverter.GetBytes(u)
                : value is short i ? BitConverter.GetBytes(i)
                : value is uint w ? BitConverter.GetBytes(w)
                : value is float f ? BitConverter.GetBytes(f)
                : BitConverter.GetBytes((double)value);
            Array.Copy(bytes, 0, block, offset, bytes.Length);
        }

        public static int Off<T>(string field)
        {
            // The offset comes from the struct's marshalled layout, so it follows the struct
            // definition instead of a hard-coded number.
            return (int)Marshal.OffsetOf(typeof(T), field);
        }

        public static byte[] Join(params byte[][] blocks)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] block in blocks)
            {
                all.AddRange(block);
            }
            return all.ToArray();
        }

        /// <summary>a norm header block: the chain starts at record 1</summary>
        public static byte[] NormHeader(ushort fileId, ushort totalNorms)
        {
            byte[] block = Block(512, fileId);
            // Sets the two ushort fields of the header: 1 at offset 6, the start of the chain, and
            // totalNorms at offset 10.
            Put(block, 6, (ushort)1);
            Put(block, 10, totalNorms);
            return block;
        }

        /// <summary>an enabled BMD norm record; points are (age, bmd, stdev) triples</summary>
        public static byte[] Norm(ushort next, byte scanType, byte regType, string race, byte sex,
            ushort byTScore, ushort pediatric, float young, params float[] points)
        {
            byte[] block = new byte[512];
            Put(block, 0, next);
            Put(block, 4, (ushort)1);
            Put(block, 17, scanType);
            Put(block, 29, regType);
            Put(block, 51, race);
            Put(block, 61, sex);
            Put(block, 62, (byte)1);
            Put(block, 63, young);
            // Each point takes 9 bytes from offset 67: a byte age, then two floats at +1 and +5.
            // The second point uses offsets 76, 77 and 81, and extra values that do not make a
            // full triple are ignored.
            for (int i = 0; i < points.Length / 3; i++)
            {
                Put(block, 67 + 9 * i, (byte)points[3 * i]);
                Put(block, 68 + 9 * i, points[3 * i + 1]);
                Put(block, 72 + 9 * i, points[3 * i + 2]);
            }
            Put(block, 308, byTScore);
            Put(block, 315, pediatric);
            return block;
        }

        /// <summary>a region record; info is the complex-region byte</summary>
        public static byte[] Region(string type, byte typeNo, float bone, float area, byte info)
        {
            // A 48-byte region record, with the type name written as ASCII at offset 5.
            byte[] block = new byte[48];
            Put(block, 5, type);
            Put(block, 25, bone);
            Put(block, 29, area);
            Put(block, 37, typeNo);
            Put(block, 46, info);
            return block;
        }

        public static string WriteFile(string folder, string name, byte[] bytes)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public static string NewFolder()
        {
            // A unique folder under the system temp path, named by a GUID in "N" format (32 hex
            // digits, no hyphens); it is not deleted afterwards.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

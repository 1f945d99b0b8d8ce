using System;
using System.IO;
using System.Runtime.CompilerServices;
using AlraVan.ServerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlraVan.Tests
{
    /// <summary>
    /// 测试环境：HOME 与 TMPDIR 指向临时目录，服务器替身在进程内运行，
    /// GENERATOR_SERVER_URL 指向它
    /// </summary>
    public static class TestEnvironment
    {
        public static string Root { get; private set; }
        public static StubServer Server { get; private set; }

        /// <summary>
        /// Runs once when the test assembly loads, before any test, so the code under test sees
        /// these variables from its first read.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // A GUID per run keeps runs from sharing files. The directory is not removed
            // afterwards.
            Root = Path.Combine(Path.GetTempPath(), "alravan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
            // Setting an environment variable to null deletes it, so no inherited value remains.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Server = StubServer.StartOnFreePort();
            // The trailing slash is trimmed so that paths appended to the URL do not get a double
            // slash.
            Environment.SetEnvironmentVariable("GENERATOR_SERVER_URL", Server.Url.TrimEnd('/'));
        }

        /// <summary>
        /// 新建一个 Unity 工程目录（含 Assets/）并设为当前目录
        /// </summary>
        public static string NewProject()
        {
            var dir = Path.Combine(Root, "project-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Assets"));
            // The current directory is process-wide, and tests resolve relative "Assets/..." paths
            // against it. This is one reason parallel test runs are disabled.
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        /// <summary>
        /// 写一个只有 PNG 头（签名与 IHDR）的文件
        /// </summary>
        public static string Png(string path, int width, int height, int padding = 0)
        {
            // GetFullPath comes first because GetDirectoryName returns an empty string for a bare
            // file name, and CreateDirectory would throw on it.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // 33 bytes = 8 signature + 4 length + 4 type + 13 IHDR data + 4 CRC. The CRC stays
            // zero, no image data follows, and padding only makes the file longer.
            var bytes = new byte[33 + padding];
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(bytes, 0);
            // Width and height sit at offsets 16 and 20.
            BigEndian(bytes, 16, width);
            BigEndian(bytes, 20, height);
            // These are the bit depth and colour type fields of IHDR.
            bytes[24] = 8;
            bytes[25] = 6;
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Most significant byte first, as PNG requires: 640 = 0x280 is written as 00 00 02 80.
        /// </summary>
        private static void BigEndian(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }
    }
}

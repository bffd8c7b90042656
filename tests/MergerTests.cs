/*
 * Checks how makecode.exe merges a 16-byte configuration image and a 64-byte main image into
 * out.bin from seven command-line arguments, and what it prints. Output files are compared byte
 * for byte, and the chip id argument decides whether the checksum is written into the image.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Makecode.Tests;

/// <summary>001_makecode: merges a configuration-area image and a main image into one burn file.</summary>
public class MergerTests
{
    static readonly byte[] Config = Enumerable.Range(0, 16).Select(b => (byte)b).ToArray();
    static readonly byte[] Main = Enumerable.Range(0, 64).Select(b => (byte)b).ToArray();

    static Mono Program(byte[] config, byte[] main)
    {
        var mono = new Mono("001_makecode", "makecode.exe");
        File.WriteAllBytes(mono["nvr.bin"], config);
        File.WriteAllBytes(mono["main.bin"], main);
        return mono;
    }

    [Fact]
    public void MergesHeaderConfigAndMainAndStampsTheChecksum()
    {
        using var mono = Program(Config, Main);

        string output = mono.Run("CHIPA", "1001", "10", "20", "nvr.bin", "main.bin", "out.bin");

        Assert.Contains("FF135945", output);
        Assert.Contains("File merge succeeded", output);
        // A 16-byte header, the configuration image, then the main image with its last four bytes
        // replaced by the checksum: 16 + 16 + 64 = 96 bytes.
        byte[] expected = Convert.FromHexString("d9d2d3cadb8e6565656565658a9b9a8a")
            .Concat(Config).Concat(Main.Take(60)).Concat(Convert.FromHexString("3d0f27ed")).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(mono["out.bin"]));
    }

    [Fact]
    public void MainImageByteOver26BlanksTheConfigImage()
    {
        byte[] main = Enumerable.Range(0x30, 64).Select(b => (byte)b).ToArray();
        using var mono = Program(Config, main);

        string output = mono.Run("CHIPA", "1001", "10", "20", "nvr.bin", "main.bin", "out.bin");

        Assert.Contains("FE003CC7", output);
        // Bytes 16 to 31 of the output are where the configuration image sits.
        Assert.Equal(Enumerable.Repeat((byte)0xFF, 16), File.ReadAllBytes(mono["out.bin"]).Skip(16).Take(16));
    }

    [Fact]
    public void ChipId7PrintsTheChecksumWithoutWritingIt()
    {
        using var mono = Program(Config, Main);

        string output = mono.Run("CHIPA", "7", "10", "20", "nvr.bin", "main.bin", "out.bin");

        Assert.Contains("F5B68635", output);
        // Two header bytes differ from those for chip id 1001, and all 64 main bytes are kept.
        byte[] expected = Convert.FromHexString("d9d2d3cadb8e6565656565659a9d9a8a").Concat(Config).Concat(Main).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(mono["out.bin"]));
    }

    /// <summary>
    /// The first case drops the output file argument; the second passes 8 where the others pass 10.
    /// </summary>
    [Theory]
    [InlineData("参数7:输出的bin文件字符串", "CHIPA", "1001", "10", "20", "nvr.bin", "main.bin")]
    [InlineData("参数5文件长度错误", "CHIPA", "1001", "8", "20", "nvr.bin", "main.bin", "out.bin")]
    public void BadArgumentsWriteNoOutput(string message, params string[] args)
    {
        using var mono = Program(Config, Main);

        Assert.Contains(message, mono.Run(args));
        Assert.False(File.Exists(mono["out.bin"]));
    }
}

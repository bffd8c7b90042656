/*
 * Checks what makecode.exe writes from a two-record Intel HEX project and the shipped makecode.ini
 * with its code length cut to 40. It writes a configuration block with a CRC, and an app image
 * padded and stamped with a CRC. Each test builds its folder through Program, may rewrite more ini
 * settings, runs the tool under mono and compares the written files.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Makecode.Tests;

/// <summary>002_makecode: the configuration area and the app image, as makecode.ini says.</summary>
public class ConfigAreaTests
{
    const string ProjectHex = ":020000040000FA\n:1000000000100020C1000000C9000000CB0000006B\n:08001000CD000000CF0000004C\n:00000001FF\n";
    /// <summary>
    /// The 24 bytes of ProjectHex's two data records, in address order, from which the image
    /// expectations are built.
    /// </summary>
    static readonly byte[] Data = Convert.FromHexString("00100020C1000000C9000000CB000000CD000000CF000000");

    /// <summary>The shipped makecode.ini with MAIN_CODE_LENGTH=40 and the given replacements.</summary>
    static Mono Program(params string[] replacements)
    {
        var mono = new Mono("002_makecode", "makecode.exe", "libkernel32.so", "makecode.ini");
        // The code length is rewritten before the caller's pairs (text to find, then its
        // replacement) are applied in order, so a pair can target MAIN_CODE_LENGTH=40.
        string ini = File.ReadAllText(mono["makecode.ini"]).Replace("MAIN_CODE_LENGTH=8000", "MAIN_CODE_LENGTH=40");
        for (int i = 0; i < replacements.Length; i += 2)
            ini = ini.Replace(replacements[i], replacements[i + 1]);
        File.WriteAllText(mono["makecode.ini"], ini);
        File.WriteAllText(mono["Project.hex"], ProjectHex);
        return mono;
    }

    [Fact]
    public void WritesTheConfigurationBlockWithItsCrc()
    {
        using var mono = Program();

        Assert.Equal("", mono.Run());

        byte[] block = Convert.FromHexString("00ffff5fffffffffffffffffffffffffffffffff10000080ffffffffffffffffc0feffffffffffffffffffffffffffffffffffffffffffffffffffff0167f225");
        // 0x11C0 bytes of 0xFF followed by the 64-byte block make 0x1200 bytes, which is why the
        // hex file has 288 sixteen-byte data records.
        Assert.Equal(Enumerable.Repeat((byte)0xFF, 0x11C0).Concat(block), File.ReadAllBytes(mono["usr_cfg.bin"]));
        string[] hex = File.ReadAllLines(mono["usr_cfg.hex"]);
        Assert.Equal(":020000041FF0EB", hex[0]);
        Assert.Equal(288, hex.Count(line => line.StartsWith(":10")));
        Assert.Contains(":1011F000FFFFFFFFFFFFFFFFFFFFFFFF0167F2257C", hex);
        Assert.Equal(":00000001FF", hex[^1]);
    }

    [Fact]
    public void PadsTheAppImageAndStampsItsCrc()
    {
        using var mono = Program();

        mono.Run();

        // The code length of 40 gives a 64-byte image: 24 data bytes, 36 bytes of 0xFF and a
        // 4-byte CRC.
        byte[] expected = Data.Concat(Enumerable.Repeat((byte)0xFF, 36)).Concat(Convert.FromHexString("3d0b511b")).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(mono["app_project.bin"]));
        string[] hex = File.ReadAllLines(mono["app_project.hex"]);
        Assert.Equal(":020000040000FA", hex[0]);
        Assert.Contains(":10003000FFFFFFFFFFFFFFFFFFFFFFFF3D0B511B18", hex);
    }

    [Fact]
    public void PlacesRecordsAtTheirAddressesAcrossA64KBoundary()
    {
        using var mono = Program();
        File.WriteAllText(mono["Project.hex"], ":10FFF00000100020C1000000C9000000CB0000007C\n:020000040001F9\n:08001000CD000000CF0000004C\n:00000001FF\n");

        mono.Run();

        // The second record lands 16 bytes past the first one's end, giving 16 data bytes, a
        // 16-byte 0xFF gap, the other 8, then 20 of 0xFF and the CRC: 64 bytes in all.
        byte[] expected = Data[..16].Concat(Enumerable.Repeat((byte)0xFF, 16)).Concat(Data[16..]).Concat(Enumerable.Repeat((byte)0xFF, 20)).Concat(Convert.FromHexString("c0edf104")).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(mono["app_project.bin"]));
        Assert.Equal(new[] { ":10FFF00000100020C1000000C9000000CB0000007C", ":020000040001F9", ":10000000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00",
            ":10001000CD000000CF000000FFFFFFFFFFFFFFFF4C", ":10002000FFFFFFFFFFFFFFFFFFFFFFFFC0EDF1043A", ":00000001FF" }, File.ReadAllLines(mono["app_project.hex"]));
    }

    [Theory]
    [InlineData("CODE_PROTECT_DIS=1", 24)]
    [InlineData("CODE_PROTECT_DIS=0", 64)]
    public void WithoutTheCheckOnlyCodeProtectionPads(string protect, int length)
    {
        // Turns the main code check off and sets CODE_PROTECT_DIS to this case's value; neither
        // case expects a CRC.
        using var mono = Program("MAIN_CODE_CHECK_EN=1", "MAIN_CODE_CHECK_EN=0", "CODE_PROTECT_DIS=1", protect);

        mono.Run();

        byte[] image = File.ReadAllBytes(mono["app_project.bin"]);
        Assert.Equal(Data.Concat(Enumerable.Repeat((byte)0xFF, length - 24)), image);
        // Unpadded, the image ends where the project's last record does, so that record comes back
        // unchanged just before the end record.
        if (length == 24)
            Assert.Equal(":08001000CD000000CF0000004C", File.ReadAllLines(mono["app_project.hex"])[^2]);
    }

    [Fact]
    public void AppDataLongerThanTheCodeLengthIsRefused()
    {
        using var mono = Program("MAIN_CODE_LENGTH=40", "MAIN_CODE_LENGTH=18");

        string output = mono.Run();

        Assert.Contains("app文件超出配置代码长度限制", output);
        Assert.Contains("找不到hex文件", output);
        Assert.False(File.Exists(mono["app_project.bin"]));
    }

    [Fact]
    public void WithoutMakecodeIniNothingIsWritten()
    {
        using var mono = Program();
        File.Delete(mono["makecode.ini"]);

        Assert.Contains("找不到makecode.ini文件", mono.Run());
        // Sorted ordinally because GetFiles gives no fixed order; only the three files the test
        // put there may remain.
        Assert.Equal(new[] { "Project.hex", "libkernel32.so", "makecode.exe" }, Directory.GetFiles(mono.Folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
    }
}

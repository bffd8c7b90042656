/*
 * Builds two flash images from files in the program's base directory and writes each one as Intel
 * HEX and as raw binary. Main reads makecode.ini through OperateIniFile into the static CHIP_CFG
 * properties. It packs those values into sixteen 32-bit words in sixty_four_bytes, using memcpy
 * for each word and crc32cal for the last one, then calls ReadHexFile. ReadHexFile places those 64
 * bytes at the end of a 0x1200-byte config image and writes usr_cfg.hex and usr_cfg.bin. It then
 * reads Project.hex, lays its data records out as one contiguous image, optionally pads it to
 * MAIN_CODE_LENGTH with a CRC32 at the end, and writes app_project.hex and app_project.bin.
 * ReadHexFile reads CHIP_CFG and sixty_four_bytes, so Main must fill both before calling it.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace makecode
{
    internal class Program
    {

        public static int hex_len = 0;
        /// <summary>
        /// Running 16-bit offset of the next config record. ReadHexFile resets it and adds 16 for
        /// each record, so the last config record sits at offset 0x11F0.
        /// </summary>
        public static int hex_addr = 0;
        public static int hex_addr_tmp = 0;
        /// <summary>
        /// Intel HEX end-of-file record: type 01, no data, checksum FF. Both output HEX files end
        /// with it, written without a trailing newline.
        /// </summary>
        public static string end_lab = ":00000001FF";
        public static string head_lab = ":020000040000FA";

        public static int apphex_len = 0;
        /// <summary>
        /// Full 32-bit address of the next app output record. It is set from the first input data
        /// record and then advanced by each output record's byte count. Its upper half decides when
        /// an extended address record is written.
        /// </summary>
        public static int apphex_addr = 0;
        /// <summary>
        /// Sixteen 32-bit config words that Main fills and seals with a CRC at offset 60.
        /// ReadHexFile copies them into the last 64 bytes of the config image.
        /// </summary>
        public static byte[] sixty_four_bytes = new byte[64];
        /// <summary>
        /// Static holder for the values Main reads or fixes. ReadHexFile later reads
        /// UPDATE_NVR0_2_FROM_MAIN, MAIN_CODE_CHECK_EN, CODE_PROTECT_DIS and MAIN_CODE_LENGTH from
        /// it.
        /// </summary>
        public static class CHIP_CFG
        {
            public static byte DFT_TEST_MODE_LOCK{get;set;}
            public static byte SUPER_ERASE_MODE_LOCK{get;set;}
            public static byte CP_MODE_LOCK{get;set;}
            public static byte CODE_PROTECT_DIS{get;set;}
            public static byte BOOTLOADER_DIS{get;set;}
            public static byte BOOTLOADER_BACKUP_DIS{get;set;}
            public static byte UPDATE_NVR0_2_FROM_MAIN { get; set; }
            public static Byte NVR_WRITE_PER{get;set;}
            public static uint MAIN_WRITE_PER0{get;set;}
            public static uint MAIN_WRITE_PER1{get;set;}
            public static uint SCONFIG3_VAL{get;set;}
            public static uint SCONFIG4_VAL{get;set;}
            public static byte MAIN_CODE_CHECK_EN{get;set;}
            public static uint MAIN_CODE_LENGTH{get;set;}
            public static uint SCONFIG6_VAL{get;set;}
            public static uint SCONFIG7_VAL{get;set;}
            public static byte SWD_EN{get;set;}
            public static byte MCLR_EN{get;set;}
            public static byte SWD_CLK_PULLUP{get;set;}
            public static byte SWD_MAP{get;set;}
            public static byte UART_SINGLE_PIN_UPDATE_MAP{get;set;}
            public static uint FCONFIG1_VAL{get;set;}
            public static uint FCONFIG2_VAL{get;set;}
            public static uint FCONFIG3_VAL{get;set;}
            public static uint FCONFIG4_VAL{get;set;}
            public static uint FCONFIG5_VAL{get;set;}
            public static uint FCONFIG6_VAL{get;set;}

        }





        /// <summary>
        /// Thin wrappers over the kernel32 profile-string functions, so this code runs only on
        /// Windows.
        /// </summary>
        public static class OperateIniFile
        {
            [DllImport("kernel32")]
            private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

            [DllImport("kernel32")]
            private static extern long GetPrivateProfileString(string section,string key, string def, StringBuilder retVal,int size, string filePath);

 /// <summary>
 /// 读
 /// </summary>
 /// <param name="Section">节</param>
 /// <param name="Key">键</param>
 /// <param name="NoText">没有找到的时候返回的默认值</param>
 /// <returns></returns>
            public static string ReadIniData(string Section, string Key, string NoText, string iniFilePath)
            {
                // A missing file gives an empty string, not NoText. A value longer than the
                // 1024-character buffer comes back cut short.
                if (System.IO.File.Exists(iniFilePath))
                {
                   StringBuilder temp = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                    return temp.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }

    
            public static bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
            {
                // The write is attempted only when the file already exists, so this method never
                // creates the ini file. A zero return from WritePrivateProfileString means the
                // write failed.
                if (File.Exists(iniFilePath))
                {
                    int result = WritePrivateProfileString(Section, Key, Value, iniFilePath);
                    if (result == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Writes the config image as HEX and binary, then optionally repacks the app HEX. Returns
        /// false when the app HEX is missing or its data is too long for MAIN_CODE_LENGTH.
        /// </summary>
        public static bool ReadHexFile(string fileName, string appfileName)
        {
            // A null or blank app path skips everything after the config image, and the method
            // then returns true.
            bool app_en = true;
            if (appfileName == null || appfileName.Trim() == "")
            {
                app_en = false;
            }
            string cfg_hex_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.hex";
            string cfg_bin_path =System.AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.bin";
           
            // Main always sets UPDATE_NVR0_2_FROM_MAIN to 0, so the usr_cfg file names are the
            // ones used in practice.
            if (CHIP_CFG.UPDATE_NVR0_2_FROM_MAIN == 0)
            {
                cfg_hex_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.hex";
                cfg_bin_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.bin";
            }
            string app_hex_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\app_project.hex";
            string app_bin_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\app_project.bin";
            hex_len = 0;
            hex_addr = 0;
            apphex_len = 0;
            apphex_addr = 0;
            // Old outputs must go first, because the HEX files are opened with FileMode.CreateNew,
            // which throws when the file exists. The app outputs are deleted only when an app path
            // is given.
            if (File.Exists(cfg_hex_path))
            {
                System.IO.File.Delete(cfg_hex_path);
            }
            if (File.Exists(cfg_bin_path))
            {
                System.IO.File.Delete(cfg_bin_path);
            }
            if (app_en == true)
            {
                if (File.Exists(app_hex_path))
                {
                    System.IO.File.Delete(app_hex_path);
                }
                if (File.Exists(app_bin_path))
                {
                    System.IO.File.Delete(app_bin_path);
                }
            }
            FileStream fs = new FileStream(cfg_hex_path, FileMode.CreateNew);
            StreamWriter sw = new StreamWriter(fs);
            // Extended linear address record that sets the upper 16 address bits to 1FF0 for every
            // config record after it. Its checksum follows from 02+00+00+04+1F+F0 = 0x115 and
            // 0x100-0x15 = 0xEB.
            string cfg_head_record = ":020000041FF0EB";
            int app_index = 0;
            // The image is all 0xFF except its last 64 bytes, offsets 0x11C0 to 0x11FF, which get
            // the config block.
            uint cfg_image_len = 0x1200;
            byte[] cfg_image = new byte[cfg_image_len];
            for (int j = 0; j < cfg_image_len; j++)
            {
                cfg_image[j] = 0xFF;
            }
            for (int jj = 0; jj < 64; jj++)
            {
                cfg_image[cfg_image_len - 64 + jj] = sixty_four_bytes[jj];
            }
            // 0x1200 bytes is 288 rows of 16, so this branch is taken and every config record is a
            // full 16-byte record.
            if (cfg_image.Length % 16 == 0)
            {
                int row = cfg_image.Length / 16;
                int sum = 0;
                hex_addr = 0;
                if (!(cfg_head_record == "" || cfg_head_record == null || cfg_head_record == string.Empty))
                {
                    sw.WriteLine(cfg_head_record);
                }
                for (int m = 0; m < row; m++)
                {
                    hex_addr_tmp = hex_addr;
                    // Each record has the form ':' + count 10 + 4-digit offset + type 00, then 32
                    // data characters and a 2-digit checksum.
                    string record = ":10" + string.Format("{0:X4}", hex_addr_tmp) + "00";
                    sum = 0;
                    for (int n = 0; n < 16; n++)
                    {
                        sum = sum + cfg_image[m * 16 + n];
                        record = record + string.Format("{0:X2}", cfg_image[m * 16 + n]);
                    }
                    byte[] addr = BitConverter.GetBytes(hex_addr_tmp);
                    // The checksum sums the count 0x10, the low two address bytes (BitConverter's
                    // bytes 0 and 1 on a little-endian host), the type 0 and all data bytes. For
                    // example, 16 bytes of 0xFF at offset 0x0010 give 4080+0x10+0+0x10 = 4112,
                    // 4112 % 256 = 16, and 256-16 = 0xF0.
                    sum = sum + addr[0] + addr[1] + 0x10;

                    sum = 0x100 - sum % 256;
                    // A sum divisible by 256 yields 0x100 from the line above, and this mask turns
                    // it into 00. For example, 16 bytes of 0xFF at offset 0 give 4096, so the
                    // checksum is 00.
                    sum = sum & 0xff;
                    record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                    hex_addr = hex_addr + 16;
                    sw.WriteLine(record);
                }
                sw.Write(end_lab);
                sw.Close();
                fs.Close();
               
            
            }
            else
            {
                int sum = 0;

                 string record = null;
                 for (int m1 = (cfg_image.Length / 16) + 1, m = 0; m < m1; m++)
                {
                    if (m < m1 - 1)
                    {
                        sum = 0;
                        record = ":10" + string.Format("{0:X4}", hex_addr) + "00";
                        for (int n = 0; n < 16; n++)
                        {
                            sum = sum + cfg_image[m * 16 + n];
                            record = record + string.Format("{0:X2}", cfg_image[m * 16 + n]);
                        }
                        byte[] addr = BitConverter.GetBytes(hex_addr);
                        sum = sum + addr[0] + addr[1] + 0x10;
                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                        hex_addr = hex_addr + 16;
                    }
                    else
                    {
                        sum = 0;
                        // Builds the final short record, whose count byte is the leftover length
                        // (Length % 16) and not 10.
                        record = ":" + string.Format("{0:X2}", cfg_image.Length % 16) + string.Format("{0:X4}", hex_addr) + "00";
                        for (int n = 0; n < cfg_image.Length % 16; n++)
                        {
                            sum = sum + cfg_image[m * 16 + n];
                            record = record + string.Format("{0:X2}", cfg_image[m * 16 + n]);
                        }
                        byte[] addr = BitConverter.GetBytes(hex_addr);
                        sum = sum + Convert.ToByte(addr[0] + addr[1] + (cfg_image.Length % 16));
                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                        // Pushing m past m1 ends the loop once the short record is written.
                        m = m + ((cfg_image.Length) % 16);
                        hex_addr = hex_addr + (cfg_image.Length % 16);
                    }
                    sw.WriteLine(record);
                }
                sw.Write(end_lab);
                sw.Close();
                fs.Close();
            }
            // The binary holds the same 0x1200 bytes with no address information.
            write2File(cfg_bin_path,cfg_image);

            if (app_en == false)
            {
                return true;
            }
            // The old app outputs were already deleted by this point, and Main prints its error
            // message on this false result.
            if (File.Exists(appfileName) == false)
            {
                return false;
            }
            FileStream app_hex_out = new FileStream(app_hex_path, FileMode.CreateNew);
            using (FileStream app_hex_in = new FileStream(appfileName, FileMode.Open))
            {
                string line = "";
                string app_data = "";
                string app_head_record = "";
                bool first_record = true;
                int ext_addr = 0;
                StreamReader app_reader = new StreamReader(app_hex_in);
                StreamWriter app_writer = new StreamWriter(app_hex_out);
                do
                {
                    // Stops at the first end record, extended linear address record or data
                    // record. Index 8 is the low digit of the type in ':LLAAAATT', so every line
                    // read here must have at least 9 characters.
                    app_head_record = app_reader.ReadLine();
                } while (!(app_head_record == null || (app_head_record.Substring(0, 1) == ":" && ((app_head_record.Substring(1, 8) == "00000001") || app_head_record.Substring(8, 1) == "4" || app_head_record.Substring(8, 1) == "0"))));
                // Only an extended linear address record that comes before any data heads the
                // output. Reading starts again from the top, so no data record is skipped.
                if (app_head_record != null && app_head_record.Substring(8, 1) != "4")
                {
                    app_head_record = null;
                }
                // Rewinding the stream alone isn't enough, because the StreamReader has already
                // buffered text. DiscardBufferedData makes the next ReadLine start again from byte
                // 0.
                app_hex_in.Position = 0;
                app_reader.DiscardBufferedData();
                while (true)
                {
                    line = app_reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    if (line.Substring(0, 1) == ":")
                    {
                        // The end record stops reading, so any lines after it are ignored.
                        if (line.Substring(1, 8) == "00000001")
                        {
                            break;
                        }
                        else if (line.Substring(8, 1) == "4")
                        {
                            // Characters 9 to 12 are the data of a type 04 record, which give the
                            // upper 16 address bits for the records that follow.
                            ext_addr = Convert.ToInt32(line.Substring(9, 4), 16);
                        }
                        else if (line.Substring(8, 1) == "0" || line.Substring(8, 1) == "1")
                        {
                            // For example, with ext_addr 0x0800 and address field 0x0010, rec_addr
                            // is 0x08000010. If the first record is at 0x08000000 with 16 bytes,
                            // app_data holds 32 characters; a next record at 0x08000020 pads
                            // app_data to 64 characters, which leaves a 16-byte 0xFF gap. Records
                            // must rise in address: PadRight never shortens, so an overlapping
                            // record is just appended, and a record below the first address gives
                            // a negative width and throws.
                            int rec_addr = (ext_addr << 16) + Convert.ToInt32(line.Substring(3, 4), 16);
                            if (first_record == true)
                            {
                                // Only the first data record's full address is kept. Every
                                // output record counts up from it.
                                apphex_addr = rec_addr;
                                first_record = false;
                            }
                            // Drops the 9-character ":LLAAAATT" prefix and the 2-character
                            // checksum, keeping only the data hex. Each record is placed at its
                            // distance from the first record's address, and a gap is filled
                            // with 0xFF.
                            app_data = app_data.PadRight((rec_addr - apphex_addr) * 2, 'F') + line.Substring(9, line.Length - 11);
                        }
                    }
                }
                // The length counts hex characters, two per byte.
                int app_data_len = app_data.Length;
                // ext_addr now tracks the upper half already written to the output. It is the head
                // record's value when that record will be written, and 0 otherwise. So a first
                // address above 0xFFFF gets its own 04 record before its first data record.
                ext_addr = app_head_record == null ? 0 : Convert.ToInt32(app_head_record.Substring(9, 4), 16);
                bool main_crc_check = false;
                bool code_protect = false;
                uint len;
                if (CHIP_CFG.MAIN_CODE_CHECK_EN==1)
                {
                    main_crc_check = true;
                }
                else
                {
                    main_crc_check = false;
                }

                // Protection is on whenever CODE_PROTECT_DIS is anything but 1.
                if (CHIP_CFG.CODE_PROTECT_DIS==1)
                {
                    code_protect = false;
                }
                else
                {
                    code_protect = true;
                }
                len = CHIP_CFG.MAIN_CODE_LENGTH;
                // With protection or the CRC check on, the image is padded to the full
                // MAIN_CODE_LENGTH. Protection alone leaves the last 4 bytes as 0xFF.
                if (code_protect == true || main_crc_check==true)
                {
                    // app_data_len counts hex characters, which is two per byte. The data must
                    // leave the last 4 bytes of MAIN_CODE_LENGTH free for the CRC. For example,
                    // length 0x8000 allows at most 0x7FFC bytes, which is 0xFFF8 characters.
                    if (app_data_len > ((CHIP_CFG.MAIN_CODE_LENGTH - 4) * 2))
                    {
                        
                        Console.WriteLine("app文件超出配置代码长度限制");
                        // This early return leaves an empty app_project.hex behind, since nothing
                        // has been written to it yet.
                        app_writer.Close();
                        app_hex_out.Close();
                        app_hex_in.Close();
                        return false;
                    }
                    len = CHIP_CFG.MAIN_CODE_LENGTH;
                }
                else
                {
                    // Without padding, the image is exactly the data, so 0x24 characters give 0x12
                    // bytes.
                    len = Convert.ToUInt32(app_data_len) /2;
                }
                // Bytes past the data, up to len, stay 0xFF.
                byte[] app_image = new byte[len];
                for (int m = 0; m < app_image.Length; m++)
                {
                    app_image[m] = 0xff;
                }
                for (int m = 0; m < app_data_len; m += 2)
                {
                    // app_index was declared near the top of the method and is still 0 here. It
                    // serves as the write index into app_image.
                    app_image[app_index] = (byte)Int16.Parse(app_data.Substring(m, 2), System.Globalization.NumberStyles.HexNumber);

                    app_index++;
                }
                if (main_crc_check==true)
                {
                    // The CRC covers every byte before the last 4, including the 0xFF padding. It
                    // is stored in BitConverter byte order at offset MAIN_CODE_LENGTH - 4.
                    byte[] crc_bytes = BitConverter.GetBytes(crc32cal(app_image, CHIP_CFG.MAIN_CODE_LENGTH - 4));
                    for (int z = 0; z < 4; z++)
                    {
                        app_image[CHIP_CFG.MAIN_CODE_LENGTH - 4 + z] = crc_bytes[z];
                    }
                }
                // A whole number of rows uses only full 16-byte records; the else branch ends with
                // one short record.
                if (app_image.Length % 16 == 0)
                {
                    int row = app_image.Length / 16;
                    int sum = 0;
                    // The head record, if one was found, is written first. Its value already
                    // matches ext_addr, so the check below adds no duplicate.
                    if (!(app_head_record == "" || app_head_record == null || app_head_record == string.Empty))
                    {
                        app_writer.WriteLine(app_head_record);
                    }
                    for (int m = 0; m < row; m++)
                    {
                        if (((apphex_addr >> 16) & 0xFFFF) != ext_addr)
                        {
                            // A new extended linear address record each time the upper half changes.
                            ext_addr = (apphex_addr >> 16) & 0xFFFF;
                            // The 04 record's checksum covers 02+00+00+04 = 6 plus both bytes of
                            // ext_addr. For example, ext_addr 0x0800 gives 6+8+0 = 14 and 256-14 =
                            // 0xF2, so the line is ':020000040800F2'.
                            app_writer.WriteLine(":02000004" + string.Format("{0:X4}{1:X2}", ext_addr, (0x100 - (6 + (ext_addr >> 8) + (ext_addr & 0xff)) % 256) & 0xff));
                        }
                        // Only the low 16 bits go into the record; the upper half comes from the
                        // last 04 record written.
                        string record = ":10" + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                        sum = 0;
                        for (int n = 0; n < 16; n++)
                        {
                            sum = sum + app_image[m * 16 + n];
                            record = record + string.Format("{0:X2}", app_image[m * 16 + n]);
                        }
                        // Bytes 0 and 1 of the address are its low two bytes on a little-endian
                        // host, the same two bytes as the 16-bit field above.
                        byte[] addr = BitConverter.GetBytes(apphex_addr);
                        sum = sum + addr[0] + addr[1] + 0x10;

                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                        // Adding 16 can carry into the upper half, and the check at the top of the
                        // next row then writes a new 04 record.
                        apphex_addr = apphex_addr + 16;
                        app_writer.WriteLine(record);
                    }
                    app_writer.Write(end_lab);
                    app_writer.Close();
                    app_hex_out.Close();



                }
                else
                {
                    int sum = 0;

                    string record = null;
                    if (!(app_head_record == "" || app_head_record == null || app_head_record == string.Empty))
                    {
                        app_writer.WriteLine(app_head_record);
                    }
                    // The final short record carries app_image.Length % 16 bytes, continuing from the
                    // running address.
                    for (int m1 = (app_image.Length / 16) + 1, m = 0; m < m1; m++)
                    {
                        // This check also runs before the short last record, so a carry from the
                        // previous row is handled there as well.
                        if (((apphex_addr >> 16) & 0xFFFF) != ext_addr)
                        {
                            // A new extended linear address record each time the upper half changes.
                            ext_addr = (apphex_addr >> 16) & 0xFFFF;
                            app_writer.WriteLine(":02000004" + string.Format("{0:X4}{1:X2}", ext_addr, (0x100 - (6 + (ext_addr >> 8) + (ext_addr & 0xff)) % 256) & 0xff));
                        }
                        if (m < m1 - 1)
                        {
                            sum = 0;
                            record = ":10" + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                            for (int n = 0; n < 16; n++)
                            {
                                sum = sum + app_image[m * 16 + n];
                                record = record + string.Format("{0:X2}", app_image[m * 16 + n]);
                            }
                            byte[] addr = BitConverter.GetBytes(apphex_addr);
                            sum = sum + addr[0] + addr[1] + 0x10;
                            sum = 0x100 - sum % 256;
                            sum = sum & 0xff;
                            record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                            apphex_addr = apphex_addr + 16;
                        }
                        else
                        {
                            sum = 0;
                            // For example, a 37-byte image gives two full records, then a 5-byte
                            // record at offset 0x20 with count byte 05.
                            record = ":" + string.Format("{0:X2}", app_image.Length % 16) + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                            for (int n = 0; n < app_image.Length % 16; n++)
                            {
                                sum = sum + app_image[m * 16 + n];
                                record = record + string.Format("{0:X2}", app_image[m * 16 + n]);
                            }
                            byte[] addr = BitConverter.GetBytes(apphex_addr);
                            // The checksum sums the address bytes, the short count and the data.
                            sum = sum + addr[0] + addr[1] + (app_image.Length % 16);
                            sum = 0x100 - sum % 256;
                            sum = sum & 0xff;
                            record = record + string.Format("{0:X2}", Convert.ToByte(sum));
                            // Pushing m past m1 ends the loop after the short record.
                            m = m + ((app_image.Length) % 16);
                            apphex_addr = apphex_addr + (app_image.Length % 16);
                        }

                        app_writer.WriteLine(record);
                    }
                    app_writer.Write(end_lab);
                    app_writer.Close();
                    app_hex_out.Close();
                    app_hex_in.Close();
                }

                // The binary is the final image from its first byte, padding and CRC included,
                // with no address information.
                write2File(app_bin_path, app_image);
                return true;
            }

        }
      
        /// <summary>
        /// Bitwise reflected CRC-32 with polynomial 0xEDB88320 and start value 0xFFFFFFFF over the
        /// first length bytes. The result is returned without a final inversion, so a length of 0
        /// returns 0xFFFFFFFF. data must hold at least length bytes.
        /// </summary>
        static UInt32 crc32cal(byte[] data, uint length)
        {
            uint CRC = 0xffffffff;
            for (int i = 0; i < length; i++)
            {
                CRC ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC & 1) == 1)
                    {
                        CRC = (CRC >> 1) ^ 0xEDB88320;
                    }
                    else
                    {
                        CRC >>= 1;
                    }
                }
            }
            return CRC;
        }

        /// <summary>
        /// Writes the whole array as raw bytes and replaces any file with that name.
        /// </summary>
        static void write2File(string filePathName, byte[] bytes)
        {
            if (System.IO.File.Exists(filePathName))
            {
                System.IO.File.Delete(filePathName);
            }
            FileStream fsWriter = new FileStream(filePathName,System.IO.FileMode.Create);
            fsWriter.Write(bytes, 0, bytes.Length);
            fsWriter.Flush();
            fsWriter.Close();
        }
      
        /// <summary>
        /// Copies src as 4 bytes in machine order to dst[offset..offset+3]. dst must have room for
        /// offset + 4 bytes.
        /// </summary>
        static void memcpy(byte[] dst,uint src,int offset)
        {
            byte[] byte_tmp = BitConverter.GetBytes(src);
            for(int k= 0;k<4;k++)
            {
                dst[offset + k] = byte_tmp[k];
            }
        }
        /// <summary>
        /// Reads makecode.ini from the program folder, packs the config words and then builds the
        /// outputs. Each ini value is read as hexadecimal text. The single-bit fields must be 0 or
        /// 1, because a larger value is ORed into neighbouring bits.
        /// </summary>
        static void Main(string[] args)
        {
            string current_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\";
            string app_name = "Project.hex";
            string boot_name = "Boot.hex";
            if (!File.Exists(current_path + "makecode.ini")) {
                Console.WriteLine("找不到makecode.ini文件");
                return;
            }
                CHIP_CFG.DFT_TEST_MODE_LOCK = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "DFT_TEST_MODE_LOCK", null, current_path + "makecode.ini"), 16);
            // This value is fixed in code, not read from the ini.
            CHIP_CFG.SUPER_ERASE_MODE_LOCK = 1;
            CHIP_CFG.CP_MODE_LOCK = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "CP_MODE_LOCK", null, current_path + "makecode.ini"), 16);
            CHIP_CFG.CODE_PROTECT_DIS = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "CODE_PROTECT_DIS", null, current_path + "makecode.ini"), 16);
            // This is fixed at 0, so BOOTLOADER_DIS ends up 1 and ReadHexFile writes the usr_cfg
            // files.
            CHIP_CFG.UPDATE_NVR0_2_FROM_MAIN = 0;
            if (CHIP_CFG.UPDATE_NVR0_2_FROM_MAIN == 1)
            {
                CHIP_CFG.BOOTLOADER_DIS = 0x0;
            }
            else
            {
                CHIP_CFG.BOOTLOADER_DIS = 0x1;
            }
            CHIP_CFG.BOOTLOADER_BACKUP_DIS = 1;

            CHIP_CFG.NVR_WRITE_PER = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "NVR_WRITE_PER", null, current_path + "makecode.ini"), 16);
            // Bits 0-7 hold NVR_WRITE_PER, bit 8 BOOTLOADER_BACKUP_DIS, bit 9 BOOTLOADER_DIS and
            // bit 10 CODE_PROTECT_DIS. Bits 11-28 are always 1. Bits 29, 30 and 31 hold
            // CP_MODE_LOCK, SUPER_ERASE_MODE_LOCK and DFT_TEST_MODE_LOCK. The OR is an int, which
            // turns negative when bit 31 is set. Masking with the uint literal widens it to long
            // and keeps the low 32 bits, so Convert.ToUInt32 does not throw.
            uint chip_cfg0 = Convert.ToUInt32((CHIP_CFG.NVR_WRITE_PER | (CHIP_CFG.BOOTLOADER_BACKUP_DIS << 8) | (CHIP_CFG.BOOTLOADER_DIS <<9) | (CHIP_CFG.CODE_PROTECT_DIS<<10)
                | 0x1FFFF800 | (CHIP_CFG.CP_MODE_LOCK << 29) | (CHIP_CFG.SUPER_ERASE_MODE_LOCK << 30) | (CHIP_CFG.DFT_TEST_MODE_LOCK << 31))&0xffffffff);

            CHIP_CFG.MAIN_WRITE_PER0 = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG1", "MAIN_WRITE_PER0", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.MAIN_WRITE_PER1 = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG2", "MAIN_WRITE_PER1", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.SCONFIG3_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG3", "SCONFIG3_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.SCONFIG4_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG4", "SCONFIG4_VAL", null, current_path + "makecode.ini")), 16);

            CHIP_CFG.MAIN_CODE_CHECK_EN = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG5", "MAIN_CODE_CHECK_EN", null, current_path + "makecode.ini"), 16);
            CHIP_CFG.MAIN_CODE_LENGTH = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG5", "MAIN_CODE_LENGTH", null, current_path + "makecode.ini")), 16);
            // Bit 31 is the check flag and the low bits hold the length in 4-byte words. For
            // example, a length of 0x8000 with the check on gives 0x80000000 | 0x2000 =
            // 0x80002000.
            uint chip_cfg5 = Convert.ToUInt32(((CHIP_CFG.MAIN_CODE_CHECK_EN << 31) | (CHIP_CFG.MAIN_CODE_LENGTH / 4)) & 0xffffffff);
            CHIP_CFG.SCONFIG6_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG6", "SCONFIG6_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.SCONFIG7_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG7", "SCONFIG7_VAL", null, current_path + "makecode.ini")), 16);

            CHIP_CFG.SWD_EN = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_EN", null, current_path + "makecode.ini"), 16);
            CHIP_CFG.MCLR_EN = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "MCLR_EN", null, current_path + "makecode.ini"), 16);
            // This flag is stored inverted: an ini value of 0 becomes 1, and any other value
            // becomes 0.
            if (CHIP_CFG.MCLR_EN == 0)
            {
                CHIP_CFG.MCLR_EN = 1;
            }
            else
            {
                CHIP_CFG.MCLR_EN = 0;
            }

            CHIP_CFG.SWD_CLK_PULLUP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_CLK_PULLUP", null, current_path + "makecode.ini"), 16);
            // This becomes a two-bit field for bits 9-10: bit 10 is always set, and bit 9 is 1
            // when the ini value is nonzero.
            if (CHIP_CFG.SWD_CLK_PULLUP == 0)
            {
                CHIP_CFG.SWD_CLK_PULLUP = 2;
            }
            else
            {
                CHIP_CFG.SWD_CLK_PULLUP = 3;
            }

            CHIP_CFG.SWD_MAP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_MAP", null, current_path + "makecode.ini"), 16);
            CHIP_CFG.UART_SINGLE_PIN_UPDATE_MAP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "UART_SINGLE_PIN_UPDATE_MAP", null, current_path + "makecode.ini"), 16);

            // Bits 15-31 are always 1, as are bits 13, 11, 6 and 7. SWD_EN goes to bit 14, MCLR_EN
            // to bit 12, SWD_MAP to bit 8 and the UART map to the low bits. For example, SWD_EN 1,
            // ini MCLR_EN 1 (stored 0), ini pull-up 0 (stored 2) and both maps 0 give 0xFFFFECC0.
            uint chip_cfg8 = Convert.ToUInt32(((0x1FFFF << 15) | (CHIP_CFG.SWD_EN << 14) | (1 << 13) | (CHIP_CFG.MCLR_EN << 12) | (1 << 11) | (CHIP_CFG.SWD_CLK_PULLUP << 9) | (CHIP_CFG.SWD_MAP << 8) | (0x03 << 6) | (CHIP_CFG.UART_SINGLE_PIN_UPDATE_MAP))&0xffffffff);

            CHIP_CFG.FCONFIG1_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG1", "FCONFIG1_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.FCONFIG2_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG2", "FCONFIG2_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.FCONFIG3_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG3", "FCONFIG3_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.FCONFIG4_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG4", "FCONFIG4_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.FCONFIG5_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG5", "FCONFIG5_VAL", null, current_path + "makecode.ini")), 16);
            CHIP_CFG.FCONFIG6_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG6", "FCONFIG6_VAL", null, current_path + "makecode.ini")), 16);

            // The fifteen words fill offsets 0 to 56 in order, each in BitConverter byte order,
            // and offset 60 is left for the CRC.
            memcpy(sixty_four_bytes, chip_cfg0, 0);
            memcpy(sixty_four_bytes, CHIP_CFG.MAIN_WRITE_PER0, 4);
            memcpy(sixty_four_bytes, CHIP_CFG.MAIN_WRITE_PER1, 8);
            memcpy(sixty_four_bytes, CHIP_CFG.SCONFIG3_VAL, 12);
            memcpy(sixty_four_bytes, CHIP_CFG.SCONFIG4_VAL, 16);
            memcpy(sixty_four_bytes, chip_cfg5, 20);
            memcpy(sixty_four_bytes, CHIP_CFG.SCONFIG6_VAL, 24);
            memcpy(sixty_four_bytes, CHIP_CFG.SCONFIG7_VAL, 28);
            memcpy(sixty_four_bytes, chip_cfg8, 32);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG1_VAL, 36);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG2_VAL, 40);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG3_VAL, 44);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG4_VAL, 48);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG5_VAL, 52);
            memcpy(sixty_four_bytes, CHIP_CFG.FCONFIG6_VAL, 56);

            // The CRC covers the first 60 bytes, so any change to a word above must happen before
            // this line.
            uint chip_cfg15 = crc32cal(sixty_four_bytes, 60);
            memcpy(sixty_four_bytes, chip_cfg15, 60);
            // A missing Project.hex and app data too long for MAIN_CODE_LENGTH both return false
            // here and print the same message.
            if (ReadHexFile(current_path + boot_name, current_path + app_name) == false)
            {
                Console.WriteLine("找不到hex文件");
                return;
            }
        }
    }
}

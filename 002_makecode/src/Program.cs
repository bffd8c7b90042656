using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace makecode
{
    internal class Program
    {

        public static int hex_len = 0;
        public static int hex_addr = 0;
        public static int hex_addr_tmp = 0;
        public static string end_lab = ":00000001FF";
        public static string head_lab = ":020000040000FA";

        public static int apphex_len = 0;
        public static int apphex_addr = 0;
        /// <summary>
        /// The 64-byte config block: fifteen 32-bit words followed by their CRC. It must be fully
        /// built before ReadHexFile copies it into the image.
        /// </summary>
        public static byte[] sixty_four_betys = new byte[64];
        /// <summary>
        /// Holds the settings read in Main. Because it is static, the values are shared with
        /// ReadHexFile, which reads CODE_PROTECT_DIS, MAIN_CODE_CHECK_EN, MAIN_CODE_LENGTH and
        /// UPDATE_NVR0_2_FROM_MAIN.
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
            /// <summary>
            /// This is in bytes. Its low part is stored divided by 4, and the last 4 bytes of the
            /// padded image hold the CRC.
            /// </summary>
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
                // A missing file returns an empty string instead of NoText.
                if (System.IO.File.Exists(iniFilePath))
                {
                   StringBuilder temp = new StringBuilder(1024);
                    // Values longer than 1023 characters are cut to fit the buffer.
                    GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                    return temp.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }

    
            /// <summary>
            /// Writes only into a file that already exists. Returns false when the file is missing
            /// or when the API reports failure (a zero return).
            /// </summary>
            public static bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
            {
                if (File.Exists(iniFilePath))
                {
                    long OpStation = WritePrivateProfileString(Section, Key, Value, iniFilePath);
                    if (OpStation == 0)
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
            bool app_en = true;
            // A null or blank app name writes only the config outputs and returns true.
            if (appfileName == null || appfileName.Trim() == "")
            {
                app_en = false;
            }
            string path3 = System.AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.hex";
            string path4 =System.AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.bin";
           
            // Output names depend on this flag. Main always sets it to 0, so the usr_cfg.* names
            // are used.
            if (CHIP_CFG.UPDATE_NVR0_2_FROM_MAIN == 0)
            {
                path3 = System.AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.hex";
                path4 = System.AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.bin";
            }
            string path5 = System.AppDomain.CurrentDomain.BaseDirectory + "\\app_project.hex";
            string path6 = System.AppDomain.CurrentDomain.BaseDirectory + "\\app_project.bin";
            // These counters are static, so they are reset before each run.
            hex_len = 0;
            hex_addr = 0;
            apphex_len = 0;
            apphex_addr = 0;
            // FileMode.CreateNew throws if the file exists, so old outputs are deleted first.
            if (File.Exists(path3))
            {
                System.IO.File.Delete(path3);
            }
            if (File.Exists(path4))
            {
                System.IO.File.Delete(path4);
            }
            if (app_en == true)
            {
                if (File.Exists(path5))
                {
                    System.IO.File.Delete(path5);
                }
                if (File.Exists(path6))
                {
                    System.IO.File.Delete(path6);
                }
            }
            FileStream fs = new FileStream(path3, FileMode.CreateNew);
            StreamWriter sw = new StreamWriter(fs);
            // This extended linear address record sets the upper address half to 0x1FF0, so the
            // records below start at 0x1FF00000.
            string str = ":020000041FF0EB";
            int i = 0;
            // The image is 0x1200 bytes of 0xFF with the 64-byte config block in the last 64
            // bytes, at offsets 0x11C0-0x11FF. 0x1200 is a multiple of 16, so this always produces
            // 288 full records.
            uint aa = 0x1200;
            byte[] sixteen_betys = new byte[aa];
            for (int j = 0; j < aa; j++)
            {
                sixteen_betys[j] = 0xFF;
            }
            for (int jj = 0; jj < 64; jj++)
            {
                sixteen_betys[aa - 64 + jj] = sixty_four_betys[jj];
            }
            if (sixteen_betys.Length % 16 == 0)
            {
                int row = sixteen_betys.Length / 16;
                int sum = 0;
                hex_addr = 0;
                if (!(str == "" || str == null || str == string.Empty))
                {
                    sw.WriteLine(str);
                }
                for (int m = 0; m < row; m++)
                {
                    hex_addr_tmp = hex_addr;
                    // Record addresses are written as 4 hex digits. Only the low 16 bits are
                    // meaningful, with the upper half set by the type-04 record.
                    string str1 = ":10" + string.Format("{0:X4}", hex_addr_tmp) + "00";
                    sum = 0;
                    for (int n = 0; n < 16; n++)
                    {
                        sum = sum + sixteen_betys[m * 16 + n];
                        str1 = str1 + string.Format("{0:X2}", sixteen_betys[m * 16 + n]);
                    }
                    byte[] addr = BitConverter.GetBytes(hex_addr_tmp);
                    // addr[0] and addr[1] are the low and high address bytes. The record type is
                    // 00, so it adds nothing to the sum.
                    sum = sum + addr[0] + addr[1] + 0x10;

                    // This is the Intel HEX checksum: the two's complement of the byte sum of
                    // count, address, type and data. For example, 16 bytes of 0xFF at address
                    // 0x0010 give 0xFF0 + 0x00 + 0x10 + 0x10 = 0x1010. Its low byte is 0x10, so
                    // the checksum is 0x100 - 0x10 = 0xF0.
                    sum = 0x100 - sum % 256;
                    sum = sum & 0xff;
                    str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                    hex_addr = hex_addr + 16;
                    sw.WriteLine(str1);
                }
                // The end-of-file record is written without a trailing newline.
                sw.Write(end_lab);
                sw.Close();
                fs.Close();
               
            
            }
            else
            {
                int sum = 0;

                 string str1 = null;
                 // One extra pass emits the short final record holding the leftover Length % 16
                 // bytes.
                 for (int m1 = (sixteen_betys.Length / 16) + 1, m = 0; m < m1; m++)
                {
                    if (m < m1 - 1)
                    {
                        sum = 0;
                        str1 = ":10" + string.Format("{0:X4}", hex_addr) + "00";
                        for (int n = 0; n < 16; n++)
                        {
                            sum = sum + sixteen_betys[m * 16 + n];
                            str1 = str1 + string.Format("{0:X2}", sixteen_betys[m * 16 + n]);
                        }
                        byte[] tt = BitConverter.GetBytes(hex_addr);
                        sum = sum + tt[0] + tt[1] + 0x10;
                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                        hex_addr = hex_addr + 16;
                    }
                    else
                    {
                        sum = 0;
                        str1 = ":" + string.Format("{0:X2}", sixteen_betys.Length % 16) + string.Format("{0:X4}", hex_addr) + "00";
                        for (int n = 0; n < sixteen_betys.Length % 16; n++)
                        {
                            sum = sum + sixteen_betys[m * 16 + n];
                            str1 = str1 + string.Format("{0:X2}", sixteen_betys[m * 16 + n]);
                        }
                        byte[] tt = BitConverter.GetBytes(hex_addr);
                        // The count field of the short record takes the place of 0x10 in the
                        // checksum sum.
                        sum = sum + Convert.ToByte(tt[0] + tt[1] + (sixteen_betys.Length % 16));
                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                        // Pushes m past m1 so the loop ends after the short record.
                        m = m + ((sixteen_betys.Length) % 16);
                        hex_addr = hex_addr + (sixteen_betys.Length % 16);
                    }
                    sw.WriteLine(str1);
                }
                sw.Write(end_lab);
                sw.Close();
                fs.Close();
            }
            // The binary is the same buffer as the HEX records, including the 0xFF fill.
            write2File(path4,sixteen_betys);

            if (app_en == false)
            {
                return true;
            }
            if (File.Exists(appfileName) == false)
            {
                return false;
            }
            FileStream aa1 = new FileStream(path5, FileMode.CreateNew);
            using (FileStream aa2 = new FileStream(appfileName, FileMode.Open))
            {
                string str2 = "";
                string str3 = "";
                string str4 = "";
                bool run_als = true;
                int ext_addr = 0;
                StreamReader sw2 = new StreamReader(aa2);
                StreamWriter sw1 = new StreamWriter(aa1);
                do
                {
                    str4 = sw2.ReadLine();
                } while (!(str4 == null || (str4.Substring(0, 1) == ":" && ((str4.Substring(1, 8) == "00000001") || str4.Substring(8, 1) == "4" || str4.Substring(8, 1) == "0"))));
                // Only an extended linear address record that comes before any data heads the
                // output. Reading starts again from the top, so no data record is skipped.
                if (str4 != null && str4.Substring(8, 1) != "4")
                {
                    str4 = null;
                }
                aa2.Position = 0;
                sw2.DiscardBufferedData();
                while (true)
                {
                    str2 = sw2.ReadLine();
                    if (str2 == null)
                    {
                        break;
                    }
                    if (str2.Substring(0, 1) == ":")
                    {
                        if (str2.Substring(1, 8) == "00000001")
                        {
                            break;
                        }
                        else if (str2.Substring(8, 1) == "4")
                        {
                            ext_addr = Convert.ToInt32(str2.Substring(9, 4), 16);
                        }
                        else if (str2.Substring(8, 1) == "0" || str2.Substring(8, 1) == "1")
                        {
                            int rec_addr = (ext_addr << 16) + Convert.ToInt32(str2.Substring(3, 4), 16);
                            if (run_als == true)
                            {
                                // Only the first data record's full address is kept. Every
                                // output record counts up from it.
                                apphex_addr = rec_addr;
                                run_als = false;
                            }
                            // Drops the 9-character ":LLAAAATT" prefix and the 2-character
                            // checksum, keeping only the data hex. Each record is placed at its
                            // distance from the first record's address, and a gap is filled
                            // with 0xFF.
                            str3 = str3.PadRight((rec_addr - apphex_addr) * 2, 'F') + str2.Substring(9, str2.Length - 11);
                        }
                    }
                }
                int len0 = str3.Length;
                ext_addr = str4 == null ? 0 : Convert.ToInt32(str4.Substring(9, 4), 16);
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

                if (CHIP_CFG.CODE_PROTECT_DIS==1)
                {
                    code_protect = false;
                }
                else
                {
                    code_protect = true;
                }
                len = CHIP_CFG.MAIN_CODE_LENGTH;
                // When protection is on (CODE_PROTECT_DIS not 1) or the CRC check is on, the image
                // is padded with 0xFF to exactly MAIN_CODE_LENGTH. Otherwise it is the exact size
                // of the data.
                if (code_protect == true || main_crc_check==true)
                {
                    // len0 counts hex characters, which is two per byte. The data must leave the
                    // last 4 bytes of MAIN_CODE_LENGTH free for the CRC. For example, length
                    // 0x8000 allows at most 0x7FFC bytes, which is 0xFFF8 characters.
                    if (len0 > ((CHIP_CFG.MAIN_CODE_LENGTH - 4) * 2))
                    {
                        
                        Console.WriteLine("app文件超出配置代码长度限制");
                        sw1.Close();
                        aa1.Close();
                        aa2.Close();
                        return false;
                    }
                    len = CHIP_CFG.MAIN_CODE_LENGTH;
                }
                else
                {
                    len = Convert.ToUInt32(len0) /2;
                }
                byte[] bz = new byte[len];
                for (int m = 0; m < bz.Length; m++)
                {
                    bz[m] = 0xff;
                }
                for (int m = 0; m < len0; m += 2)
                {
                    // i was declared near the top of the method and is still 0 here. It serves as
                    // the write index into bz.
                    bz[i] = (byte)Int16.Parse(str3.Substring(m, 2), System.Globalization.NumberStyles.HexNumber);

                    i++;
                }
                if (main_crc_check==true)
                {
                    // The CRC includes the 0xFF padding, so it depends on MAIN_CODE_LENGTH, not
                    // only on the data bytes.
                    byte[] crc32 = BitConverter.GetBytes(crc32cal(bz, Convert.ToUInt32(CHIP_CFG.MAIN_CODE_LENGTH - 4)));
                    for (int z = 0; z < 4; z++)
                    {
                        // The CRC is stored little-endian in the last 4 bytes of the padded image.
                        bz[CHIP_CFG.MAIN_CODE_LENGTH - 4 + z] = crc32[z];
                    }
                }
                if (bz.Length % 16 == 0)
                {
                    int row = bz.Length / 16;
                    int sum = 0;
                    if (!(str4 == "" || str4 == null || str4 == string.Empty))
                    {
                        sw1.WriteLine(str4);
                    }
                    for (int m = 0; m < row; m++)
                    {
                        if (((apphex_addr >> 16) & 0xFFFF) != ext_addr)
                        {
                            // A new extended linear address record each time the upper half changes.
                            ext_addr = (apphex_addr >> 16) & 0xFFFF;
                            sw1.WriteLine(":02000004" + string.Format("{0:X4}{1:X2}", ext_addr, (0x100 - (6 + (ext_addr >> 8) + (ext_addr & 0xff)) % 256) & 0xff));
                        }
                        string str1 = ":10" + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                        sum = 0;
                        for (int n = 0; n < 16; n++)
                        {
                            sum = sum + bz[m * 16 + n];
                            str1 = str1 + string.Format("{0:X2}", bz[m * 16 + n]);
                        }
                        byte[] addr = BitConverter.GetBytes(apphex_addr);
                        sum = sum + addr[0] + addr[1] + 0x10;

                        sum = 0x100 - sum % 256;
                        sum = sum & 0xff;
                        str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                        apphex_addr = apphex_addr + 16;
                        sw1.WriteLine(str1);
                    }
                    sw1.Write(end_lab);
                    sw1.Close();
                    aa1.Close();



                }
                else
                {
                    int sum = 0;

                    string str1 = null;
                    if (!(str4 == "" || str4 == null || str4 == string.Empty))
                    {
                        sw1.WriteLine(str4);
                    }
                    // The final short record carries bz.Length % 16 bytes, continuing from the
                    // running address.
                    for (int m1 = (bz.Length / 16) + 1, m = 0; m < m1; m++)
                    {
                        if (((apphex_addr >> 16) & 0xFFFF) != ext_addr)
                        {
                            // A new extended linear address record each time the upper half changes.
                            ext_addr = (apphex_addr >> 16) & 0xFFFF;
                            sw1.WriteLine(":02000004" + string.Format("{0:X4}{1:X2}", ext_addr, (0x100 - (6 + (ext_addr >> 8) + (ext_addr & 0xff)) % 256) & 0xff));
                        }
                        if (m < m1 - 1)
                        {
                            sum = 0;
                            str1 = ":10" + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                            for (int n = 0; n < 16; n++)
                            {
                                sum = sum + bz[m * 16 + n];
                                str1 = str1 + string.Format("{0:X2}", bz[m * 16 + n]);
                            }
                            byte[] tt = BitConverter.GetBytes(apphex_addr);
                            sum = sum + tt[0] + tt[1] + 0x10;
                            sum = 0x100 - sum % 256;
                            sum = sum & 0xff;
                            str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                            apphex_addr = apphex_addr + 16;
                        }
                        else
                        {
                            sum = 0;
                            str1 = ":" + string.Format("{0:X2}", bz.Length % 16) + string.Format("{0:X4}", apphex_addr & 0xFFFF) + "00";
                            for (int n = 0; n < bz.Length % 16; n++)
                            {
                                sum = sum + bz[m * 16 + n];
                                str1 = str1 + string.Format("{0:X2}", bz[m * 16 + n]);
                            }
                            byte[] tt = BitConverter.GetBytes(apphex_addr);
                            sum = sum + Convert.ToInt32(tt[0] + tt[1] + (bz.Length % 16));
                            sum = 0x100 - sum % 256;
                            sum = sum & 0xff;
                            str1 = str1 + string.Format("{0:X2}", Convert.ToByte(sum));
                            // Ends the loop after the short record.
                            m = m + ((bz.Length) % 16);
                            apphex_addr = apphex_addr + (bz.Length % 16);
                        }

                        sw1.WriteLine(str1);
                    }
                    sw1.Write(end_lab);
                    sw1.Close();
                    aa1.Close();
                    aa2.Close();
                }

                // This is the same padded, CRC-stamped buffer that was written as HEX.
                write2File(path6, bz);
                return true;
            }

        }
      
        static UInt32 crc32cal(byte[] data, uint length)
        {
            // Reflected CRC-32 with polynomial 0xEDB88320 and start value 0xFFFFFFFF. The result
            // is returned without the final inversion, so it equals the bitwise NOT of the usual
            // zlib CRC-32. Any device-side check must use the same convention.
            uint CRC = 0xffffffff;
            // Only the first length bytes are covered, so data must hold at least that many. The
            // config block passes 60 and the app image passes MAIN_CODE_LENGTH - 4.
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
        /// The file is replaced whole: deleted, then recreated with exactly these bytes.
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
        /// Copies src as 4 bytes in machine order to dir[offset..offset+3]. dir must have room for
        /// offset + 4 bytes.
        /// </summary>
        static void memcpy(byte[] dir,uint src,int offset)
        {
            byte[] byte_tmp = BitConverter.GetBytes(src);
            for(int k= 0;k<4;k++)
            {
                dir[offset + k] = byte_tmp[k];
            }
        }
        static void Main(string[] args)
        {
            string current_path = System.AppDomain.CurrentDomain.BaseDirectory + "\\";
            string app_name = "Project.hex";
            string boot_name = "Boot.hex";
            // Every setting comes from this file. Without it nothing is generated.
            if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini")) {
                Console.WriteLine("找不到makecode.ini文件");
                return;
            }
                // Ini values are parsed as hexadecimal, so "10" means 16.
                CHIP_CFG.DFT_TEST_MODE_LOCK = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "DFT_TEST_MODE_LOCK", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            // Fixed to 1 whatever the ini says. It lands in bit 30 of SYSCONFIG0.
            CHIP_CFG.SUPER_ERASE_MODE_LOCK = 1;
            CHIP_CFG.CP_MODE_LOCK = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "CP_MODE_LOCK", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            CHIP_CFG.CODE_PROTECT_DIS = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "CODE_PROTECT_DIS", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            // Fixed to 0, so BOOTLOADER_DIS below is always 1.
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

            CHIP_CFG.NVR_WRITE_PER = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG0", "NVR_WRITE_PER", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            // Packs SYSCONFIG0 as follows. Bits 0-7 hold NVR_WRITE_PER, bit 8 the backup disable,
            // bit 9 the bootloader disable and bit 10 the protect disable. 0x1FFFF800 forces bits
            // 11-28 to 1. Bits 29, 30 and 31 hold the three lock flags. Each flag must be 0 or 1,
            // or it spills into neighbouring bits. The shifts are done in int, so a lock value of
            // 1 at bit 31 makes the value negative. The & 0xffffffff widens it to long so
            // Convert.ToUInt32 accepts it.
            uint chip_cfg0 = Convert.ToUInt32((CHIP_CFG.NVR_WRITE_PER | (CHIP_CFG.BOOTLOADER_BACKUP_DIS << 8) | (CHIP_CFG.BOOTLOADER_DIS <<9) | (CHIP_CFG.CODE_PROTECT_DIS<<10)
                | 0x1FFFF800 | (CHIP_CFG.CP_MODE_LOCK << 29) | (CHIP_CFG.SUPER_ERASE_MODE_LOCK << 30) | (CHIP_CFG.DFT_TEST_MODE_LOCK << 31))&0xffffffff);

            CHIP_CFG.MAIN_WRITE_PER0 = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG1", "MAIN_WRITE_PER0", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);
            CHIP_CFG.MAIN_WRITE_PER1 = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG2", "MAIN_WRITE_PER1", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);
            CHIP_CFG.SCONFIG3_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG3", "SCONFIG3_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);
            CHIP_CFG.SCONFIG4_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG4", "SCONFIG4_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);

            uint chip_cfg1 = CHIP_CFG.MAIN_WRITE_PER0;
            uint chip_cfg2 = CHIP_CFG.MAIN_WRITE_PER1;
            uint chip_cfg3 = CHIP_CFG.SCONFIG3_VAL;
            uint chip_cfg4 = CHIP_CFG.SCONFIG4_VAL;

            CHIP_CFG.MAIN_CODE_CHECK_EN = Convert.ToByte(OperateIniFile.ReadIniData("SYSCONFIG5", "MAIN_CODE_CHECK_EN", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            CHIP_CFG.MAIN_CODE_LENGTH = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG5", "MAIN_CODE_LENGTH", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);
            // Bit 31 holds the CRC-check enable and the low bits hold the length in 4-byte words.
            // For example, length 0x8000 with checking on gives 0x80000000 | 0x2000 = 0x80002000.
            uint chip_cfg5 = Convert.ToUInt32(((CHIP_CFG.MAIN_CODE_CHECK_EN << 31) | (CHIP_CFG.MAIN_CODE_LENGTH / 4)) & 0xffffffff);
            CHIP_CFG.SCONFIG6_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG6", "SCONFIG6_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini"))), 16);
            CHIP_CFG.SCONFIG7_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("SYSCONFIG7", "SCONFIG7_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);


            uint chip_cfg6 = CHIP_CFG.SCONFIG6_VAL;
            uint chip_cfg7 = CHIP_CFG.SCONFIG7_VAL;

            CHIP_CFG.SWD_EN = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_EN", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            CHIP_CFG.MCLR_EN = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "MCLR_EN", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            // The stored bit is the inverse of the ini value. Ini 0 stores 1, and any nonzero
            // value stores 0.
            if (CHIP_CFG.MCLR_EN == 0)
            {
                CHIP_CFG.MCLR_EN = 1;
            }
            else
            {
                CHIP_CFG.MCLR_EN = 0;
            }

            
            CHIP_CFG.SWD_CLK_PULLUP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_CLK_PULLUP", null, (System.AppDomain.CurrentDomain.BaseDirectory  + "\\makecode.ini")), 16);
            // This becomes a two-bit field at bits 9-10. Bit 10 is always 1, and bit 9 follows
            // whether the ini value is nonzero.
            if (CHIP_CFG.SWD_CLK_PULLUP == 0)
            {
                CHIP_CFG.SWD_CLK_PULLUP = 2;
            }
            else
            {
                CHIP_CFG.SWD_CLK_PULLUP = 3;
            }

            CHIP_CFG.SWD_MAP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "SWD_MAP", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini")), 16);
            CHIP_CFG.UART_SINGLE_PIN_UPDATE_MAP = Convert.ToByte(OperateIniFile.ReadIniData("FUNCONFIG0", "UART_SINGLE_PIN_UPDATE_MAP", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini")), 16);

            // Bits 15-31, 13, 11 and 6-7 are always set. Bit 14 is SWD_EN, bit 12 the inverted
            // MCLR flag, bits 9-10 the pull-up pair, bit 8 SWD_MAP and the low bits
            // UART_SINGLE_PIN_UPDATE_MAP. None of the ini values is masked, so out-of-range values
            // overwrite the fixed bits.
            uint chip_cfg8 = Convert.ToUInt32(((0x1FFFF << 15) | (CHIP_CFG.SWD_EN << 14) | (1 << 13) | (CHIP_CFG.MCLR_EN << 12) | (1 << 11) | (CHIP_CFG.SWD_CLK_PULLUP << 9) | (CHIP_CFG.SWD_MAP << 8) | (0x03 << 6) | (CHIP_CFG.UART_SINGLE_PIN_UPDATE_MAP))&0xffffffff);

            CHIP_CFG.FCONFIG1_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG1", "FCONFIG1_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);
            CHIP_CFG.FCONFIG2_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG2", "FCONFIG2_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);
            CHIP_CFG.FCONFIG3_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG3", "FCONFIG3_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);
            CHIP_CFG.FCONFIG4_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG4", "FCONFIG4_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);
            CHIP_CFG.FCONFIG5_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG5", "FCONFIG5_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);
            CHIP_CFG.FCONFIG6_VAL = Convert.ToUInt32((OperateIniFile.ReadIniData("FUNCONFIG6", "FCONFIG6_VAL", null, (System.AppDomain.CurrentDomain.BaseDirectory + "\\makecode.ini"))), 16);

            uint chip_cfg9 = CHIP_CFG.FCONFIG1_VAL;
            uint chip_cfg10 = CHIP_CFG.FCONFIG2_VAL;
            uint chip_cfg11 = CHIP_CFG.FCONFIG3_VAL;
            uint chip_cfg12 = CHIP_CFG.FCONFIG4_VAL;
            uint chip_cfg13 = CHIP_CFG.FCONFIG5_VAL;
            uint chip_cfg14 = CHIP_CFG.FCONFIG6_VAL;
            

            // Word n goes to offset 4*n. BitConverter uses machine byte order, which is
            // little-endian on x86.
            memcpy(sixty_four_betys, chip_cfg0, 0);
            memcpy(sixty_four_betys, chip_cfg1, 4);
            memcpy(sixty_four_betys, chip_cfg2, 8);
            memcpy(sixty_four_betys, chip_cfg3, 12);
            memcpy(sixty_four_betys, chip_cfg4, 16);
            memcpy(sixty_four_betys, chip_cfg5, 20);
            memcpy(sixty_four_betys, chip_cfg6, 24);
            memcpy(sixty_four_betys, chip_cfg7, 28);
            memcpy(sixty_four_betys, chip_cfg8, 32);
            memcpy(sixty_four_betys, chip_cfg9, 36);
            memcpy(sixty_four_betys, chip_cfg10, 40);
            memcpy(sixty_four_betys, chip_cfg11, 44);
            memcpy(sixty_four_betys, chip_cfg12, 48);
            memcpy(sixty_four_betys, chip_cfg13, 52);
            memcpy(sixty_four_betys, chip_cfg14, 56);

            // The CRC covers bytes 0-59 and is stored at 60-63, which seals the block. All fifteen
            // words must be copied in before this line.
            uint chip_cfg15 = crc32cal(sixty_four_betys, 60);
            memcpy(sixty_four_betys, chip_cfg15, 60);
            // The config block must be complete before this call, because ReadHexFile embeds it.
            if (ReadHexFile(current_path + boot_name, current_path + app_name) == false)
            {
                Console.WriteLine("找不到hex文件");
                return;
            }
        }
    }
}

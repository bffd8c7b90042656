/*
 * Merges a configuration image and a main program image into one programming file, prefixed by a
 * 16-byte header that holds the chip type text, pin count, chip ID and configuration size, all
 * XOR-masked with 0x9A. Main checks the seven command-line arguments, reads both binary files
 * whole, and writes the header, configuration bytes and main bytes back to back. For some chip IDs
 * it then runs a chained CRC over the configuration and main bytes with CRC32 and prints it; for
 * ID 0x1001 it also stores the CRC in the output. ReadHexFile, which Main does not call, turns a
 * 64-byte configuration block and an Intel HEX application into Intel HEX and raw binary files
 * next to the executable, sized and optionally sealed with CRC16 from values held in CHIP_CFG.
 * Static fields carry the running HEX addresses, and ReadHexFile resets them at the start of each
 * call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;//Dllimport
using System.IO;


namespace makecode
{
    class Program
    {
        public static int hex_len = 0;
        /// <summary>
        /// Offset of the next configuration record. It grows by 16 per record and is reset to 0 at
        /// each ReadHexFile call; the full-record branch adds 0x3F80 to it to form the record
        /// address.
        /// </summary>
        public static int hex_addr = 0;
        /// <summary>
        /// Absolute address of the record being built in the full-record branch, that is hex_addr +
        /// 0x3F80.
        /// </summary>
        public static int hex_addr_tmp = 0;
        /// <summary>
        /// Intel HEX end-of-file record. It is written with no trailing newline after the last data
        /// record of each HEX file ReadHexFile produces.
        /// </summary>
        public static string end_lab = ":00000001FF";
        /// <summary>
        /// Intel HEX type-04 extended linear address record that selects upper address 0x0000.
        /// </summary>
        public static string head_lab = ":020000040000FA";
        public static int apphex_len = 0;
        /// <summary>
        /// First holds the address field of each parsed application record. It is then reset to 0
        /// and reused as the running address while the decoded image is written back out as HEX.
        /// </summary>
        public static int apphex_addr = 0;
        /// <summary>
        /// Source of the configuration block. ReadHexFile copies these 64 bytes into its working
        /// buffer, so they must be filled before that call.
        /// </summary>
        public static byte[] sixty_four_bytes = new byte[64];

        /// <summary>
        /// Main compares these values with the chip ID parsed from hex. It acts on JSH300X
        /// (0x1001), JS32T031 and JS32T030; the other members are not matched there.
        /// </summary>
        public enum TYPE_ENUM_CHIP_ID
        {
            CHIP_ID_TS32FX = 0x1001,
            CHIP_ID_JSH300X =0x1001,
            CHIP_ID_JS32L010 = 0X2000,
            CHIP_ID_JS32T030 = 0X04,
            CHIP_ID_JS32T030_1 = 0X05,
            CHIP_ID_JS32T031= 0X07,
            CHIP_ID_TYPE_MAX = 0X08,
        }

        /// <summary>
        /// Programmer family chosen in Main. JSH300X changes how the configuration bytes are
        /// treated and is the only family whose CRC is written into the output.
        /// </summary>
        public enum TYPE_ENUM_PROGRAMMER_CHIP_TYPE
        {
            PROGRAMMER_CHIP_TYPE_JSH300X = 0X00,
            PROGRAMMER_CHIP_TYPE_JS32L0XX = 0X01,
        }

        /// <summary>
        /// When true, Main echoes the parsed arguments and paths before it does any file work.
        /// </summary>
        static bool prt_out_en = false;

        //hex文件->bin文件
        /// <param name="fileName">nvr区主体程序Hex文件路径</param>
        /// <param name="appfileName">app程序Hex文件路径，为空时只生成配置区文件</param>
        public static bool ReadHexFile(string fileName, string appfileName)
        {
            // With an empty application path, only the configuration outputs are produced, and the
            // method returns true right after them.
            bool in_appfileName_enable = true;
            // An empty or blank configuration path returns false before any file is touched.
            if (fileName == null || fileName.Trim() == "")
            {
                return false;
            }
            if (appfileName == null || appfileName.Trim() == "")
            {
                in_appfileName_enable = false;
            }
            string pathOutPut = AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.hex";
            string pathBin = AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg.bin";
            string pathOutPut_test = AppDomain.CurrentDomain.BaseDirectory + "\\main_update_nvr0_2_usr_cfg_test.txt";
            // These assignments replace the paths set just above. The configuration outputs are
            // therefore usr_cfg.hex, usr_cfg.bin and usr_cfg_test.txt in the executable's
            // directory.
            pathOutPut = AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.hex";
            pathBin = AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg.bin";
            pathOutPut_test = AppDomain.CurrentDomain.BaseDirectory + "\\usr_cfg_test.txt";
            
            
            string app_path_OutPut = AppDomain.CurrentDomain.BaseDirectory + "\\app_project.hex";
            string app_path_Bin = AppDomain.CurrentDomain.BaseDirectory + "\\app_project.bin";
            
            
            // Resetting the shared counters makes every call start its configuration records at
            // 0x3F80 and its application records at 0.
            hex_len = 0;
            hex_addr = 0;
            apphex_len = 0;
            apphex_addr = 0;

            // Old outputs must be removed because the streams below open with FileMode.CreateNew,
            // which throws if the file already exists. The application outputs are removed only
            // when they will be rewritten.
            if (File.Exists(pathOutPut))
            {
                File.Delete(pathOutPut);
            }
            if (File.Exists(pathOutPut_test))
            {
                File.Delete(pathOutPut_test);
            }
            if (File.Exists(pathBin))
            {
                File.Delete(pathBin);
            }
            if(in_appfileName_enable)
            {
                if (File.Exists(app_path_OutPut))
                {
                    File.Delete(app_path_OutPut);
                }
                if (File.Exists(app_path_Bin))
                {
                    File.Delete(app_path_Bin);
                }
            }
            

            FileStream fsOutPut = new FileStream(pathOutPut, FileMode.CreateNew);
            FileStream fsOutPut_test = new FileStream(pathOutPut_test, FileMode.CreateNew);

            FileStream fApp_HexOutPut;
            // Opening with FileMode.Open throws FileNotFoundException if the path is missing, so
            // the configuration path must name an existing file.
            using (FileStream file = new FileStream(fileName, FileMode.Open))
            {
                StreamReader sr = new StreamReader(file);
                StreamWriter sw = new StreamWriter(fsOutPut);
                StreamWriter sw_test0 = new StreamWriter(fsOutPut_test);

                string strLine = "";
                string hex_data = "";
                

                // Working copy of the 64 configuration bytes. It feeds both the HEX records and
                // the raw .bin written after them.
                byte[] cfg_block = new byte[64];

                for (int i = 0; i<64;i++)
                {
                    cfg_block[i] = sixty_four_bytes[i];
                }

                // A 64-byte block divides evenly by 16, so this branch writes four full 16-byte
                // records.
                if (cfg_block.Length % 16 == 0)
                {
                    int count = cfg_block.Length /16;
                    int write_sum = 0;

                    for (int j = 0; j < count; j++)
                    {
                        // Records run upward from 0x3F80: the four blocks land at 0x3F80, 0x3F90,
                        // 0x3FA0 and 0x3FB0.
                        hex_addr_tmp = (hex_addr + 0x3f80);
                        strLine = ":10" + hex_addr_tmp.ToString("X4") + "00";
                        hex_data = "";
                        write_sum = 0;
                        for (int i = 0; i < 16; i++)
                        {
                            // The checksum adds every data byte, the two address bytes and the
                            // count 16. Record type 00 adds nothing.
                            write_sum += cfg_block[j*16+i];
                            strLine += cfg_block[j * 16 + i].ToString("X2");
                            hex_data += cfg_block[j * 16 + i].ToString("X2");
                        }
                        // Only the two low-order address bytes are summed, which is enough because
                        // these addresses stay below 0x10000. Their order does not affect the sum.
                        byte[] b2 = BitConverter.GetBytes(hex_addr_tmp);//int -> byte[2]
                        write_sum += b2[0] + b2[1] + 16;
                        // This takes the two's complement of the low byte. For all-zero data at
                        // 0x3F80 the sum is 0x80+0x3F+0x10 = 0xCF, so the checksum is 0x31 and the
                        // line is :103F8000, then 32 zeros, then 31.
                        write_sum = 0x100 - (write_sum % 256);
                        // When the sum is a multiple of 256, 0x100 - 0 gives 0x100. The mask turns
                        // that into 0x00, which Convert.ToByte needs because it throws for values
                        // above 255.
                        write_sum &= (0x000000ff);
                        strLine += Convert.ToByte(write_sum).ToString("X2");
                        hex_addr += 16;

                        sw.WriteLine(strLine);
                        // The test file gets only the data digits, with no address, checksum or
                        // line breaks, so it ends up as one run of 128 hex characters.
                        sw_test0.Write(hex_data);
                    }
                    sw.Write(end_lab);

                    sw.Close();
                    fsOutPut.Close();
                    sw_test0.Close();
                    fsOutPut_test.Close();

                }
                else
                {
                    // Handles a block whose length is not a multiple of 16. It writes full 16-byte
                    // records, then one shorter record whose length field is the remainder. Unlike
                    // the branch above, addresses here start at hex_addr without the 0x3F80
                    // offset.
                    int write_sum = 0;
                    string write_string = "";
                    int loop_cnt = cfg_block.Length / 16 +1;
                    for (int k = 0; k < loop_cnt; k++)
                    {
                        if(k < (loop_cnt-1))
                        {
                            write_sum = 0;
                            write_string = (":10") + hex_addr.ToString("X4") + "00";
                            for (int i = 0; i < 16; i++)
                            {
                                write_sum += cfg_block[k * 16 + i];
                                write_string += cfg_block[k * 16 + i].ToString("X2");
                            }
                            byte[] b2 = BitConverter.GetBytes(hex_addr);//int -> byte[2]
                            write_sum += (b2[0] + b2[1] + 16);
                            write_sum = 0x100 - (write_sum % 0x100);
                            write_sum = (write_sum & 0x000000ff);
                            write_string += Convert.ToByte(write_sum).ToString("X2");
                            hex_addr += 16;
                        }
                        else
                        {
                            write_sum = 0;
                            write_string = (":") + (cfg_block.Length % 16).ToString("X2") + hex_addr.ToString("X4") + "00";
                            for (int i = 0; i < (cfg_block.Length % 16); i++)
                            {
                                write_sum += cfg_block[k * 16 + i];
                                write_string += cfg_block[k * 16 + i].ToString("X2");
                            }
                            byte[] b2 = BitConverter.GetBytes(hex_addr);//int -> byte[2]
                            write_sum += Convert.ToByte(b2[0] + b2[1] + (cfg_block.Length % 16));
                            write_sum = 0x100 - (write_sum % 0x100);
                            write_sum = (write_sum & 0x000000ff);
                            write_string += Convert.ToByte(write_sum).ToString("X2");
                            k += (cfg_block.Length % 16);
                            hex_addr += (cfg_block.Length % 16);
                        }

                        sw.WriteLine(write_string);
                    }
                    sw.Write(end_lab);

                    sw.Close();
                    fsOutPut.Close();
                    file.Close();
                }

                
                // The raw configuration bytes go to usr_cfg.bin whichever branch ran.
                write2File(pathBin, cfg_block);
            }
            if(!in_appfileName_enable)
            {
                return true;
            }
        
            // A missing application file returns false even though the configuration outputs have
            // already been written.
            if (File.Exists(appfileName) == false)
            {
                return false;
            }
            fApp_HexOutPut = new FileStream(app_path_OutPut, FileMode.CreateNew);
            using (FileStream file = new FileStream(appfileName, FileMode.Open))
            {
                string strLine = "";
                string strReadDate = "";
                string hex_data = "";
                // Holds the application image as ASCII hex digits, two per byte. The image size in
                // bytes is (MAIN_CODE_LENGTH_H << 8) | MAIN_CODE_LENGTH_L; for example, H=0x10 and
                // L=0x00 give 4096 bytes and 8192 characters.
                byte[] data_src = new byte[(Program.CHIP_CFG.MAIN_CODE_LENGTH_H << 8 | Program.CHIP_CFG.MAIN_CODE_LENGTH_L) * 2];
                
                 string hex_write_tmp = "";
                
                
                StreamReader sr = new StreamReader(file);
                StreamWriter app_hex_sw = new StreamWriter(fApp_HexOutPut);

                // Prefilling with the character '0' makes any address that no record covers decode
                // to 0x00 later.
                for(int i=0; i<data_src.Length ; i++)
                {
                  data_src[i] = (byte)('0');  
                }
                
                
                int app_hex_len = 0;
                int app_hex_addr2 = 0;
               
                
                while ((strLine = sr.ReadLine()) != null)
                {
                    // Lines that do not start with ':' are ignored. An empty line makes
                    // Substring(0, 1) throw.
                    if ((strLine.Substring(0, 1)) == ":")
                    {
                        // Characters 1..8 hold the length, address and type fields. The value
                        // 00000001 marks the end-of-file record, which ends parsing.
                        if(strLine.Substring(1, 8) == "00000001")
                        {
                            break;
                        }
                        
                        
                        // Character 8 is the low digit of the two-digit record type. Records whose
                        // type ends in 0, such as data records (00), pass, because type 01 has
                        // already ended the loop. Address-extension records such as 02 or 04 are
                        // skipped, so addresses are used as plain 16-bit offsets.
                        if((strLine.Substring(8, 1)=="0"))
                        {
                            
                        }
                        else if((strLine.Substring(8, 1)=="1"))
                        {
                            
                        }
                        else
                        {
                            
                            continue;
                        }
                        
                        // Address field, characters 3..6: a line beginning :100100 gives 0x0100.
                        apphex_addr = Convert.ToInt32(strLine.Substring(3, 4), 16);
                        int record_len = Convert.ToInt32(strLine.Substring(1, 2), 16);
                        if(apphex_addr > app_hex_addr2)
                        {
                            app_hex_addr2 = apphex_addr;
                        }
                        app_hex_len +=  record_len;
                        // Drops the nine leading header characters and the two checksum digits at
                        // the end, leaving record_len * 2 data digits.
                        hex_data = strLine.Substring(9, strLine.Length - 9 - 1-1);
                        for (int i = 0; i < record_len * 2; i++)
                        {
                            // A byte's two digits land at twice its address, so a record at 0x0100
                            // fills characters from 0x200 onward. A record reaching past the
                            // configured code length throws IndexOutOfRangeException. Where
                            // records overlap, the later one wins.
                            data_src[apphex_addr * 2 + i] = (byte)(hex_data[i]);
                        }     
                    }
                }
                
                
		int new_addr =0;
                apphex_addr = 0;
                int new_len = 0;
                string new_string;

                new_len = (app_hex_addr2 + app_hex_len);
                bool in_check_en = false;
                // Only the value 1 enables the CRC16 seal; every other value leaves the image as
                // decoded.
                if(CHIP_CFG.MAIN_CODE_CHECK_EN == 1)
                {
                    in_check_en = true;
                
                }else
                {
                    in_check_en = false;
                }
                byte[] in_databuf = new byte[(Program.CHIP_CFG.MAIN_CODE_LENGTH_H << 8 | Program.CHIP_CFG.MAIN_CODE_LENGTH_L)];
                for (int i = 0; i < (in_databuf.Length); i++)
                {
                   in_databuf[i] = 0; 
                }
             
                
                 // Turns each pair of digits into one byte: characters '1' and 'F' at 2n and 2n+1
                 // give in_databuf[n] = 0x1F. A non-hex character makes short.Parse throw
                 // FormatException.
                 for (int i = 0; i < data_src.Length; i += 2)
                 {
                     char[] chars = new char[] { (char)(data_src[i]), (char)(data_src[i + 1]) };
                     new_string = new string(chars);
                     in_databuf[new_addr] = (byte)short.Parse(new_string.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                     new_addr++;
                     
                 }
                 if(in_check_en)
                 {
                     // The CRC16 of every byte except the last two is stored in those two bytes,
                     // high byte first. BitConverter puts the low byte at [0] on a little-endian
                     // host, so [1] goes to Length-2. Whatever the application held there is
                     // overwritten.
                     byte[] in_crc_tmp_buf = BitConverter.GetBytes(crc16(in_databuf, 0,Convert.ToUInt32(in_databuf.Length - 2)));
                     in_databuf[in_databuf.Length - 2] = in_crc_tmp_buf[1];
                     in_databuf[in_databuf.Length - 1] = in_crc_tmp_buf[0];
                     
    
                       
                 }
                
                
                // The decoded image is written back as Intel HEX from address 0, using the same
                // checksum rule as the configuration records.
                if(in_databuf.Length % 16 == 0)
			    	{
					int count = in_databuf.Length /16;
		                        int write_sum1 = 0;
		
		                        for(int j=0;j<count;j++)
		                        {
		                            hex_write_tmp = ":10" + apphex_addr.ToString("X4") + "00";
		                            write_sum1 = 0;
		                            for (int i = 0; i < 16; i++)
		                            {
		                                write_sum1 += in_databuf[j * 16 + i];
		                                hex_write_tmp += in_databuf[j * 16 + i].ToString("X2");
		                            }
		                            byte[] b2 = BitConverter.GetBytes(apphex_addr);//int -> byte[2]
		                            write_sum1 += b2[0] + b2[1] + 16;
		                            write_sum1 = 0x100 - (write_sum1 % 256);
		                            write_sum1 &= (0x000000ff);
		                            hex_write_tmp += Convert.ToByte(write_sum1).ToString("X2");
		                            apphex_addr += 16;
		                            app_hex_sw.WriteLine(hex_write_tmp);
		                        }
		                        app_hex_sw.Write(end_lab);
		
		
		                        app_hex_sw.Close();
		                        fApp_HexOutPut.Close();
			    	}
 				else{

					        // For lengths that are not a multiple of 16, full records are followed
					        // by one record whose length field is the remainder, as in the
					        // configuration branch.
					        int write_sum1 = 0;
					        
					        int count = in_databuf.Length /16 + 1;
					        if (strReadDate != "" && strReadDate != null && strReadDate != string.Empty)
					        {
					            app_hex_sw.WriteLine(strReadDate);
					        }
					
					        for (int j = 0; j < count; j++)
					        {
					
					            if (j < (count-1))
					            {
                                    write_sum1 = 0;
					                hex_write_tmp = ":10" + apphex_addr.ToString("X4") + "00";
					                for (int i = 0; i < 16; i++)
					                {
					                    write_sum1 += in_databuf[j * 16 + i];
					                    hex_write_tmp += in_databuf[j * 16 + i].ToString("X2");
					                }
					                byte[] b2 = BitConverter.GetBytes(apphex_addr);//int -> byte[2]
					                write_sum1 += b2[0] + b2[1] + 16;
					                write_sum1 = 0x100 - (write_sum1 % 0x100);
					                write_sum1 = (write_sum1 & 0x000000ff);
					                hex_write_tmp += Convert.ToByte(write_sum1).ToString("X2");
					                apphex_addr += 16;
					
					            }
					            else
					            {
					                write_sum1 = 0;
					                hex_write_tmp = ":" + (in_databuf.Length % 16).ToString("X2") + apphex_addr.ToString("X4") + "00";
					                for (int i = 0; i < (in_databuf.Length % 16); i++)
					                {
					                    write_sum1 += in_databuf[j * 16 + i];
					                    hex_write_tmp += in_databuf[j * 16 + i].ToString("X2");
					                }
					                byte[] b2 = BitConverter.GetBytes(apphex_addr);//int -> byte[2]
					                write_sum1 += b2[0] + b2[1] + (in_databuf.Length % 16);
					                write_sum1 = 0x100 - (write_sum1 % 0x100);
					                write_sum1 = (write_sum1 & 0x000000ff);
					                hex_write_tmp += Convert.ToByte(write_sum1).ToString("X2");
					                j += (in_databuf.Length % 16);
					                apphex_addr += (in_databuf.Length % 16);
					
					            }
					            app_hex_sw.WriteLine(hex_write_tmp);
					        }
					        app_hex_sw.Write(end_lab);
					
					
					        app_hex_sw.Close();
					        fApp_HexOutPut.Close();
					        file.Close();
					      
					}

                    // The binary copy holds the decoded image, including the CRC16 when enabled,
                    // with no HEX framing.
                    write2File(app_path_Bin, in_databuf);
                
                return true;
    
            }
        }   

        
        /// <summary>
        /// CRC-16/MODBUS: start value 0xFFFF, reflected polynomial 0xA001, no final XOR. It covers
        /// length bytes starting at offset.
        /// </summary>
        private static ushort crc16(byte[] data, int offset, uint length)
        {
            ushort crc = 0xffff;
            for (int i = offset; i < length + offset; i++)
            {
                // Each byte is folded into the low end of the register and shifted out one bit at
                // a time, least significant bit first.
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if (Convert.ToBoolean(crc & 1))
                        crc = (ushort)((crc >> 1) ^ 0xa001);
                    else
                        crc >>= 1;
                }
            }

            return crc;
        }

        /// <summary>
        /// Reflected CRC with polynomial 0xEDB88320 and start value 0xFFFFFFFF, read from index 0.
        /// It returns the register without the final inversion, so its result is the bitwise
        /// complement of the common CRC-32 of the same bytes.
        /// </summary>
        private static uint crc32(byte[] data, uint length)
        {
            uint crc = 0xffffffff;

            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if((crc & 0x00000001) == 0x00000001)
                        crc = (uint)((crc >> 1) ^ 0xEDB88320);
                    else
                        crc >>= 1;
                }
            }

            return crc;
        }

        //写文件  
        private static void write2File(string filePathName, byte[] bytes)
        {
            // Replaces any existing file and writes the whole array. An empty array leaves an
            // empty file.
            if(File.Exists(filePathName))
            {
                File.Delete(filePathName);
            }
          FileStream f2 = new FileStream(filePathName, FileMode.Create);
          f2.Write(bytes, 0, bytes.Length);
          f2.Flush();
          f2.Close();
        }

        /// <summary>
        /// Writes src little-endian into dst[offset..offset+3]. dst must have 4 bytes of room from
        /// offset.
        /// </summary>
        private static void  memcpy(byte[] dst, uint src, int offset)
        {
            byte[] buff = BitConverter.GetBytes(src);
            for(int i=0; i<4; i++)
            {
                dst[offset + i] = buff[i];
            }
        }

        // crc32计算(填结果取反)
        private static uint CRC32(byte[] databuf, uint offset, uint length, uint init_val)
        {
            uint i, j;
            // Taking the start value as a parameter lets calls be chained. Passing the complement
            // of one result as init_val resumes the same register, so two calls equal one pass
            // over both buffers; Main uses this to run the main image after the configuration
            // bytes.
            uint crc_value = init_val;

            for(i=0; i<length; i++)
            {
                crc_value ^= databuf[i+offset];
                for(j=0; j<8; j++)
                {
                    // The register shifts right and XORs 0x1edc6f41, so results differ from the
                    // 0xEDB88320 routine in crc32.
                    if((crc_value & 0x00000001) != 0)
                        crc_value = (uint)((crc_value >> 1) ^ 0x1edc6f41);
                    else
                        crc_value >>= 1;
                }
            }

            // The final inversion is why Main complements a result before passing it back in as a
            // start value.
            return ~crc_value;
        }



        /// <summary>
        /// Static configuration values. ReadHexFile reads MAIN_CODE_LENGTH_H and MAIN_CODE_LENGTH_L
        /// as the image size in bytes and MAIN_CODE_CHECK_EN to enable the CRC16. Properties that
        /// were never set read as 0.
        /// </summary>
        public static class CHIP_CFG
        {
            public static Byte DFT_TEST_MODE_UNLOCK { get; set; }//2bit
            public static Byte SUPER_ERASE_MODE_LOCK { get; set; }//2bit
            public static Byte CP_MODE_LOCK { get; set; }//2bit
            public static Byte CODE_DIS_PROTECT { get; set; }
               
               
            public static Byte BOOTLOADER_DIS { get; set; }//2bit
            public static Byte BOOTLOADER_CRC_CHK { get; set; }//2bit
            public static Byte BOOTLOADER_ALL_FF_CRC_CHK { get; set; }//2bit
            public static Byte BOOTLOADER_BACKUP_DIS { get; set; }
               
            public static Byte UPDATE_NVR0_2_FROM_MAIN { get; set; }//2bit
            public static Byte NVR_WRITE_PER { get; set; }//2bit, 00,01:no remap, 10:160byte write_per, 11:304byte write per
            public static Byte MAIN_WRITE_PER_L { get; set; }//2bit
            public static Byte MAIN_WRITE_PER_H { get; set; }
               
            public static Byte MAIN_CODE_LENGTH_L { get; set; }// 2bit
            public static Byte MAIN_CODE_CHECK_EN { get; set; }
            public static Byte MAIN_CODE_LENGTH_H { get; set; }// remap address =  MAIN_CODE_LENGTH_H[12:8],MAIN_CODE_LENGTH_L[15:8]
            public static Byte SWD_MODE_EN { get; set; }// nouse
            
   
            public static Byte MCLR_DIS { get; set; }  // no use
            public static Byte SWD_PULLUP_OR_PULLDOWN { get; set; }
            public static Byte SWD_MAPPING { get; set; }
            public static Byte UART_MAPPING { get; set; }
               
               
            public static Byte FCONFIG1_VAL { get; set; }// nouse
            public static Byte FCONFIG2_VAL { get; set; }// nouse
            public static Byte FCONFIG3_VAL { get; set; }// nouse
            public static Byte FCONFIG4_VAL { get; set; }// nouse
                
            public static Byte FCONFIG5_VAL { get; set; }// nouse
            public static Byte FCONFIG6_VAL { get; set; }// nouse
                
            public static Byte CRC_VALUE_H { get; set; }
            public static Byte CRC_VALUE_L { get; set; }
        }

        /// <summary>
        /// Thin wrappers over the kernel32 profile functions for INI files, so they work only on
        /// Windows.
        /// </summary>
        public static class OperateIniFile
        {
            [DllImport("kernel32")]
            private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
            [DllImport("kernel32")]
            private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
            /// <summary>
            /// 读Ini文件
            /// </summary>

            public static string ReadIniData(string Section, string Key, string NoText, string iniFilePath)
            {
                // A missing file returns an empty string, not the NoText default. The default
                // applies only when the file exists but lacks the key.
                if (File.Exists(iniFilePath))
                {
                    // The buffer holds 1024 characters including the terminator, so longer values
                    // come back cut to 1023.
                    StringBuilder temp = new StringBuilder(1024);
                    GetPrivateProfileString(Section, Key, NoText, temp, 1024, iniFilePath);
                    return temp.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            /// <summary>
            /// 写Ini文件
            /// </summary>
            public static bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
            {
                // Only existing files are written; a missing file returns false rather than being
                // created. WritePrivateProfileString returns zero on failure, which maps to false.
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
        
        static void Main(string[] args)
        {
            Console.WriteLine("TELBENIA-Programmer Burn Script Tool Version：V1.0");
            TYPE_ENUM_PROGRAMMER_CHIP_TYPE in_chip_type = TYPE_ENUM_PROGRAMMER_CHIP_TYPE.PROGRAMMER_CHIP_TYPE_JS32L0XX;
        
            // Any argument count other than seven prints the usage lines and exits.
            if (args.Length != 7)
            {
                Console.WriteLine("参数1:芯片类型字符串");
                Console.WriteLine("参数2:id字符串:16进制字符串");
                Console.WriteLine("参数3:用户使用的nvr大小:16进制字符串");
                Console.WriteLine("参数4:芯片Pin脚数字符串(保留)");
                Console.WriteLine("参数5:Nvr bin文件字符串");
                Console.WriteLine("参数6:Main bin文件字符串");
                Console.WriteLine("参数7:输出的bin文件字符串");
                return;
            }
            
            
            
            // The length is checked here in characters and again later in UTF-8 bytes, because the
            // header reserves at most 10 bytes for the text plus one for the pin count.
            if (args[0].Length < 4 || args[0].Length > 10)
            {
                Console.WriteLine("参数芯片类型字符串长度错误");
                return;
            }
            
            string base_path = AppDomain.CurrentDomain.BaseDirectory + "\\";
            string combin_chip_type = args[0];
            string combin_chip_id_string = args[1]; 
            string combin_nvr_usr_size_string = args[2];
            // The pin count is parsed as decimal, so a non-numeric value throws FormatException
            // before any of the checks below.
            int combin_chip_pin_num = Convert.ToInt32(args[3]);
            
            // File names are joined to the executable's directory, so they are read relative to it
            // rather than to the working directory.
            string combin_nvr_bin_path = AppDomain.CurrentDomain.BaseDirectory + "\\" + args[4];
            string combin_main_bin_path = AppDomain.CurrentDomain.BaseDirectory + "\\" + args[5];
            string combin_out_bin_path = AppDomain.CurrentDomain.BaseDirectory + "\\" + args[6]; 
            
            // Chip ID and configuration size are parsed as hexadecimal: "1001" gives 0x1001 and
            // "100" gives 256 bytes.
            int combin_chip_id_int = Convert.ToInt32(combin_chip_id_string,16);//chip_id
            int combin_nvr_usr_size_int = Convert.ToInt32(combin_nvr_usr_size_string,16);
            
            
            // Only ID 0x1001 selects the JSH300X programmer type; the other IDs keep JS32L0XX.
            // Both TS32FX and JSH300X use 0x1001.
            if((int)TYPE_ENUM_CHIP_ID.CHIP_ID_JSH300X == combin_chip_id_int)
            {
                in_chip_type = TYPE_ENUM_PROGRAMMER_CHIP_TYPE.PROGRAMMER_CHIP_TYPE_JSH300X;

            }

            
            if(prt_out_en)
            {
                Console.WriteLine("combin_chip_type：{0:S}",combin_chip_type);
                Console.WriteLine("combin_chip_pin_num：{0:D}", combin_chip_pin_num);
                Console.WriteLine("combin_base_path：{0:S}",base_path);
                Console.WriteLine("combin_nvr_bin_path：{0:S}",combin_nvr_bin_path);
                Console.WriteLine("combin_main_bin_path：{0:S}",combin_main_bin_path);
                Console.WriteLine("combin_out_bin_path：{0:S}",combin_out_bin_path);
            }

            // The output must be gone before it is opened with FileMode.CreateNew below, which
            // throws if the file exists.
            if (File.Exists(combin_out_bin_path))
            {
                File.Delete(combin_out_bin_path);
            }
            
       
            // This checks only that the name contains ".bin" somewhere, not that it ends with it.
            if (!args[4].Contains(".bin"))
            {
                Console.WriteLine("参数5非bin文件");
                return;
            }
            if (!args[5].Contains(".bin"))
            {
                Console.WriteLine("参数6非bin文件");
                return;
            }
            if (File.Exists(combin_nvr_bin_path) == false)
            {
                Console.WriteLine("找不到参数5 bin文件");
                return;
            }
            if (File.Exists(combin_main_bin_path) == false)
            {
                Console.WriteLine("找不到参数6 bin文件");
                return;
            }
            // Keeps the pin count within one byte so that it fits its single header slot.
            if (combin_chip_pin_num <= 0 || combin_chip_pin_num > 0xff)
            {
                Console.WriteLine("芯片引脚错误");
                return;
            }

            System.IO.FileStream nvr_fs = new System.IO.FileStream(combin_nvr_bin_path, System.IO.FileMode.Open);

            // The configuration file must be exactly the declared size. This length is also what
            // goes into header bytes 14..15.
            if(combin_nvr_usr_size_int != nvr_fs.Length)
            {
                Console.WriteLine("参数5文件长度错误");
                return;
            }
            FileStream main_fs = new FileStream(combin_main_bin_path, FileMode.Open);
            System.IO.FileStream out_fs = new System.IO.FileStream(combin_out_bin_path, System.IO.FileMode.CreateNew);

            byte[] header = new byte[16];
            for (short i = 0; i < 16; i++)
            {
                header[i] = 0xFF;
            }
            // Header layout, 16 bytes: chip type text from byte 0, pin count right after it, chip
            // ID big-endian at 12..13, and configuration size big-endian at 14..15. Every other
            // byte stays 0xFF. For example, ID 0x2000 gives header[12]=0x20 and header[13]=0x00.
            header[12] = Convert.ToByte((combin_chip_id_int >> 8) & 0x00ff);
            header[13] = Convert.ToByte(combin_chip_id_int & 0x00ff);
            // The size field has only 16 bits, so the configuration length must stay below 0x10000
            // to be recorded in full.
            header[14] = Convert.ToByte((nvr_fs.Length >> 8) & 0x00ff);
            header[15] = Convert.ToByte(nvr_fs.Length & 0x00ff);
            byte[] chip_type_bytes = System.Text.Encoding.UTF8.GetBytes(combin_chip_type);
            int chip_type_len = chip_type_bytes.Length;
            if (chip_type_len > 10)
            {
                Console.WriteLine("参数1芯片类型长度大于10");
                return;
            }
            
            // The chip type covers bytes 0..len-1 and the pin count byte follows it. With a 4-byte
            // type such as "ABCD", the pin count sits at byte 4 and bytes 5..11 stay 0xFF.
            System.Array.Copy(chip_type_bytes, 0, header, 0, chip_type_len);
            header[chip_type_len] = Convert.ToByte(combin_chip_pin_num);
            // XOR with 0x9A turns the 0xFF fill into 0x65 and an ID byte of 0x20 into 0xBA.
            // Applying the same XOR again restores the plain header.
            for (short i = 0; i < 16; i++)
            {
                header[i] ^= 0x9a;
            }


            byte[] nvr_bytes = new byte[nvr_fs.Length];
            nvr_fs.Seek(0, SeekOrigin.Begin);
            // Both images are read whole into memory. The CRC steps below work on these copies,
            // not on the output file.
            nvr_fs.Read(nvr_bytes, 0, (int)nvr_fs.Length);

            byte[] main_bytes = new byte[main_fs.Length];
            main_fs.Seek(0, SeekOrigin.Begin);
            main_fs.Read(main_bytes, 0, (int)main_fs.Length);

            if(TYPE_ENUM_PROGRAMMER_CHIP_TYPE.PROGRAMMER_CHIP_TYPE_JSH300X == in_chip_type)
            {
                // For JSH300X, a value above 26 at byte 16 of the main image's last 64 bytes
                // replaces every configuration byte with 0xFF. This happens before writing and
                // before the CRC, so both see the 0xFF bytes. The main image must be at least 48
                // bytes for this index to exist.
                if (main_bytes[main_fs.Length - 64 + 16] > 26 )//HEX include jtage enable
                {
                    for (short i = 0; i < nvr_fs.Length; i++)//nvr0_3 is all_ff
                    {
                        nvr_bytes[i] = 0xff;
                    }
                }
                
            }

            // Output layout: header at 0, configuration bytes at 16, main bytes at 16 plus the
            // configuration length, with no padding.
            out_fs.Seek(0, System.IO.SeekOrigin.Begin);
            out_fs.Write(header,0,16);

            out_fs.Seek(16, System.IO.SeekOrigin.Begin);
            out_fs.Write(nvr_bytes,0,(int)nvr_fs.Length);     
            
            out_fs.Seek(16+nvr_fs.Length, System.IO.SeekOrigin.Begin);
            out_fs.Write(main_bytes, 0, (int)main_fs.Length);



            uint crc32_check = 0;

            // The configuration CRC always starts from 0xFFFFFFFF. The main-image CRCs below
            // continue it by passing its complement back as the start value.
            uint crc32_value = CRC32(nvr_bytes, 0, (uint)nvr_fs.Length, uint.MaxValue);
            if(TYPE_ENUM_PROGRAMMER_CHIP_TYPE.PROGRAMMER_CHIP_TYPE_JSH300X == in_chip_type)
            {
                // For JSH300X the last 32 bytes of the main image are left out, which keeps the
                // four stored CRC bytes out of their own checksum.
                crc32_value = CRC32(main_bytes, 0, (uint)main_fs.Length - 32, ~crc32_value);
                crc32_check = crc32_value;
                
                
                // Overwrites the last four bytes of the main section in the output file, not in
                // main_bytes. Example: CRC 0xAABBCCDD XOR 0x12345678 is 0xB88F9AA5, written low
                // byte first as A5 9A 8F B8. The printed value is the one before the XOR.
                out_fs.Seek(16 + nvr_fs.Length + main_fs.Length-4, System.IO.SeekOrigin.Begin);
                crc32_value = crc32_value ^ 0x12345678;
                byte[] crc_bytes = new byte[4];
                for(int i=0; i<4; i++) {
                    crc_bytes[i] = (byte)((crc32_value>>(i*8)) & 0x000000ff);
                }
                out_fs.Write(crc_bytes,0,4);
            // A CRC whose upper 16 bits are 0xEDCB is printed with a notice asking for the program
            // to be changed and rebuilt so that the value moves away from that pattern.
            if((crc32_check&0xffff0000) == 0xedcb0000)
                        {
                                   Console.WriteLine("crc_value(TELBENIA-Link)：{0:X8}（注意：该校验码冲突，请修改代码(如增加__nop();)重新编译，使其校验码高16位不为：EDCB）", crc32_check);
                        }
                        else
                        {
                                   Console.WriteLine("crc_value(TELBENIA-Link)：{0:X8}", crc32_check);
                        }
            }
            else if((int)TYPE_ENUM_CHIP_ID.CHIP_ID_JS32T031 == combin_chip_id_int)
            {
                           crc32_value = CRC32(main_bytes, 0, (uint)main_fs.Length, ~crc32_value);
                           crc32_check = crc32_value;
                           Console.WriteLine("crc_value(TELBENIA-Link)：{0:X8}", crc32_check);
            }
            else if((int)TYPE_ENUM_CHIP_ID.CHIP_ID_JS32T030 == combin_chip_id_int)
            {    
                           crc32_value = CRC32(main_bytes, 0, (uint)main_fs.Length, ~crc32_value);
                           crc32_check = crc32_value;
                           Console.WriteLine("crc_value(TELBENIA-Link)：{0:X8}", crc32_check);
            
            }
            // Closing out_fs flushes the merged file; the success line is printed only after all
            // three streams are closed.
            out_fs.Close();
            main_fs.Close();
            nvr_fs.Close();
            Console.WriteLine("File merge succeeded");
        }
    }
}

/*
 * Holds 137 UTF-8 strings packed end to end in one byte array. The array is stored masked, and the
 * static constructor unmasks it in place once. Each GetStringN accessor decodes its own byte range
 * through Load on first use and keeps the result in CachedStrings, so later calls return the same
 * string object. Every accessor passes Load a fixed index, byte offset and byte length, so the
 * array contents, the offsets and the cache size must change together.
 */
using Microsoft.AspNetCore.Mvc;
using MagHubShared;

namespace StringStore {
  [System.Runtime.InteropServices.StructLayout
      (System.Runtime.InteropServices.LayoutKind.Auto,
      CharSet=System.Runtime.InteropServices.CharSet.Auto)]
  internal class StringTable {
    /// <summary>
    /// Holds masked bytes only until the static constructor finishes. From then on it holds the
    /// plain UTF-8 bytes that Load slices, and nothing in this class writes to it again.
    /// </summary>
    internal static byte[] EncodedBytes;
    /// <summary>
    /// One slot per accessor, indexes 0 to 136. A null slot means that string hasn't been decoded
    /// yet.
    /// </summary>
    internal static string[] CachedStrings;
    
      /// <summary>
      /// Decodes length bytes starting at offset and stores the result at index. Two threads
      /// reaching the same null slot together both decode and store equal strings, and the later
      /// write replaces the earlier one.
      /// </summary>
      private static string Load( int index, int offset, int length ) {
          // Offset and length count bytes, not characters. A character that UTF-8 encodes in
          // several bytes makes the returned string shorter than length.
          string value = System.Text.Encoding.UTF8.GetString( EncodedBytes, offset, length );
          // Caching before returning lets the ?? in each accessor skip Load on every later call.
          CachedStrings[index] = value;
          return value;
      }
      
    /// <summary>
    /// Reads bytes 0 to 8, and the next entry starts at 0 + 9 = 9. Each accessor's offset is the
    /// previous offset plus the previous length, so the ranges tile the array with no gap or
    /// overlap. The accessors are public, but because the class is internal they are reachable only
    /// inside its assembly.
    /// </summary>
    public static string GetString0(){ return CachedStrings[0] ?? Load( 0,0,9 ); }  
    
    /// <summary>
    /// Reads bytes 9 to 14; GetString2 begins at 9 + 6 = 15. The first argument must equal the
    /// method's own number, or this call would fill another accessor's cache slot.
    /// </summary>
    public static string GetString1(){ return CachedStrings[1] ?? Load( 1,9,6 ); }  
        
    /// <summary>
    /// Reads bytes 15 to 47; 15 + 33 = 48 is where GetString3 starts.
    /// </summary>
    public static string GetString2(){ return CachedStrings[2] ?? Load( 2,15,33 ); }  
    
    /// <summary>
    /// Reads bytes 48 to 70, ending where GetString4 starts at 71.
    /// </summary>
    public static string GetString3(){ return CachedStrings[3] ?? Load( 3,48,23 ); }  
    
    /// <summary>
    /// Reads bytes 71 to 107; 71 + 37 = 108 is shared by the next two accessors.
    /// </summary>
    public static string GetString4(){ return CachedStrings[4] ?? Load( 4,71,37 ); }  
    
    /// <summary>
    /// A zero length at offset 108 yields an empty string. It is cached like any other result, and
    /// since it isn't null the ?? skips Load afterwards.
    /// </summary>
    public static string GetString5(){ return CachedStrings[5] ?? Load( 5,108,0 ); }  
    
    /// <summary>
    /// Starts at 108, the same offset as the zero-length entry before it, because that entry used
    /// no bytes.
    /// </summary>
    public static string GetString6(){ return CachedStrings[6] ?? Load( 6,108,11 ); }  
    
    /// <summary>
    /// Three bytes, 119 to 121. They may hold one to three characters, depending on how UTF-8 split
    /// them.
    /// </summary>
    public static string GetString7(){ return CachedStrings[7] ?? Load( 7,119,3 ); }  
    
    /// <summary>
    /// Reads bytes 122 to 132; GetString9 follows at 133.
    /// </summary>
    public static string GetString8(){ return CachedStrings[8] ?? Load( 8,122,11 ); }  
    
    public static string GetString9(){ return CachedStrings[9] ?? Load( 9,133,16 ); }  
    
    /// <summary>
    /// Reads bytes 149 to 172; 149 + 24 = 173 starts GetString11.
    /// </summary>
    public static string GetString10(){ return CachedStrings[10] ?? Load( 10,149,24 ); }  
    
    public static string GetString11(){ return CachedStrings[11] ?? Load( 11,173,25 ); }  
   
    public static string GetString12(){ return CachedStrings[12] ?? Load( 12,198,7 ); }  
    
    public static string GetString13(){ return CachedStrings[13] ?? Load( 13,205,27 ); }  
   
    /// <summary>
    /// Reads bytes 232 to 239, still below index 256. The constructor unmasked them using their
    /// full index values.
    /// </summary>
    public static string GetString14(){ return CachedStrings[14] ?? Load( 14,232,8 ); }  
    
    public static string GetString15(){ return CachedStrings[15] ?? Load( 15,240,4 ); }  
  
    /// <summary>
    /// Reads bytes 244 to 248; GetString17 follows at 249.
    /// </summary>
    public static string GetString16(){ return CachedStrings[16] ?? Load( 16,244,5 ); }  
    
    /// <summary>
    /// Bytes 249 to 264 straddle index 256. The constructor unmasked 249 to 255 with index values
    /// 249 to 255, but 256 to 264 with 0 to 8, because only the low eight bits of the index survive
    /// the byte cast.
    /// </summary>
    public static string GetString17(){ return CachedStrings[17] ?? Load( 17,249,16 ); }  
     
    public static string GetString18(){ return CachedStrings[18] ?? Load( 18,265,17 ); }  
    
    /// <summary>
    /// Reads bytes 282 to 298; 282 + 17 = 299 starts GetString20.
    /// </summary>
    public static string GetString19(){ return CachedStrings[19] ?? Load( 19,282,17 ); }  
    
    public static string GetString20(){ return CachedStrings[20] ?? Load( 20,299,18 ); }  
   
    public static string GetString21(){ return CachedStrings[21] ?? Load( 21,317,16 ); }  
    
    public static string GetString22(){ return CachedStrings[22] ?? Load( 22,333,22 ); }  
    
    public static string GetString23(){ return CachedStrings[23] ?? Load( 23,355,27 ); }  
  
    /// <summary>
    /// GetString24 and GetString25 each take 8 bytes, 382 to 389 and 390 to 397.
    /// </summary>
    public static string GetString24(){ return CachedStrings[24] ?? Load( 24,382,8 ); }  
    
    public static string GetString25(){ return CachedStrings[25] ?? Load( 25,390,8 ); }  
    
    public static string GetString26(){ return CachedStrings[26] ?? Load( 26,398,27 ); }  
    
    /// <summary>
    /// Four bytes, 425 to 428; GetString28 starts at 429.
    /// </summary>
    public static string GetString27(){ return CachedStrings[27] ?? Load( 27,425,4 ); }  
   
    public static string GetString28(){ return CachedStrings[28] ?? Load( 28,429,37 ); }  
    
    public static string GetString29(){ return CachedStrings[29] ?? Load( 29,466,26 ); }  
    
    public static string GetString30(){ return CachedStrings[30] ?? Load( 30,492,18 ); }  
    
    /// <summary>
    /// Bytes 510 to 524 cross index 512. Byte 512 was unmasked with index value 0, the same as byte
    /// 0.
    /// </summary>
    public static string GetString31(){ return CachedStrings[31] ?? Load( 31,510,15 ); }  
   
    public static string GetString32(){ return CachedStrings[32] ?? Load( 32,525,12 ); }  
    
    public static string GetString33(){ return CachedStrings[33] ?? Load( 33,537,11 ); }  
  
    public static string GetString34(){ return CachedStrings[34] ?? Load( 34,548,14 ); }  
    
    public static string GetString35(){ return CachedStrings[35] ?? Load( 35,562,12 ); }  
    
    public static string GetString36(){ return CachedStrings[36] ?? Load( 36,574,18 ); }  
    
    public static string GetString37(){ return CachedStrings[37] ?? Load( 37,592,14 ); }  
   
    /// <summary>
    /// Reads bytes 606 to 616; 606 + 11 = 617 starts GetString39.
    /// </summary>
    public static string GetString38(){ return CachedStrings[38] ?? Load( 38,606,11 ); }  
    
    public static string GetString39(){ return CachedStrings[39] ?? Load( 39,617,7 ); }  
    
    public static string GetString40(){ return CachedStrings[40] ?? Load( 40,624,25 ); }  
    
    public static string GetString41(){ return CachedStrings[41] ?? Load( 41,649,10 ); }  
  
    public static string GetString42(){ return CachedStrings[42] ?? Load( 42,659,10 ); }  
    
    /// <summary>
    /// Three bytes, 669 to 671; GetString44 begins at 672.
    /// </summary>
    public static string GetString43(){ return CachedStrings[43] ?? Load( 43,669,3 ); }  
    
    public static string GetString44(){ return CachedStrings[44] ?? Load( 44,672,20 ); }  
    
    public static string GetString45(){ return CachedStrings[45] ?? Load( 45,692,12 ); }  
   
    /// <summary>
    /// At 50 bytes, 704 to 753, this is one of the longer entries. It ends just before GetString47
    /// at 754.
    /// </summary>
    public static string GetString46(){ return CachedStrings[46] ?? Load( 46,704,50 ); }  
   
    public static string GetString47(){ return CachedStrings[47] ?? Load( 47,754,9 ); }  
    
    /// <summary>
    /// Bytes 763 to 781 cross index 768, which is 3 × 256, so byte 768 shares its mask with byte 0.
    /// </summary>
    public static string GetString48(){ return CachedStrings[48] ?? Load( 48,763,19 ); }  
    
    public static string GetString49(){ return CachedStrings[49] ?? Load( 49,782,22 ); }  
   
    public static string GetString50(){ return CachedStrings[50] ?? Load( 50,804,18 ); }  
    
    public static string GetString51(){ return CachedStrings[51] ?? Load( 51,822,10 ); }  
  
    public static string GetString52(){ return CachedStrings[52] ?? Load( 52,832,15 ); }  
    
    public static string GetString53(){ return CachedStrings[53] ?? Load( 53,847,11 ); }  
    
    /// <summary>
    /// Two bytes, 858 and 859. They decode to one character or two, depending on the UTF-8
    /// encoding.
    /// </summary>
    public static string GetString54(){ return CachedStrings[54] ?? Load( 54,858,2 ); }  
    
    public static string GetString55(){ return CachedStrings[55] ?? Load( 55,860,28 ); }  
 
    /// <summary>
    /// Reads bytes 888 to 891; 888 + 4 = 892 starts the 40-byte GetString57.
    /// </summary>
    public static string GetString56(){ return CachedStrings[56] ?? Load( 56,888,4 ); }  
    
    /// <summary>
    /// Reads bytes 892 to 931; GetString58 follows at 932.
    /// </summary>
    public static string GetString57(){ return CachedStrings[57] ?? Load( 57,892,40 ); }  
   
    public static string GetString58(){ return CachedStrings[58] ?? Load( 58,932,20 ); }  
   
    public static string GetString59(){ return CachedStrings[59] ?? Load( 59,952,15 ); }  
  
    public static string GetString60(){ return CachedStrings[60] ?? Load( 60,967,19 ); }  
   
    public static string GetString61(){ return CachedStrings[61] ?? Load( 61,986,13 ); }  
    
    /// <summary>
    /// Bytes 999 to 1024. Byte 999 was unmasked with index value 231, and the last byte, at 1024,
    /// with index value 0.
    /// </summary>
    public static string GetString62(){ return CachedStrings[62] ?? Load( 62,999,26 ); }  
   
    /// <summary>
    /// Reads bytes 1025 to 1045. Its first byte shares the mask of byte 1, since 1025 mod 256 = 1.
    /// </summary>
    public static string GetString63(){ return CachedStrings[63] ?? Load( 63,1025,21 ); }  
    
    public static string GetString64(){ return CachedStrings[64] ?? Load( 64,1046,19 ); }  
    
    public static string GetString65(){ return CachedStrings[65] ?? Load( 65,1065,18 ); }  
   
    public static string GetString66(){ return CachedStrings[66] ?? Load( 66,1083,15 ); }   
    
    public static string GetString67(){ return CachedStrings[67] ?? Load( 67,1098,8 ); }   
    
    public static string GetString68(){ return CachedStrings[68] ?? Load( 68,1106,22 ); }   
    
    public static string GetString69(){ return CachedStrings[69] ?? Load( 69,1128,5 ); }   
    
    /// <summary>
    /// Two bytes, 1133 and 1134; GetString71 starts at 1135.
    /// </summary>
    public static string GetString70(){ return CachedStrings[70] ?? Load( 70,1133,2 ); }   
    
    public static string GetString71(){ return CachedStrings[71] ?? Load( 71,1135,11 ); }   
    
    public static string GetString72(){ return CachedStrings[72] ?? Load( 72,1146,24 ); }   
    
    public static string GetString73(){ return CachedStrings[73] ?? Load( 73,1170,19 ); }   
    
    public static string GetString74(){ return CachedStrings[74] ?? Load( 74,1189,17 ); }   
    
    public static string GetString75(){ return CachedStrings[75] ?? Load( 75,1206,5 ); }   
    
    public static string GetString76(){ return CachedStrings[76] ?? Load( 76,1211,15 ); }   
   
    /// <summary>
    /// Reads bytes 1226 to 1261, 36 bytes; 1226 + 36 = 1262 starts GetString78.
    /// </summary>
    public static string GetString77(){ return CachedStrings[77] ?? Load( 77,1226,36 ); }   
    
    /// <summary>
    /// Bytes 1262 to 1282 cross index 1280, so bytes 1280 to 1282 use the same mask as bytes 0 to
    /// 2.
    /// </summary>
    public static string GetString78(){ return CachedStrings[78] ?? Load( 78,1262,21 ); }   
    
    public static string GetString79(){ return CachedStrings[79] ?? Load( 79,1283,44 ); }   
    
    public static string GetString80(){ return CachedStrings[80] ?? Load( 80,1327,33 ); }   
    
    public static string GetString81(){ return CachedStrings[81] ?? Load( 81,1360,23 ); }   
    
    /// <summary>
    /// A single byte at 1383. It decodes to at most one character.
    /// </summary>
    public static string GetString82(){ return CachedStrings[82] ?? Load( 82,1383,1 ); }   
    
    public static string GetString83(){ return CachedStrings[83] ?? Load( 83,1384,8 ); }   
    
    public static string GetString84(){ return CachedStrings[84] ?? Load( 84,1392,7 ); }   
    
    /// <summary>
    /// One of the longer entries: 65 bytes from 1399 to 1463.
    /// </summary>
    public static string GetString85(){ return CachedStrings[85] ?? Load( 85,1399,65 ); }   
    
    public static string GetString86(){ return CachedStrings[86] ?? Load( 86,1464,44 ); }   
    
    /// <summary>
    /// Bytes 1508 to 1560 cross index 1536, the sixth multiple of 256.
    /// </summary>
    public static string GetString87(){ return CachedStrings[87] ?? Load( 87,1508,53 ); }   
    
    public static string GetString88(){ return CachedStrings[88] ?? Load( 88,1561,42 ); }   
    
    public static string GetString89(){ return CachedStrings[89] ?? Load( 89,1603,15 ); }   
    
    public static string GetString90(){ return CachedStrings[90] ?? Load( 90,1618,4 ); }   
    
    public static string GetString91(){ return CachedStrings[91] ?? Load( 91,1622,17 ); }   
    
    public static string GetString92(){ return CachedStrings[92] ?? Load( 92,1639,17 ); }   
    
    public static string GetString93(){ return CachedStrings[93] ?? Load( 93,1656,33 ); }   
    
    public static string GetString94(){ return CachedStrings[94] ?? Load( 94,1689,4 ); }   
    
    /// <summary>
    /// One byte at 1693, between GetString94 ending at 1692 and GetString96 starting at 1694.
    /// </summary>
    public static string GetString95(){ return CachedStrings[95] ?? Load( 95,1693,1 ); }   
    
    public static string GetString96(){ return CachedStrings[96] ?? Load( 96,1694,18 ); }   
    
    /// <summary>
    /// Reads bytes 1712 to 1766, 55 bytes; 1712 + 55 = 1767 starts GetString98.
    /// </summary>
    public static string GetString97(){ return CachedStrings[97] ?? Load( 97,1712,55 ); }   
    
    /// <summary>
    /// Bytes 1767 to 1796 cross index 1792, so byte 1792 shares the mask of byte 0.
    /// </summary>
    public static string GetString98(){ return CachedStrings[98] ?? Load( 98,1767,30 ); }   
    
    public static string GetString99(){ return CachedStrings[99] ?? Load( 99,1797,7 ); }   
    
    public static string GetString100(){ return CachedStrings[100] ?? Load( 100,1804,5 ); }   
    
    public static string GetString101(){ return CachedStrings[101] ?? Load( 101,1809,18 ); }   
    
    public static string GetString102(){ return CachedStrings[102] ?? Load( 102,1827,8 ); }   
    
    public static string GetString103(){ return CachedStrings[103] ?? Load( 103,1835,6 ); }   
    
    /// <summary>
    /// Reads bytes 1841 to 1849; GetString105 follows at 1850.
    /// </summary>
    public static string GetString104(){ return CachedStrings[104] ?? Load( 104,1841,9 ); }   
    
    public static string GetString105(){ return CachedStrings[105] ?? Load( 105,1850,13 ); }   
    
    public static string GetString106(){ return CachedStrings[106] ?? Load( 106,1863,10 ); }   
    
    public static string GetString107(){ return CachedStrings[107] ?? Load( 107,1873,15 ); }   
    
    public static string GetString108(){ return CachedStrings[108] ?? Load( 108,1888,22 ); }   
    
    public static string GetString109(){ return CachedStrings[109] ?? Load( 109,1910,21 ); }   
    
    public static string GetString110(){ return CachedStrings[110] ?? Load( 110,1931,9 ); }   
    
    public static string GetString111(){ return CachedStrings[111] ?? Load( 111,1940,16 ); }   
    
    public static string GetString112(){ return CachedStrings[112] ?? Load( 112,1956,44 ); }   
    
    public static string GetString113(){ return CachedStrings[113] ?? Load( 113,2000,9 ); }   
    
    /// <summary>
    /// Bytes 2009 to 2042 cross index 2048. The unmasking index values run 217 to 255, then start
    /// again at 0.
    /// </summary>
    public static string GetString114(){ return CachedStrings[114] ?? Load( 114,2009,34 ); }   
    
    public static string GetString115(){ return CachedStrings[115] ?? Load( 115,2043,11 ); }   
    
    /// <summary>
    /// Two bytes, 2054 and 2055; GetString117 follows at 2056.
    /// </summary>
    public static string GetString116(){ return CachedStrings[116] ?? Load( 116,2054,2 ); }   
    
    /// <summary>
    /// Reads bytes 2056 to 2075; 2056 mod 256 = 8, so these bytes were unmasked with index values 8
    /// to 27.
    /// </summary>
    public static string GetString117(){ return CachedStrings[117] ?? Load( 117,2056,20 ); }   
    
    public static string GetString118(){ return CachedStrings[118] ?? Load( 118,2076,9 ); }   
    
    public static string GetString119(){ return CachedStrings[119] ?? Load( 119,2085,11 ); }   
    
    public static string GetString120(){ return CachedStrings[120] ?? Load( 120,2096,5 ); }   
    
    public static string GetString121(){ return CachedStrings[121] ?? Load( 121,2101,21 ); }   
    
    /// <summary>
    /// The longest range, 81 bytes from 2122 to 2202. Since 2122 mod 256 = 74, the constructor
    /// unmasked these bytes with index values 74 through 154.
    /// </summary>
    public static string GetString122(){ return CachedStrings[122] ?? Load( 122,2122,81 ); }   
    
    public static string GetString123(){ return CachedStrings[123] ?? Load( 123,2203,34 ); }   
    
    public static string GetString124(){ return CachedStrings[124] ?? Load( 124,2237,17 ); }   
    
    public static string GetString125(){ return CachedStrings[125] ?? Load( 125,2254,16 ); }   
    
    /// <summary>
    /// Bytes 2270 to 2313 cross index 2304, so the index values wrap from 255 back to 0 in the
    /// middle of this string.
    /// </summary>
    public static string GetString126(){ return CachedStrings[126] ?? Load( 126,2270,44 ); }   
    
    public static string GetString127(){ return CachedStrings[127] ?? Load( 127,2314,33 ); }   
    
    public static string GetString128(){ return CachedStrings[128] ?? Load( 128,2347,20 ); }   
    
    public static string GetString129(){ return CachedStrings[129] ?? Load( 129,2367,14 ); }   
    
    public static string GetString130(){ return CachedStrings[130] ?? Load( 130,2381,4 ); }   
    
    public static string GetString131(){ return CachedStrings[131] ?? Load( 131,2385,5 ); }   
    
    /// <summary>
    /// A single byte at 2390, between GetString131 ending at 2389 and GetString133 starting at
    /// 2391.
    /// </summary>
    public static string GetString132(){ return CachedStrings[132] ?? Load( 132,2390,1 ); }   
    
    public static string GetString133(){ return CachedStrings[133] ?? Load( 133,2391,15 ); }   
    
    public static string GetString134(){ return CachedStrings[134] ?? Load( 134,2406,13 ); }   
    
    /// <summary>
    /// Two bytes, 2419 and 2420; the last accessor begins at 2421.
    /// </summary>
    public static string GetString135(){ return CachedStrings[135] ?? Load( 135,2419,2 ); }   
    
    /// <summary>
    /// The final range, bytes 2421 to 2424. The accessors read 2421 + 4 = 2425 bytes in all, so a
    /// new entry would use index 137 and offset 2425, with CachedStrings grown to match.
    /// </summary>
    public static string GetString136(){ return CachedStrings[136] ?? Load( 136,2421,4 ); }
    
    
    /// <summary>
    /// Runs once, before the first access to any static member of the class, so every GetStringN
    /// call sees unmasked bytes.
    /// </summary>
    static StringTable() {
        // 137 slots, one for each of GetString0 through GetString136. A new accessor needs this
        // size raised, or its Load call throws IndexOutOfRangeException.
        CachedStrings = new string [137] ;
        // Stored masked. The loop below turns each element back into its UTF-8 byte before any
        // accessor can read it.
        EncodedBytes = new byte [] { 
            198,194,222,204,221,199,205,223,199,205
            ,207,192,211,211,204,213,211,213,223,201
            ,210,208,200,201,215,193,239,198,211,213
            ,235,221,254,255,248,250,209,236,233,255
            ,246,234,230,232,229,230,240,224,234,242
            ,246,254,238,243,243,233,230,246,226,188
            ,229,242,248,243,199,152,129,142,128,138
            ,136,164,140,144,133,130,147,149,129,197
            ,138,148,138,141,222,156,157,147,213,135
            ,208,156,151,131,151,157,234,184,173,170
            ,187,189,169,237,178,172,178,181,150,174
            ,170,162,138,183,183,173,170,186,174,142
            ,150,150,156,180,162,164,145,187,73,89
            ,81,89,90,124,73,65,68,107,79,82
            ,82,66,64,114,95,89,127,108,119,108
            ,89,81,84,123,95,66,66,82,80,98
            ,111,105,79,92,71,33,123,122,117,113
            ,111,110,114,84,103,119,127,126,118,75
            ,123,108,115,104,96,112,117,98,56,69
            ,113,102,5,30,26,10,11,28,27,26
            ,21,17,15,14,18,55,45,43,61,43
            ,52,54,42,43,57,47,45,36,53,51
            ,41,59,59,54,11,7,23,15,7,3
            ,9,30,16,44,47,53,19,52,33,55
            ,8,52,55,45,57,42,57,46,38,7
            ,49,35,49,50,32,24,203,197,201,206
            ,203,194,201,195,214,240,213,204,203,198
            ,214,220,247,218,214,216,217,218,209,216
            ,220,199,227,212,197,196,221,218,228,198
            ,233,231,239,232,233,224,231,237,244,210
            ,227,243,240,236,244,252,235,212,255,241
            ,253,250,247,254,245,255,226,214,248,240
            ,152,159,155,164,143,129,141,138,135,142
            ,133,143,146,164,136,138,143,159,187,150
            ,144,145,153,158,134,190,145,159,151,144
            ,145,152,175,165,188,230,224,184,169,161
            ,174,238,171,175,169,176,170,234,187,184
            ,181,188,243,188,180,188,190,191,181,191
            ,177,178,188,161,94,91,91,19,1,0
            ,96,66,65,66,84,72,73,73,118,64
            ,75,78,93,74,74,31,78,88,86,90
            ,66,84,85,67,81,81,42,127,103,41
            ,70,91,88,93,81,80,85,76,43,73
            ,107,37,124,126,125,125,124,126,127,118
            ,50,122,126,49,101,114,120,115,74,3
            ,7,26,26,10,8,77,16,10,7,9
            ,18,71,10,10,13,85,59,21,17,10
            ,24,62,29,29,30,20,21,3,53,22
            ,41,36,61,39,58,26,60,41,35,55
            ,37,37,21,50,41,40,59,41,33,21
            ,55,44,40,30,58,50,62,54,51,51
            ,7,48,222,223,193,199,201,220,239,197
            ,195,205,199,196,194,243,214,204,219,215
            ,237,201,218,222,200,216,214,251,223,194
            ,194,226,196,209,235,255,237,237,205,224
            ,225,224,231,237,244,194,238,230,234,226
            ,255,255,202,246,235,235,249,222,250,242
            ,254,246,243,243,199,224,135,134,137,155
            ,151,167,131,158,150,182,144,133,135,147
            ,129,129,169,142,149,148,159,141,133,190
            ,154,146,158,150,147,147,161,134,175,185
            ,157,185,170,174,184,168,166,148,169,178
            ,162,168,169,232,141,178,171,189,177,178
            ,136,184,161,167,128,163,185,176,166,176
            ,89,88,125,89,74,78,88,72,70,96
            ,79,77,74,66,71,81,85,73,24,25
            ,80,80,72,29,84,92,69,95,82,104
            ,92,106,42,98,123,103,41,123,44,108
            ,34,117,97,109,111,99,36,109,117,104
            ,108,55,78,126,127,118,119,103,68,104
            ,102,114,93,81,57,14,26,31,11,29
            ,63,8,22,23,9,15,1,20,74,38
            ,22,20,13,29,45,26,14,11,23,1
            ,35,20,2,3,29,27,45,56,102,0
            ,61,2,45,42,44,38,52,46,5,43
            ,45,32,52,47,17,42,19,62,59,51
            ,55,39,63,38,33,32,122,37,195,197
            ,207,217,194,192,216,217,199,209,142,194
            ,201,202,149,139,139,149,137,151,143,159
            ,255,209,221,198,212,215,218,214,198,208
            ,170,207,198,218,182,161,180,163,186,173
            ,184,161,193,232,235,226,246,254,184,221
            ,208,204,251,242,253,244,252,244,184,244
            ,251,248,157,156,159,199,158,134,130,138
            ,143,130,142,207,133,136,137,137,147,141
            ,157,138,150,158,142,152,155,151,156,130
            ,191,153,130,148,166,162,172,233,162,166
            ,186,168,177,171,161,179,163,231,173,161
            ,191,181,172,176,184,182,185,175,166,161
            ,165,180,190,163,160,165,16,4,7,94
            ,89,88,2,90,17,13,79,83,65,8
            ,22,21,10,10,23,97,115,115,111,94
            ,90,86,93,80,21,85,91,90,102,110
            ,105,103,71,107,105,99,118,106,116,120
            ,40,70,116,117,118,114,123,120,106,118
            ,115,115,98,126,100,60,102,103,57,98
            ,15,9,69,8,27,27,4,66,14,12
            ,7,8,8,88,1,29,10,18,10,28
            ,26,66,8,15,7,22,21,9,6,30
            ,6,16,46,102,60,59,39,46,32,26
            ,39,33,96,50,35,53,50,32,40,123
            ,57,53,44,58,61,57,43,115,34,36
            ,56,57,61,59,205,227,199,218,218,198
            ,194,202,130,198,206,215,207,213,203,203
            ,215,222,214,205,132,159,255,210,220,199
            ,213,223,194,151,198,218,229,255,168,249
            ,239,251,228,183,162,205,239,246,166,235
            ,237,246,238,254,246,240,240,248,188,242
            ,252,169,176,230,243,245,185,229,143,153
            ,133,128,157,156,133,130,140,144,207,140
            ,135,142,138,173,143,153,177,151,136,158
            ,144,148,150,211,156,158,145,158,154,213
            ,171,191,188,172,163,191,184,227,151,176
            ,165,179,230,235,228,229,182,180,191,190
            ,187,187,252,180,188,253,133,162,179,165
            ,244,180,73,72,71,92,64,91,12,65
            ,77,64,75,68,66,7,75,80,78,21
            ,121,90,93,80,73,83,70,19,92,94
            ,85,92,81,81,42,100,125,125,32,65
            ,99,45,119,112,101,115,38,116,116,96
            ,121,114,126,112,123,123,91,104,119,96
            ,100,93,127,97,113,70,2,10,26,12
            ,78,40,25,8,17,23,53,18,3,21
            ,68,11,21,15,88,31,17,10,18,25
            ,92,83,60,30,17,24,1,1,102,107
            ,36,38,41,111,46,44,33,40,96,40
            ,40,105,105,104,122,46,54,55,63,50
            ,57,57,114,32,37,60,59,54,38,44
            ,138,134,133,224,192,217,205,193,203,199
            ,128,213,199,213,195,192,206,155,241,221
            ,158,151,210,216,215,215,195,145,233,223
            ,235,149,226,228,251,253,174,252,252,232
            ,225,234,230,232,227,227,173,204,244,237
            ,249,245,247,251,188,245,253,224,228,177
            ,223,211,180,244,153,203,152,136,156,155
            ,204,130,132,195,148,128,148,128,129,145
            ,218,149,151,141,222,153,147,136,156,151
            ,208,151,153,133,212,134,175,184,187,160
            ,161,161,236,237,145,182,173,172,167,181
            ,189,229,142,186,170,190,187,171,252,158
            ,190,188,165,181,149,184,186,187,79,72
            ,92,9,90,93,77,78,71,80,0,69
            ,73,7,74,74,78,27,91,76,76,77
            ,89,83,70,95,73,17,69,66,68,69
            ,101,121,124,41,72,102,98,108,110,35
            ,72,110,118,39,75,107,118,98,56,116
            ,113,123,121,60,66,97,127,114,115,100
            ,103,53,9,4,29,5,10,79,2,2
            ,22,67,3,14,11,23,8,0,14,30
            ,88,31,17,13,92,28,30,31,80,5
            ,23,5,19,16,62,56,102,105,13,46
            ,34,109,45,45,44,56,102,52,33,49
            ,122,51,55,42,42,127,42,60,62,38
            ,53,34,118,56,58,117,194,196,219,221
            ,130,143,222,200,193,198,201,215,195,195
            ,132,214,207,214,213,216,204,198,156,244
            ,246,254,197,194,194,151,199,197,239,232
            ,225,239,247,175,228,226,241,247,160,246
            ,238,226,234,165,255,255,241,237,247,241
            ,251,189,250,252,227,229,182,225,245,249
            ,159,142,155,160,128,153,141,129,139,135
            ,192,169,137,148,144,197,179,191,182,152
            ,147,154,191,146,135,159,148,159,209,131
            ,212,135,175,184,167,165,184,170,236,237
            ,182,172,224,160,168,231,141,149,250,186
            ,188,189,172,186,175,174,151,161,162,190
            ,164,247,183,167,79,74,92,64,64,72
            ,12,78,77,79,76,68,69,83,75,87
            ,26,76,81,77,86,31,117,121,18,108
            ,88,110,7,6,119,90,102,103,109,106
            ,122,96,126,45,117,106,116,105,38,78
            ,64,37,114,111,108,105,109,37,51,50
            ,101,100,103,63,102,126,122,114,7,10
            ,6,71,13,0,1,66,3,0,3,14
            ,19,9,16,74,29,30,12,24,25,26
            ,18,9,93,76,19,30,24,17,29,18
            ,6,34,38,34,7,11,113,14,45,54
            ,44,37,40,96,48,101,40,62,59,54
            ,57,49,53,39,55,115,51,62,59,58
            ,53,59,206,139,211,153,211,251,205,223
            ,197,198,212,210,229,200,209,203,206,242
            ,203,247,203,211,208,242,192,228,216,216
            ,194,210,231,197,235,232,237,220,224,230
            ,253,248,231,202,196,201,233,244,240,204
            ,222,200,253,234,237,246,243,243,219,215
            ,213,233,247,250,228,249,143,191,137,155
            ,137,138,152,190,135,143,134,169,137,148
            ,144,128,158,178,150,143,159,147,149,153
            ,210,155,159,130,130,215,189,177,131,165
            ,190,168,162,166,168,237,174,170,182,164
            ,181,175,165,183,191,251,180,176,176,180
            ,159,178,190,191,181,178,162,184,166,245
            ,93,66,92,65,14,120,73,79,107,103
            ,0,84,72,67,65,67,83,85,93,93
            ,106,87,89,29,65,70,93,92,87,69
            ,77,24,99,111,40,46,41,47,104,98
            ,103,112,32,111,105,115,36,96,98,114
            ,107,109,48,63,72,117,119,51,118,120
            ,122,114,52,98,11,24,72,7,1,27
            ,76,4,15,19,15,19,18,2,0,75
            ,1,75,5,38,22,32,7,76,15,48
            ,31,28,27,18,26,1,106,37,45,44
            ,42,60,108,57,45,99,40,32,48,34
            ,100,12,30,123,44,54,126,42,44,57
            ,51,39,53,2,62,54,38,48,138,199
            ,193,199,197,143,192,197,235,205,214,192
            ,202,206,192,133,201,222,203,202,215,208
            ,210,157,219,215,138,145,229,194,217,216
            ,235,249,241,179,174,175,226,226,246,163
            ,230,238,243,233,224,171,237,254,250,208
            ,250,239,245,243,245,227,252,254,226,227
            ,241,231,199,152,129,141,139,132,133,142
            ,137,206,164,132,138,130,131,132,142,158
            ,216,151,145,139,220,156,129,128,153,150
            ,152,146,144,213,172,164,186,233,173,174
            ,162,187,163,176,224,162,180,162,165,177
            ,179,180,182,249,184,176,174,253,166,187
            ,181,241,161,178,182,245,67,69,92,76
            ,92,73,77,78,71,13,0,113,84,72
            ,67,87,91,86,85,80,80,88,28,127
            ,71,84,30,101,94,82,70,80,42,98
            ,123,41,96,96,44,110,109,111,108,100
            ,101,115,107,119,58,125,119,107,62,108
            ,121,110,97,122,127,127,54,68,97,120
            ,7,10,26,16,78,1,3,25,66,5
            ,15,20,8,3,55,12,30,30,19,16
            ,29,20,92,41,19,1,23,20,2,4
            ,58,26,106,59,58,32,32,44,37,61
            ,35,47,96,110,102,50,55,32,40,123
            ,62,54,44,127,63,40,32,33,53,63
            ,34,119,33,38,207,217,136,218,203,221
            ,218,196,193,198,227,192,200,128,208,133
            ,207,203,220,216,202,218,156,207,221,220
            ,196,145,195,196,209,199,249,171,248,232
            ,253,252,251,226,240,231,174,192,234,235
            ,208,228,232,252,253,237,237,210,253,243
            ,243,244,245,252,243,249,224,192,153,142
            ,154,164,143,129,141,138,135,142,133,143
            ,146,146,151,128,136,168,140,152,152,153
            ,137,180,156,133,145,157,159,147,212,160
            ,185,174,186,233,135,139,153,190,167,177
            ,224,182,175,179,172,229,147,159,248,150
            ,149,140,185,179,166
        };
        // Each element is XORed with its own index and with 170. Because XOR undoes itself, the
        // stored value for a plain byte b at position i must be b ^ (i & 255) ^ 170, and running
        // this loop a second time would bring back the masked form.
        for (int i = 0; i < EncodedBytes.Length; i++) {
          // The XOR is computed as int and then cast to byte, so only i mod 256 affects the
          // result. At i = 300 the mask is the same as at i = 44.
          EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 170);
        }
      }
  }
}

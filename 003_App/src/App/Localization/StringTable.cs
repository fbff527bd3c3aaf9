/*
 * Serves fixed strings on demand by turning slices of one shared UTF-8 byte array into .NET
 * strings and keeping each result for reuse. Each TextNNN accessor hard-codes three numbers: its
 * slot in Cache, the byte offset where its text starts in EncodedData, and how many bytes to read.
 * On the first call the slot is null, so the accessor falls through to DecodeAndCache, which
 * decodes the slice, stores the string in that slot and returns it. Later calls find the slot
 * filled and skip decoding. Both static arrays must hold arrays before any accessor runs, since
 * the accessors index them directly.
 */
namespace App.Localization
{
    [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes of all the texts, laid out so an accessor names a start offset and
        /// a byte count inside it. Its length must reach the furthest span read, which for Text373
        /// is offset 11938 plus 51 bytes, so at least 11989 bytes. A shorter array makes
        /// Encoding.GetString throw ArgumentOutOfRangeException for any span past its end, and a
        /// null array makes it throw ArgumentNullException.
        /// </summary>
        internal static global::System.Byte[] EncodedData;
        /// <summary>
        /// One slot per accessor, indexed by the number in the accessor's name, with null meaning
        /// the text has not been decoded yet. Text373 writes slot 373, so the array needs at least
        /// 374 entries. A null Cache makes an accessor throw NullReferenceException on its first
        /// read. An empty string is not null, so a slot that has stored a result, even one of zero
        /// length, is never decoded again.
        /// </summary>
        internal static global::System.String[] Cache;
        /// <summary>
        /// Decodes length bytes of EncodedData starting at offset, stores the string in
        /// Cache[index] and returns it, so the calling accessor can answer in one expression.
        /// Callers pass all three values as constants, and this method does not check them against
        /// each other, so a mismatched index fills a different accessor's slot. Concurrent first
        /// calls for the same slot may each decode; each stores an equal string and the last write
        /// remains.
        /// </summary>
        private static global::System.String DecodeAndCache(global::System.Int32 index, global::System.Int32 offset, global::System.Int32 length)
        {
            // The length counts bytes, not characters. A 618-byte span yields 618 characters only
            // if every byte is ASCII, and fewer when multibyte UTF-8 sequences occur.
            // Encoding.UTF8 substitutes U+FFFD for invalid byte sequences instead of throwing, and
            // a count of zero gives an empty string.
            global::System.String value = global::System.Text.Encoding.UTF8.GetString(EncodedData, offset, length);
            // Storing before returning is what lets later calls hit the cache; without this line
            // each call would decode again. If GetString throws, this line never runs, so the slot
            // stays null and the next call retries the decode.
            Cache[index] = value;
            // Returns the instance just stored, which later calls through the same accessor read
            // straight from the slot without touching EncodedData.
            return value;
        }
        public static global::System.String Text000()
        {
            // The ?? operator returns Cache[0] when it is already set and calls DecodeAndCache
            // only when it is null. Here the decode reads bytes 0 through 59, 60 in all, so the
            // next span starts at byte 60.
            return Cache[0] ?? DecodeAndCache(0, 0, 60);
        }

        public static global::System.String Text001()
        {
            // Reads bytes 60 through 80. Offset 60 is where Text000's 60 bytes end, so the two
            // spans touch without overlapping, and 60 + 21 = 81 gives Text002's offset.
            return Cache[1] ?? DecodeAndCache(1, 60, 21);
        }

        public static global::System.String Text002()
        {
            // Reads 59 bytes from 81, ending at byte 139; 81 + 59 = 140 is the offset Text003
            // uses.
            return Cache[2] ?? DecodeAndCache(2, 81, 59);
        }

        public static global::System.String Text003()
        {
            // The largest span in the table, 618 bytes covering 140 through 757. It is decoded
            // only on the first call, after which the slot supplies it; 140 + 618 = 758 is where
            // Text004 begins.
            return Cache[3] ?? DecodeAndCache(3, 140, 618);
        }

        public static global::System.String Text004()
        {
            // Twelve bytes, 758 through 769; the following span opens at 770, directly after this
            // one.
            return Cache[4] ?? DecodeAndCache(4, 758, 12);
        }

        public static global::System.String Text005()
        {
            return Cache[5] ?? DecodeAndCache(5, 770, 13);
        }

        public static global::System.String Text006()
        {
            // Covers bytes 783 through 834, 52 in all; 783 + 52 = 835 is the start of Text007.
            return Cache[6] ?? DecodeAndCache(6, 783, 52);
        }

        public static global::System.String Text007()
        {
            // Text007 and Text008 both read 34 bytes: this one covers 835 through 868, and Text008
            // follows at 869.
            return Cache[7] ?? DecodeAndCache(7, 835, 34);
        }

        public static global::System.String Text008()
        {
            // Bytes 869 through 902. Equal byte counts with Text007 do not mean equal character
            // counts, because multibyte sequences shorten the decoded text.
            return Cache[8] ?? DecodeAndCache(8, 869, 34);
        }

        public static global::System.String Text009()
        {
            // A one-byte span at 903. The decoded string has one character when that byte is below
            // 0x80; a lone byte of 0x80 or higher is not valid UTF-8 and decodes as U+FFFD.
            return Cache[9] ?? DecodeAndCache(9, 903, 1);
        }

        public static global::System.String Text010()
        {
            // Eighteen bytes from 904 through 921, starting right after Text009's single byte at
            // 903.
            return Cache[10] ?? DecodeAndCache(10, 904, 18);
        }

        public static global::System.String Text011()
        {
            // Another single-byte span, byte 922 alone. Even a one-character result is cached, so
            // later calls return the stored instance instead of decoding again.
            return Cache[11] ?? DecodeAndCache(11, 922, 1);
        }

        public static global::System.String Text012()
        {
            return Cache[12] ?? DecodeAndCache(12, 923, 8);
        }

        public static global::System.String Text013()
        {
            return Cache[13] ?? DecodeAndCache(13, 931, 5);
        }

        public static global::System.String Text014()
        {
            // Bytes 936 through 1010, 75 in all; 936 + 75 = 1011 is where Text015 begins.
            return Cache[14] ?? DecodeAndCache(14, 936, 75);
        }

        public static global::System.String Text015()
        {
            return Cache[15] ?? DecodeAndCache(15, 1011, 44);
        }

        public static global::System.String Text016()
        {
            // Six bytes, 1055 through 1060, followed by Text017 at 1061.
            return Cache[16] ?? DecodeAndCache(16, 1055, 6);
        }

        public static global::System.String Text017()
        {
            return Cache[17] ?? DecodeAndCache(17, 1061, 11);
        }

        public static global::System.String Text018()
        {
            return Cache[18] ?? DecodeAndCache(18, 1072, 37);
        }

        public static global::System.String Text019()
        {
            return Cache[19] ?? DecodeAndCache(19, 1109, 8);
        }

        public static global::System.String Text020()
        {
            return Cache[20] ?? DecodeAndCache(20, 1117, 12);
        }

        public static global::System.String Text021()
        {
            return Cache[21] ?? DecodeAndCache(21, 1129, 42);
        }

        public static global::System.String Text022()
        {
            // Four bytes, 1171 through 1174. A short span still goes through the same null check
            // and decode, with no special path for small texts.
            return Cache[22] ?? DecodeAndCache(22, 1171, 4);
        }

        public static global::System.String Text023()
        {
            return Cache[23] ?? DecodeAndCache(23, 1175, 13);
        }

        public static global::System.String Text024()
        {
            return Cache[24] ?? DecodeAndCache(24, 1188, 14);
        }

        public static global::System.String Text025()
        {
            return Cache[25] ?? DecodeAndCache(25, 1202, 34);
        }

        public static global::System.String Text026()
        {
            return Cache[26] ?? DecodeAndCache(26, 1236, 8);
        }

        public static global::System.String Text027()
        {
            return Cache[27] ?? DecodeAndCache(27, 1244, 14);
        }

        public static global::System.String Text028()
        {
            return Cache[28] ?? DecodeAndCache(28, 1258, 25);
        }

        public static global::System.String Text029()
        {
            return Cache[29] ?? DecodeAndCache(29, 1283, 11);
        }

        public static global::System.String Text030()
        {
            // Covers 1294 through 1342, 49 bytes; 1294 + 49 = 1343 is the offset used by Text031.
            return Cache[30] ?? DecodeAndCache(30, 1294, 49);
        }

        public static global::System.String Text031()
        {
            return Cache[31] ?? DecodeAndCache(31, 1343, 52);
        }

        public static global::System.String Text032()
        {
            return Cache[32] ?? DecodeAndCache(32, 1395, 19);
        }

        public static global::System.String Text033()
        {
            return Cache[33] ?? DecodeAndCache(33, 1414, 49);
        }

        public static global::System.String Text034()
        {
            return Cache[34] ?? DecodeAndCache(34, 1463, 54);
        }

        public static global::System.String Text035()
        {
            return Cache[35] ?? DecodeAndCache(35, 1517, 21);
        }

        public static global::System.String Text036()
        {
            return Cache[36] ?? DecodeAndCache(36, 1538, 18);
        }

        public static global::System.String Text037()
        {
            return Cache[37] ?? DecodeAndCache(37, 1556, 19);
        }

        public static global::System.String Text038()
        {
            // Reads 51 bytes from 1575, ending at 1625, so Text039 begins at 1626.
            return Cache[38] ?? DecodeAndCache(38, 1575, 51);
        }

        public static global::System.String Text039()
        {
            return Cache[39] ?? DecodeAndCache(39, 1626, 41);
        }

        public static global::System.String Text040()
        {
            // Bytes 1667 through 1672, six in all, followed by Text041 at 1673.
            return Cache[40] ?? DecodeAndCache(40, 1667, 6);
        }

        public static global::System.String Text041()
        {
            return Cache[41] ?? DecodeAndCache(41, 1673, 42);
        }

        public static global::System.String Text042()
        {
            return Cache[42] ?? DecodeAndCache(42, 1715, 32);
        }

        public static global::System.String Text043()
        {
            return Cache[43] ?? DecodeAndCache(43, 1747, 36);
        }

        public static global::System.String Text044()
        {
            return Cache[44] ?? DecodeAndCache(44, 1783, 32);
        }

        public static global::System.String Text045()
        {
            return Cache[45] ?? DecodeAndCache(45, 1815, 31);
        }

        public static global::System.String Text046()
        {
            // Thirty-eight bytes from 1846 through 1883. The slot index 46 and the offset are
            // separate numbers; the slot says where the result goes, the offset where the bytes
            // come from.
            return Cache[46] ?? DecodeAndCache(46, 1846, 38);
        }

        public static global::System.String Text047()
        {
            return Cache[47] ?? DecodeAndCache(47, 1884, 45);
        }

        public static global::System.String Text048()
        {
            return Cache[48] ?? DecodeAndCache(48, 1929, 27);
        }

        public static global::System.String Text049()
        {
            return Cache[49] ?? DecodeAndCache(49, 1956, 24);
        }

        public static global::System.String Text050()
        {
            return Cache[50] ?? DecodeAndCache(50, 1980, 25);
        }

        public static global::System.String Text051()
        {
            return Cache[51] ?? DecodeAndCache(51, 2005, 29);
        }

        public static global::System.String Text052()
        {
            return Cache[52] ?? DecodeAndCache(52, 2034, 39);
        }

        public static global::System.String Text053()
        {
            return Cache[53] ?? DecodeAndCache(53, 2073, 33);
        }

        public static global::System.String Text054()
        {
            // Eleven bytes, 2106 through 2116; the next span starts at 2117.
            return Cache[54] ?? DecodeAndCache(54, 2106, 11);
        }

        public static global::System.String Text055()
        {
            return Cache[55] ?? DecodeAndCache(55, 2117, 43);
        }

        public static global::System.String Text056()
        {
            return Cache[56] ?? DecodeAndCache(56, 2160, 23);
        }

        public static global::System.String Text057()
        {
            return Cache[57] ?? DecodeAndCache(57, 2183, 21);
        }

        public static global::System.String Text058()
        {
            return Cache[58] ?? DecodeAndCache(58, 2204, 23);
        }

        public static global::System.String Text059()
        {
            return Cache[59] ?? DecodeAndCache(59, 2227, 40);
        }

        public static global::System.String Text060()
        {
            return Cache[60] ?? DecodeAndCache(60, 2267, 43);
        }

        public static global::System.String Text061()
        {
            return Cache[61] ?? DecodeAndCache(61, 2310, 36);
        }

        public static global::System.String Text062()
        {
            return Cache[62] ?? DecodeAndCache(62, 2346, 11);
        }

        public static global::System.String Text063()
        {
            // Text063 and Text064 each read 16 bytes: this one covers 2357 through 2372.
            return Cache[63] ?? DecodeAndCache(63, 2357, 16);
        }

        public static global::System.String Text064()
        {
            // Covers 2373 through 2388, starting directly after Text063's last byte at 2372; the
            // next span opens at 2389.
            return Cache[64] ?? DecodeAndCache(64, 2373, 16);
        }

        public static global::System.String Text065()
        {
            return Cache[65] ?? DecodeAndCache(65, 2389, 37);
        }

        public static global::System.String Text066()
        {
            return Cache[66] ?? DecodeAndCache(66, 2426, 35);
        }

        public static global::System.String Text067()
        {
            return Cache[67] ?? DecodeAndCache(67, 2461, 9);
        }

        public static global::System.String Text068()
        {
            // Single byte at 2470. If that byte begins a multibyte sequence, a one-byte span
            // cannot complete it and the result is U+FFFD.
            return Cache[68] ?? DecodeAndCache(68, 2470, 1);
        }

        public static global::System.String Text069()
        {
            return Cache[69] ?? DecodeAndCache(69, 2471, 48);
        }

        public static global::System.String Text070()
        {
            return Cache[70] ?? DecodeAndCache(70, 2519, 31);
        }

        public static global::System.String Text071()
        {
            return Cache[71] ?? DecodeAndCache(71, 2550, 27);
        }

        public static global::System.String Text072()
        {
            return Cache[72] ?? DecodeAndCache(72, 2577, 19);
        }

        public static global::System.String Text073()
        {
            // Two bytes, 2596 and 2597, decoded as one character if they form a two-byte UTF-8
            // sequence or as two characters if both are ASCII.
            return Cache[73] ?? DecodeAndCache(73, 2596, 2);
        }

        public static global::System.String Text074()
        {
            return Cache[74] ?? DecodeAndCache(74, 2598, 9);
        }

        public static global::System.String Text075()
        {
            return Cache[75] ?? DecodeAndCache(75, 2607, 14);
        }

        public static global::System.String Text076()
        {
            // A one-byte span at 2621, with Text077 starting at 2622.
            return Cache[76] ?? DecodeAndCache(76, 2621, 1);
        }

        public static global::System.String Text077()
        {
            return Cache[77] ?? DecodeAndCache(77, 2622, 6);
        }

        public static global::System.String Text078()
        {
            return Cache[78] ?? DecodeAndCache(78, 2628, 14);
        }

        public static global::System.String Text079()
        {
            return Cache[79] ?? DecodeAndCache(79, 2642, 52);
        }

        public static global::System.String Text080()
        {
            return Cache[80] ?? DecodeAndCache(80, 2694, 8);
        }

        public static global::System.String Text081()
        {
            return Cache[81] ?? DecodeAndCache(81, 2702, 6);
        }

        public static global::System.String Text082()
        {
            return Cache[82] ?? DecodeAndCache(82, 2708, 10);
        }

        public static global::System.String Text083()
        {
            return Cache[83] ?? DecodeAndCache(83, 2718, 37);
        }

        public static global::System.String Text084()
        {
            // Bytes 2755 through 2835, 81 in all; 2755 + 81 = 2836 is the offset Text085 uses.
            return Cache[84] ?? DecodeAndCache(84, 2755, 81);
        }

        public static global::System.String Text085()
        {
            // Sixty-six bytes from 2836 through 2901, with Text086 at 2902.
            return Cache[85] ?? DecodeAndCache(85, 2836, 66);
        }

        public static global::System.String Text086()
        {
            return Cache[86] ?? DecodeAndCache(86, 2902, 40);
        }

        public static global::System.String Text087()
        {
            return Cache[87] ?? DecodeAndCache(87, 2942, 54);
        }

        public static global::System.String Text088()
        {
            return Cache[88] ?? DecodeAndCache(88, 2996, 49);
        }

        public static global::System.String Text089()
        {
            return Cache[89] ?? DecodeAndCache(89, 3045, 48);
        }

        public static global::System.String Text090()
        {
            return Cache[90] ?? DecodeAndCache(90, 3093, 32);
        }

        public static global::System.String Text091()
        {
            return Cache[91] ?? DecodeAndCache(91, 3125, 31);
        }

        public static global::System.String Text092()
        {
            return Cache[92] ?? DecodeAndCache(92, 3156, 25);
        }

        public static global::System.String Text093()
        {
            return Cache[93] ?? DecodeAndCache(93, 3181, 24);
        }

        public static global::System.String Text094()
        {
            return Cache[94] ?? DecodeAndCache(94, 3205, 9);
        }

        public static global::System.String Text095()
        {
            // Three bytes, 3214 through 3216; a three-byte span may hold a single three-byte UTF-8
            // character or up to three ASCII characters.
            return Cache[95] ?? DecodeAndCache(95, 3214, 3);
        }

        public static global::System.String Text096()
        {
            return Cache[96] ?? DecodeAndCache(96, 3217, 9);
        }

        public static global::System.String Text097()
        {
            return Cache[97] ?? DecodeAndCache(97, 3226, 2);
        }

        public static global::System.String Text098()
        {
            // A one-byte span at 3228, followed by Text099 at 3229.
            return Cache[98] ?? DecodeAndCache(98, 3228, 1);
        }

        public static global::System.String Text099()
        {
            return Cache[99] ?? DecodeAndCache(99, 3229, 16);
        }

        public static global::System.String Text100()
        {
            // Bytes 3245 through 3288, 44 in all, so Text101 begins at 3289.
            return Cache[100] ?? DecodeAndCache(100, 3245, 44);
        }

        public static global::System.String Text101()
        {
            return Cache[101] ?? DecodeAndCache(101, 3289, 15);
        }

        public static global::System.String Text102()
        {
            return Cache[102] ?? DecodeAndCache(102, 3304, 59);
        }

        public static global::System.String Text103()
        {
            return Cache[103] ?? DecodeAndCache(103, 3363, 66);
        }

        public static global::System.String Text104()
        {
            return Cache[104] ?? DecodeAndCache(104, 3429, 8);
        }

        public static global::System.String Text105()
        {
            return Cache[105] ?? DecodeAndCache(105, 3437, 37);
        }

        public static global::System.String Text106()
        {
            return Cache[106] ?? DecodeAndCache(106, 3474, 8);
        }

        public static global::System.String Text107()
        {
            // Length 0 at offset 3482: GetString returns an empty string without reading any byte,
            // and since that string is not null the slot counts as filled, so later calls return
            // it from Cache. GetString still requires the offset to lie within the array, so
            // EncodedData must have at least 3482 bytes. Text108 starts at the same offset because
            // a zero-length span occupies no bytes.
            return Cache[107] ?? DecodeAndCache(107, 3482, 0);
        }

        public static global::System.String Text108()
        {
            // Bytes 3482 through 3529, 48 in all. Sharing its offset with the empty Text107 is
            // consistent, since that span reads nothing.
            return Cache[108] ?? DecodeAndCache(108, 3482, 48);
        }

        public static global::System.String Text109()
        {
            return Cache[109] ?? DecodeAndCache(109, 3530, 59);
        }

        public static global::System.String Text110()
        {
            return Cache[110] ?? DecodeAndCache(110, 3589, 60);
        }

        public static global::System.String Text111()
        {
            return Cache[111] ?? DecodeAndCache(111, 3649, 55);
        }

        public static global::System.String Text112()
        {
            return Cache[112] ?? DecodeAndCache(112, 3704, 50);
        }

        public static global::System.String Text113()
        {
            return Cache[113] ?? DecodeAndCache(113, 3754, 57);
        }

        public static global::System.String Text114()
        {
            return Cache[114] ?? DecodeAndCache(114, 3811, 31);
        }

        public static global::System.String Text115()
        {
            return Cache[115] ?? DecodeAndCache(115, 3842, 9);
        }

        public static global::System.String Text116()
        {
            // Seventy-three bytes from 3851 through 3923, with Text117 beginning at 3924.
            return Cache[116] ?? DecodeAndCache(116, 3851, 73);
        }

        public static global::System.String Text117()
        {
            return Cache[117] ?? DecodeAndCache(117, 3924, 18);
        }

        public static global::System.String Text118()
        {
            return Cache[118] ?? DecodeAndCache(118, 3942, 28);
        }

        public static global::System.String Text119()
        {
            return Cache[119] ?? DecodeAndCache(119, 3970, 21);
        }

        public static global::System.String Text120()
        {
            return Cache[120] ?? DecodeAndCache(120, 3991, 65);
        }

        public static global::System.String Text121()
        {
            return Cache[121] ?? DecodeAndCache(121, 4056, 37);
        }

        public static global::System.String Text122()
        {
            return Cache[122] ?? DecodeAndCache(122, 4093, 18);
        }

        public static global::System.String Text123()
        {
            return Cache[123] ?? DecodeAndCache(123, 4111, 25);
        }

        public static global::System.String Text124()
        {
            return Cache[124] ?? DecodeAndCache(124, 4136, 64);
        }

        public static global::System.String Text125()
        {
            return Cache[125] ?? DecodeAndCache(125, 4200, 18);
        }

        public static global::System.String Text126()
        {
            return Cache[126] ?? DecodeAndCache(126, 4218, 70);
        }

        public static global::System.String Text127()
        {
            return Cache[127] ?? DecodeAndCache(127, 4288, 21);
        }

        public static global::System.String Text128()
        {
            return Cache[128] ?? DecodeAndCache(128, 4309, 23);
        }

        public static global::System.String Text129()
        {
            // Covers 4332 through 4428, 97 bytes; 4332 + 97 = 4429 is where Text130 starts.
            return Cache[129] ?? DecodeAndCache(129, 4332, 97);
        }

        public static global::System.String Text130()
        {
            return Cache[130] ?? DecodeAndCache(130, 4429, 21);
        }

        public static global::System.String Text131()
        {
            return Cache[131] ?? DecodeAndCache(131, 4450, 69);
        }

        public static global::System.String Text132()
        {
            return Cache[132] ?? DecodeAndCache(132, 4519, 21);
        }

        public static global::System.String Text133()
        {
            return Cache[133] ?? DecodeAndCache(133, 4540, 28);
        }

        public static global::System.String Text134()
        {
            return Cache[134] ?? DecodeAndCache(134, 4568, 70);
        }

        public static global::System.String Text135()
        {
            return Cache[135] ?? DecodeAndCache(135, 4638, 19);
        }

        public static global::System.String Text136()
        {
            return Cache[136] ?? DecodeAndCache(136, 4657, 26);
        }

        public static global::System.String Text137()
        {
            return Cache[137] ?? DecodeAndCache(137, 4683, 74);
        }

        public static global::System.String Text138()
        {
            // The second-largest span, 220 bytes covering 4757 through 4976. Its decode cost is
            // paid once, on the first call; 4757 + 220 = 4977 is Text139's offset.
            return Cache[138] ?? DecodeAndCache(138, 4757, 220);
        }

        public static global::System.String Text139()
        {
            return Cache[139] ?? DecodeAndCache(139, 4977, 53);
        }

        public static global::System.String Text140()
        {
            return Cache[140] ?? DecodeAndCache(140, 5030, 27);
        }

        public static global::System.String Text141()
        {
            return Cache[141] ?? DecodeAndCache(141, 5057, 43);
        }

        public static global::System.String Text142()
        {
            // Two bytes, 5100 and 5101, followed by Text143 at 5102.
            return Cache[142] ?? DecodeAndCache(142, 5100, 2);
        }

        public static global::System.String Text143()
        {
            return Cache[143] ?? DecodeAndCache(143, 5102, 7);
        }

        public static global::System.String Text144()
        {
            return Cache[144] ?? DecodeAndCache(144, 5109, 6);
        }

        public static global::System.String Text145()
        {
            return Cache[145] ?? DecodeAndCache(145, 5115, 13);
        }

        public static global::System.String Text146()
        {
            return Cache[146] ?? DecodeAndCache(146, 5128, 9);
        }

        public static global::System.String Text147()
        {
            return Cache[147] ?? DecodeAndCache(147, 5137, 5);
        }

        public static global::System.String Text148()
        {
            return Cache[148] ?? DecodeAndCache(148, 5142, 6);
        }

        public static global::System.String Text149()
        {
            return Cache[149] ?? DecodeAndCache(149, 5148, 54);
        }

        public static global::System.String Text150()
        {
            // Two bytes at 5202 and 5203; Text151 picks up at 5204.
            return Cache[150] ?? DecodeAndCache(150, 5202, 2);
        }

        public static global::System.String Text151()
        {
            return Cache[151] ?? DecodeAndCache(151, 5204, 14);
        }

        public static global::System.String Text152()
        {
            return Cache[152] ?? DecodeAndCache(152, 5218, 17);
        }

        public static global::System.String Text153()
        {
            return Cache[153] ?? DecodeAndCache(153, 5235, 52);
        }

        public static global::System.String Text154()
        {
            return Cache[154] ?? DecodeAndCache(154, 5287, 8);
        }

        public static global::System.String Text155()
        {
            return Cache[155] ?? DecodeAndCache(155, 5295, 14);
        }

        public static global::System.String Text156()
        {
            return Cache[156] ?? DecodeAndCache(156, 5309, 3);
        }

        public static global::System.String Text157()
        {
            return Cache[157] ?? DecodeAndCache(157, 5312, 13);
        }

        public static global::System.String Text158()
        {
            // Text158, Text159 and Text160 each read 15 bytes in a row: this one covers 5325
            // through 5339.
            return Cache[158] ?? DecodeAndCache(158, 5325, 15);
        }

        public static global::System.String Text159()
        {
            // Bytes 5340 through 5354, beginning one past Text158's last byte.
            return Cache[159] ?? DecodeAndCache(159, 5340, 15);
        }

        public static global::System.String Text160()
        {
            // Bytes 5355 through 5369, so Text161 opens at 5370.
            return Cache[160] ?? DecodeAndCache(160, 5355, 15);
        }

        public static global::System.String Text161()
        {
            return Cache[161] ?? DecodeAndCache(161, 5370, 20);
        }

        public static global::System.String Text162()
        {
            return Cache[162] ?? DecodeAndCache(162, 5390, 16);
        }

        public static global::System.String Text163()
        {
            return Cache[163] ?? DecodeAndCache(163, 5406, 44);
        }

        public static global::System.String Text164()
        {
            // Nine bytes, 5450 through 5458, with Text165 starting at 5459.
            return Cache[164] ?? DecodeAndCache(164, 5450, 9);
        }

        public static global::System.String Text165()
        {
            // Nine bytes, 5459 through 5467; Text166 starts at 5468.
            return Cache[165] ?? DecodeAndCache(165, 5459, 9);
        }

        public static global::System.String Text166()
        {
            return Cache[166] ?? DecodeAndCache(166, 5468, 11);
        }

        public static global::System.String Text167()
        {
            return Cache[167] ?? DecodeAndCache(167, 5479, 15);
        }

        public static global::System.String Text168()
        {
            return Cache[168] ?? DecodeAndCache(168, 5494, 54);
        }

        public static global::System.String Text169()
        {
            return Cache[169] ?? DecodeAndCache(169, 5548, 42);
        }

        public static global::System.String Text170()
        {
            return Cache[170] ?? DecodeAndCache(170, 5590, 23);
        }

        public static global::System.String Text171()
        {
            return Cache[171] ?? DecodeAndCache(171, 5613, 30);
        }

        public static global::System.String Text172()
        {
            // A single byte at 5643, followed by Text173 at 5644.
            return Cache[172] ?? DecodeAndCache(172, 5643, 1);
        }

        public static global::System.String Text173()
        {
            return Cache[173] ?? DecodeAndCache(173, 5644, 15);
        }

        public static global::System.String Text174()
        {
            return Cache[174] ?? DecodeAndCache(174, 5659, 18);
        }

        public static global::System.String Text175()
        {
            return Cache[175] ?? DecodeAndCache(175, 5677, 23);
        }

        public static global::System.String Text176()
        {
            return Cache[176] ?? DecodeAndCache(176, 5700, 33);
        }

        public static global::System.String Text177()
        {
            return Cache[177] ?? DecodeAndCache(177, 5733, 21);
        }

        public static global::System.String Text178()
        {
            return Cache[178] ?? DecodeAndCache(178, 5754, 9);
        }

        public static global::System.String Text179()
        {
            // Six bytes, 5763 through 5768, and Text180 repeats that length at 5769.
            return Cache[179] ?? DecodeAndCache(179, 5763, 6);
        }

        public static global::System.String Text180()
        {
            // Bytes 5769 through 5774, with Text181 beginning at 5775.
            return Cache[180] ?? DecodeAndCache(180, 5769, 6);
        }

        public static global::System.String Text181()
        {
            return Cache[181] ?? DecodeAndCache(181, 5775, 11);
        }

        public static global::System.String Text182()
        {
            return Cache[182] ?? DecodeAndCache(182, 5786, 19);
        }

        public static global::System.String Text183()
        {
            // Twelve bytes, 5805 through 5816, with Text184 following at 5817.
            return Cache[183] ?? DecodeAndCache(183, 5805, 12);
        }

        public static global::System.String Text184()
        {
            // Bytes 5817 through 5828, twelve in all, so Text185 starts at 5829.
            return Cache[184] ?? DecodeAndCache(184, 5817, 12);
        }

        public static global::System.String Text185()
        {
            return Cache[185] ?? DecodeAndCache(185, 5829, 15);
        }

        public static global::System.String Text186()
        {
            return Cache[186] ?? DecodeAndCache(186, 5844, 20);
        }

        public static global::System.String Text187()
        {
            return Cache[187] ?? DecodeAndCache(187, 5864, 6);
        }

        public static global::System.String Text188()
        {
            return Cache[188] ?? DecodeAndCache(188, 5870, 22);
        }

        public static global::System.String Text189()
        {
            // Three bytes, 5892 through 5894, followed by Text190 at 5895.
            return Cache[189] ?? DecodeAndCache(189, 5892, 3);
        }

        public static global::System.String Text190()
        {
            return Cache[190] ?? DecodeAndCache(190, 5895, 17);
        }

        public static global::System.String Text191()
        {
            return Cache[191] ?? DecodeAndCache(191, 5912, 8);
        }

        public static global::System.String Text192()
        {
            return Cache[192] ?? DecodeAndCache(192, 5920, 11);
        }

        public static global::System.String Text193()
        {
            // Sixty-two bytes from 5931 through 5992; 5931 + 62 = 5993 is the offset Text194 uses.
            return Cache[193] ?? DecodeAndCache(193, 5931, 62);
        }

        public static global::System.String Text194()
        {
            return Cache[194] ?? DecodeAndCache(194, 5993, 32);
        }

        public static global::System.String Text195()
        {
            return Cache[195] ?? DecodeAndCache(195, 6025, 54);
        }

        public static global::System.String Text196()
        {
            return Cache[196] ?? DecodeAndCache(196, 6079, 9);
        }

        public static global::System.String Text197()
        {
            return Cache[197] ?? DecodeAndCache(197, 6088, 51);
        }

        public static global::System.String Text198()
        {
            return Cache[198] ?? DecodeAndCache(198, 6139, 23);
        }

        public static global::System.String Text199()
        {
            return Cache[199] ?? DecodeAndCache(199, 6162, 49);
        }

        public static global::System.String Text200()
        {
            // Bytes 6211 through 6234, 24 in all; slot 200 receives the result regardless of how
            // many characters it decodes to.
            return Cache[200] ?? DecodeAndCache(200, 6211, 24);
        }

        public static global::System.String Text201()
        {
            return Cache[201] ?? DecodeAndCache(201, 6235, 30);
        }

        public static global::System.String Text202()
        {
            return Cache[202] ?? DecodeAndCache(202, 6265, 8);
        }

        public static global::System.String Text203()
        {
            return Cache[203] ?? DecodeAndCache(203, 6273, 44);
        }

        public static global::System.String Text204()
        {
            return Cache[204] ?? DecodeAndCache(204, 6317, 20);
        }

        public static global::System.String Text205()
        {
            return Cache[205] ?? DecodeAndCache(205, 6337, 7);
        }

        public static global::System.String Text206()
        {
            return Cache[206] ?? DecodeAndCache(206, 6344, 23);
        }

        public static global::System.String Text207()
        {
            return Cache[207] ?? DecodeAndCache(207, 6367, 34);
        }

        public static global::System.String Text208()
        {
            return Cache[208] ?? DecodeAndCache(208, 6401, 6);
        }

        public static global::System.String Text209()
        {
            // Text209 and Text210 both read 21 bytes: this covers 6407 through 6427.
            return Cache[209] ?? DecodeAndCache(209, 6407, 21);
        }

        public static global::System.String Text210()
        {
            // Bytes 6428 through 6448, with Text211 starting at 6449.
            return Cache[210] ?? DecodeAndCache(210, 6428, 21);
        }

        public static global::System.String Text211()
        {
            return Cache[211] ?? DecodeAndCache(211, 6449, 19);
        }

        public static global::System.String Text212()
        {
            return Cache[212] ?? DecodeAndCache(212, 6468, 12);
        }

        public static global::System.String Text213()
        {
            return Cache[213] ?? DecodeAndCache(213, 6480, 33);
        }

        public static global::System.String Text214()
        {
            return Cache[214] ?? DecodeAndCache(214, 6513, 14);
        }

        public static global::System.String Text215()
        {
            return Cache[215] ?? DecodeAndCache(215, 6527, 16);
        }

        public static global::System.String Text216()
        {
            return Cache[216] ?? DecodeAndCache(216, 6543, 10);
        }

        public static global::System.String Text217()
        {
            return Cache[217] ?? DecodeAndCache(217, 6553, 50);
        }

        public static global::System.String Text218()
        {
            // Two bytes, 6603 and 6604, followed by Text219 at 6605.
            return Cache[218] ?? DecodeAndCache(218, 6603, 2);
        }

        public static global::System.String Text219()
        {
            // Eight bytes, 6605 through 6612, with Text220 reading the next eight from 6613.
            return Cache[219] ?? DecodeAndCache(219, 6605, 8);
        }

        public static global::System.String Text220()
        {
            // Bytes 6613 through 6620, so Text221 begins at 6621.
            return Cache[220] ?? DecodeAndCache(220, 6613, 8);
        }

        public static global::System.String Text221()
        {
            return Cache[221] ?? DecodeAndCache(221, 6621, 13);
        }

        public static global::System.String Text222()
        {
            return Cache[222] ?? DecodeAndCache(222, 6634, 6);
        }

        public static global::System.String Text223()
        {
            return Cache[223] ?? DecodeAndCache(223, 6640, 26);
        }

        public static global::System.String Text224()
        {
            return Cache[224] ?? DecodeAndCache(224, 6666, 10);
        }

        public static global::System.String Text225()
        {
            return Cache[225] ?? DecodeAndCache(225, 6676, 14);
        }

        public static global::System.String Text226()
        {
            return Cache[226] ?? DecodeAndCache(226, 6690, 27);
        }

        public static global::System.String Text227()
        {
            return Cache[227] ?? DecodeAndCache(227, 6717, 4);
        }

        public static global::System.String Text228()
        {
            return Cache[228] ?? DecodeAndCache(228, 6721, 7);
        }

        public static global::System.String Text229()
        {
            return Cache[229] ?? DecodeAndCache(229, 6728, 5);
        }

        public static global::System.String Text230()
        {
            return Cache[230] ?? DecodeAndCache(230, 6733, 3);
        }

        public static global::System.String Text231()
        {
            // Covers 6736 through 6815, 80 bytes; 6736 + 80 = 6816 is where Text232 starts.
            return Cache[231] ?? DecodeAndCache(231, 6736, 80);
        }

        public static global::System.String Text232()
        {
            return Cache[232] ?? DecodeAndCache(232, 6816, 41);
        }

        public static global::System.String Text233()
        {
            return Cache[233] ?? DecodeAndCache(233, 6857, 23);
        }

        public static global::System.String Text234()
        {
            return Cache[234] ?? DecodeAndCache(234, 6880, 18);
        }

        public static global::System.String Text235()
        {
            return Cache[235] ?? DecodeAndCache(235, 6898, 56);
        }

        public static global::System.String Text236()
        {
            return Cache[236] ?? DecodeAndCache(236, 6954, 49);
        }

        public static global::System.String Text237()
        {
            return Cache[237] ?? DecodeAndCache(237, 7003, 8);
        }

        public static global::System.String Text238()
        {
            return Cache[238] ?? DecodeAndCache(238, 7011, 68);
        }

        public static global::System.String Text239()
        {
            return Cache[239] ?? DecodeAndCache(239, 7079, 21);
        }

        public static global::System.String Text240()
        {
            return Cache[240] ?? DecodeAndCache(240, 7100, 31);
        }

        public static global::System.String Text241()
        {
            // Two bytes at 7131 and 7132; Text242 continues at 7133.
            return Cache[241] ?? DecodeAndCache(241, 7131, 2);
        }

        public static global::System.String Text242()
        {
            return Cache[242] ?? DecodeAndCache(242, 7133, 20);
        }

        public static global::System.String Text243()
        {
            return Cache[243] ?? DecodeAndCache(243, 7153, 4);
        }

        public static global::System.String Text244()
        {
            return Cache[244] ?? DecodeAndCache(244, 7157, 30);
        }

        public static global::System.String Text245()
        {
            return Cache[245] ?? DecodeAndCache(245, 7187, 13);
        }

        public static global::System.String Text246()
        {
            return Cache[246] ?? DecodeAndCache(246, 7200, 23);
        }

        public static global::System.String Text247()
        {
            return Cache[247] ?? DecodeAndCache(247, 7223, 81);
        }

        public static global::System.String Text248()
        {
            return Cache[248] ?? DecodeAndCache(248, 7304, 26);
        }

        public static global::System.String Text249()
        {
            // Bytes 7330 through 7432, 103 in all, the first span in this stretch to exceed 100
            // bytes; Text250 begins at 7433.
            return Cache[249] ?? DecodeAndCache(249, 7330, 103);
        }

        public static global::System.String Text250()
        {
            return Cache[250] ?? DecodeAndCache(250, 7433, 11);
        }

        public static global::System.String Text251()
        {
            return Cache[251] ?? DecodeAndCache(251, 7444, 17);
        }

        public static global::System.String Text252()
        {
            return Cache[252] ?? DecodeAndCache(252, 7461, 51);
        }

        public static global::System.String Text253()
        {
            return Cache[253] ?? DecodeAndCache(253, 7512, 42);
        }

        public static global::System.String Text254()
        {
            return Cache[254] ?? DecodeAndCache(254, 7554, 6);
        }

        public static global::System.String Text255()
        {
            // Thirteen bytes, 7560 through 7572, followed by Text256 at 7573.
            return Cache[255] ?? DecodeAndCache(255, 7560, 13);
        }

        public static global::System.String Text256()
        {
            return Cache[256] ?? DecodeAndCache(256, 7573, 53);
        }

        public static global::System.String Text257()
        {
            return Cache[257] ?? DecodeAndCache(257, 7626, 24);
        }

        public static global::System.String Text258()
        {
            return Cache[258] ?? DecodeAndCache(258, 7650, 17);
        }

        public static global::System.String Text259()
        {
            // Bytes 7667 through 7780, 114 in all; 7667 + 114 = 7781 is Text260's offset.
            return Cache[259] ?? DecodeAndCache(259, 7667, 114);
        }

        public static global::System.String Text260()
        {
            return Cache[260] ?? DecodeAndCache(260, 7781, 8);
        }

        public static global::System.String Text261()
        {
            return Cache[261] ?? DecodeAndCache(261, 7789, 14);
        }

        public static global::System.String Text262()
        {
            return Cache[262] ?? DecodeAndCache(262, 7803, 15);
        }

        public static global::System.String Text263()
        {
            return Cache[263] ?? DecodeAndCache(263, 7818, 78);
        }

        public static global::System.String Text264()
        {
            return Cache[264] ?? DecodeAndCache(264, 7896, 45);
        }

        public static global::System.String Text265()
        {
            return Cache[265] ?? DecodeAndCache(265, 7941, 10);
        }

        public static global::System.String Text266()
        {
            // Two bytes, 7951 and 7952, with Text267 starting at 7953.
            return Cache[266] ?? DecodeAndCache(266, 7951, 2);
        }

        public static global::System.String Text267()
        {
            return Cache[267] ?? DecodeAndCache(267, 7953, 4);
        }

        public static global::System.String Text268()
        {
            return Cache[268] ?? DecodeAndCache(268, 7957, 8);
        }

        public static global::System.String Text269()
        {
            return Cache[269] ?? DecodeAndCache(269, 7965, 6);
        }

        public static global::System.String Text270()
        {
            return Cache[270] ?? DecodeAndCache(270, 7971, 11);
        }

        public static global::System.String Text271()
        {
            return Cache[271] ?? DecodeAndCache(271, 7982, 17);
        }

        public static global::System.String Text272()
        {
            return Cache[272] ?? DecodeAndCache(272, 7999, 73);
        }

        public static global::System.String Text273()
        {
            return Cache[273] ?? DecodeAndCache(273, 8072, 25);
        }

        public static global::System.String Text274()
        {
            // Ninety-two bytes from 8097 through 8188, followed by Text275 at 8189.
            return Cache[274] ?? DecodeAndCache(274, 8097, 92);
        }

        public static global::System.String Text275()
        {
            return Cache[275] ?? DecodeAndCache(275, 8189, 25);
        }

        public static global::System.String Text276()
        {
            // Covers 8214 through 8317, 104 bytes; the next span starts at 8318.
            return Cache[276] ?? DecodeAndCache(276, 8214, 104);
        }

        public static global::System.String Text277()
        {
            return Cache[277] ?? DecodeAndCache(277, 8318, 12);
        }

        public static global::System.String Text278()
        {
            return Cache[278] ?? DecodeAndCache(278, 8330, 50);
        }

        public static global::System.String Text279()
        {
            return Cache[279] ?? DecodeAndCache(279, 8380, 7);
        }

        public static global::System.String Text280()
        {
            return Cache[280] ?? DecodeAndCache(280, 8387, 16);
        }

        public static global::System.String Text281()
        {
            return Cache[281] ?? DecodeAndCache(281, 8403, 79);
        }

        public static global::System.String Text282()
        {
            return Cache[282] ?? DecodeAndCache(282, 8482, 29);
        }

        public static global::System.String Text283()
        {
            return Cache[283] ?? DecodeAndCache(283, 8511, 20);
        }

        public static global::System.String Text284()
        {
            return Cache[284] ?? DecodeAndCache(284, 8531, 29);
        }

        public static global::System.String Text285()
        {
            return Cache[285] ?? DecodeAndCache(285, 8560, 50);
        }

        public static global::System.String Text286()
        {
            return Cache[286] ?? DecodeAndCache(286, 8610, 51);
        }

        public static global::System.String Text287()
        {
            // Four bytes, 8661 through 8664; a four-byte span can also hold one four-byte UTF-8
            // sequence, which decodes to a surrogate pair, two UTF-16 characters.
            return Cache[287] ?? DecodeAndCache(287, 8661, 4);
        }

        public static global::System.String Text288()
        {
            return Cache[288] ?? DecodeAndCache(288, 8665, 29);
        }

        public static global::System.String Text289()
        {
            return Cache[289] ?? DecodeAndCache(289, 8694, 67);
        }

        public static global::System.String Text290()
        {
            return Cache[290] ?? DecodeAndCache(290, 8761, 8);
        }

        public static global::System.String Text291()
        {
            return Cache[291] ?? DecodeAndCache(291, 8769, 15);
        }

        public static global::System.String Text292()
        {
            return Cache[292] ?? DecodeAndCache(292, 8784, 13);
        }

        public static global::System.String Text293()
        {
            return Cache[293] ?? DecodeAndCache(293, 8797, 15);
        }

        public static global::System.String Text294()
        {
            return Cache[294] ?? DecodeAndCache(294, 8812, 53);
        }

        public static global::System.String Text295()
        {
            return Cache[295] ?? DecodeAndCache(295, 8865, 62);
        }

        public static global::System.String Text296()
        {
            return Cache[296] ?? DecodeAndCache(296, 8927, 52);
        }

        public static global::System.String Text297()
        {
            return Cache[297] ?? DecodeAndCache(297, 8979, 42);
        }

        public static global::System.String Text298()
        {
            // Bytes 9021 through 9112, 92 in all, with Text299 at 9113.
            return Cache[298] ?? DecodeAndCache(298, 9021, 92);
        }

        public static global::System.String Text299()
        {
            return Cache[299] ?? DecodeAndCache(299, 9113, 78);
        }

        public static global::System.String Text300()
        {
            // A 156-byte span covering 9191 through 9346; 9191 + 156 = 9347 is where Text301
            // begins.
            return Cache[300] ?? DecodeAndCache(300, 9191, 156);
        }

        public static global::System.String Text301()
        {
            return Cache[301] ?? DecodeAndCache(301, 9347, 4);
        }

        public static global::System.String Text302()
        {
            return Cache[302] ?? DecodeAndCache(302, 9351, 15);
        }

        public static global::System.String Text303()
        {
            return Cache[303] ?? DecodeAndCache(303, 9366, 67);
        }

        public static global::System.String Text304()
        {
            // Two bytes, 9433 and 9434, followed by Text305 at 9435.
            return Cache[304] ?? DecodeAndCache(304, 9433, 2);
        }

        public static global::System.String Text305()
        {
            return Cache[305] ?? DecodeAndCache(305, 9435, 57);
        }

        public static global::System.String Text306()
        {
            return Cache[306] ?? DecodeAndCache(306, 9492, 48);
        }

        public static global::System.String Text307()
        {
            return Cache[307] ?? DecodeAndCache(307, 9540, 67);
        }

        public static global::System.String Text308()
        {
            return Cache[308] ?? DecodeAndCache(308, 9607, 82);
        }

        public static global::System.String Text309()
        {
            // Bytes 9689 through 9803, 115 in all; Text310 begins at 9804.
            return Cache[309] ?? DecodeAndCache(309, 9689, 115);
        }

        public static global::System.String Text310()
        {
            return Cache[310] ?? DecodeAndCache(310, 9804, 4);
        }

        public static global::System.String Text311()
        {
            return Cache[311] ?? DecodeAndCache(311, 9808, 39);
        }

        public static global::System.String Text312()
        {
            return Cache[312] ?? DecodeAndCache(312, 9847, 66);
        }

        public static global::System.String Text313()
        {
            return Cache[313] ?? DecodeAndCache(313, 9913, 8);
        }

        public static global::System.String Text314()
        {
            return Cache[314] ?? DecodeAndCache(314, 9921, 11);
        }

        public static global::System.String Text315()
        {
            return Cache[315] ?? DecodeAndCache(315, 9932, 13);
        }

        public static global::System.String Text316()
        {
            return Cache[316] ?? DecodeAndCache(316, 9945, 36);
        }

        public static global::System.String Text317()
        {
            return Cache[317] ?? DecodeAndCache(317, 9981, 61);
        }

        public static global::System.String Text318()
        {
            // The first five-digit offset, 10042, reading 16 bytes through 10057. Offsets and
            // lengths are Int32, so values this size need no special handling.
            return Cache[318] ?? DecodeAndCache(318, 10042, 16);
        }

        public static global::System.String Text319()
        {
            return Cache[319] ?? DecodeAndCache(319, 10058, 17);
        }

        public static global::System.String Text320()
        {
            return Cache[320] ?? DecodeAndCache(320, 10075, 6);
        }

        public static global::System.String Text321()
        {
            return Cache[321] ?? DecodeAndCache(321, 10081, 47);
        }

        public static global::System.String Text322()
        {
            return Cache[322] ?? DecodeAndCache(322, 10128, 42);
        }

        public static global::System.String Text323()
        {
            return Cache[323] ?? DecodeAndCache(323, 10170, 51);
        }

        public static global::System.String Text324()
        {
            return Cache[324] ?? DecodeAndCache(324, 10221, 14);
        }

        public static global::System.String Text325()
        {
            return Cache[325] ?? DecodeAndCache(325, 10235, 14);
        }

        public static global::System.String Text326()
        {
            return Cache[326] ?? DecodeAndCache(326, 10249, 7);
        }

        public static global::System.String Text327()
        {
            // Two bytes at 10256 and 10257, followed by Text328 at 10258.
            return Cache[327] ?? DecodeAndCache(327, 10256, 2);
        }

        public static global::System.String Text328()
        {
            return Cache[328] ?? DecodeAndCache(328, 10258, 17);
        }

        public static global::System.String Text329()
        {
            return Cache[329] ?? DecodeAndCache(329, 10275, 27);
        }

        public static global::System.String Text330()
        {
            return Cache[330] ?? DecodeAndCache(330, 10302, 51);
        }

        public static global::System.String Text331()
        {
            // Covers 10353 through 10494, 142 bytes; 10353 + 142 = 10495 is Text332's offset.
            return Cache[331] ?? DecodeAndCache(331, 10353, 142);
        }

        public static global::System.String Text332()
        {
            return Cache[332] ?? DecodeAndCache(332, 10495, 9);
        }

        public static global::System.String Text333()
        {
            // Sixty-four bytes from 10504 through 10567; Text334 reads another 64 right after.
            return Cache[333] ?? DecodeAndCache(333, 10504, 64);
        }

        public static global::System.String Text334()
        {
            // Bytes 10568 through 10631, followed by a six-byte span at 10632.
            return Cache[334] ?? DecodeAndCache(334, 10568, 64);
        }

        public static global::System.String Text335()
        {
            return Cache[335] ?? DecodeAndCache(335, 10632, 6);
        }

        public static global::System.String Text336()
        {
            // Bytes 10638 through 10701, 64 in all, just after Text335's six bytes ending at
            // 10637.
            return Cache[336] ?? DecodeAndCache(336, 10638, 64);
        }

        public static global::System.String Text337()
        {
            return Cache[337] ?? DecodeAndCache(337, 10702, 10);
        }

        public static global::System.String Text338()
        {
            // Covers 10712 through 10775, 64 bytes, starting after Text337's ten bytes at 10702
            // through 10711.
            return Cache[338] ?? DecodeAndCache(338, 10712, 64);
        }

        public static global::System.String Text339()
        {
            return Cache[339] ?? DecodeAndCache(339, 10776, 7);
        }

        public static global::System.String Text340()
        {
            return Cache[340] ?? DecodeAndCache(340, 10783, 44);
        }

        public static global::System.String Text341()
        {
            return Cache[341] ?? DecodeAndCache(341, 10827, 51);
        }

        public static global::System.String Text342()
        {
            return Cache[342] ?? DecodeAndCache(342, 10878, 47);
        }

        public static global::System.String Text343()
        {
            return Cache[343] ?? DecodeAndCache(343, 10925, 9);
        }

        public static global::System.String Text344()
        {
            // A single byte at 10934, with Text345 following at 10935.
            return Cache[344] ?? DecodeAndCache(344, 10934, 1);
        }

        public static global::System.String Text345()
        {
            return Cache[345] ?? DecodeAndCache(345, 10935, 7);
        }

        public static global::System.String Text346()
        {
            return Cache[346] ?? DecodeAndCache(346, 10942, 18);
        }

        public static global::System.String Text347()
        {
            return Cache[347] ?? DecodeAndCache(347, 10960, 26);
        }

        public static global::System.String Text348()
        {
            // Ninety-six bytes from 10986 through 11081; Text349 begins at 11082.
            return Cache[348] ?? DecodeAndCache(348, 10986, 96);
        }

        public static global::System.String Text349()
        {
            return Cache[349] ?? DecodeAndCache(349, 11082, 43);
        }

        public static global::System.String Text350()
        {
            return Cache[350] ?? DecodeAndCache(350, 11125, 8);
        }

        public static global::System.String Text351()
        {
            return Cache[351] ?? DecodeAndCache(351, 11133, 11);
        }

        public static global::System.String Text352()
        {
            return Cache[352] ?? DecodeAndCache(352, 11144, 33);
        }

        public static global::System.String Text353()
        {
            return Cache[353] ?? DecodeAndCache(353, 11177, 21);
        }

        public static global::System.String Text354()
        {
            return Cache[354] ?? DecodeAndCache(354, 11198, 23);
        }

        public static global::System.String Text355()
        {
            return Cache[355] ?? DecodeAndCache(355, 11221, 4);
        }

        public static global::System.String Text356()
        {
            return Cache[356] ?? DecodeAndCache(356, 11225, 39);
        }

        public static global::System.String Text357()
        {
            return Cache[357] ?? DecodeAndCache(357, 11264, 29);
        }

        public static global::System.String Text358()
        {
            // Bytes 11293 through 11381, 89 in all, followed by Text359 at 11382.
            return Cache[358] ?? DecodeAndCache(358, 11293, 89);
        }

        public static global::System.String Text359()
        {
            return Cache[359] ?? DecodeAndCache(359, 11382, 63);
        }

        public static global::System.String Text360()
        {
            return Cache[360] ?? DecodeAndCache(360, 11445, 84);
        }

        public static global::System.String Text361()
        {
            // Covers 11529 through 11643, 115 bytes, so Text362 starts at 11644.
            return Cache[361] ?? DecodeAndCache(361, 11529, 115);
        }

        public static global::System.String Text362()
        {
            return Cache[362] ?? DecodeAndCache(362, 11644, 55);
        }

        public static global::System.String Text363()
        {
            return Cache[363] ?? DecodeAndCache(363, 11699, 31);
        }

        public static global::System.String Text364()
        {
            return Cache[364] ?? DecodeAndCache(364, 11730, 5);
        }

        public static global::System.String Text365()
        {
            return Cache[365] ?? DecodeAndCache(365, 11735, 45);
        }

        public static global::System.String Text366()
        {
            // Three bytes, 11780 through 11782, followed by Text367 at 11783.
            return Cache[366] ?? DecodeAndCache(366, 11780, 3);
        }

        public static global::System.String Text367()
        {
            return Cache[367] ?? DecodeAndCache(367, 11783, 19);
        }

        public static global::System.String Text368()
        {
            return Cache[368] ?? DecodeAndCache(368, 11802, 34);
        }

        public static global::System.String Text369()
        {
            return Cache[369] ?? DecodeAndCache(369, 11836, 7);
        }

        public static global::System.String Text370()
        {
            return Cache[370] ?? DecodeAndCache(370, 11843, 37);
        }

        public static global::System.String Text371()
        {
            return Cache[371] ?? DecodeAndCache(371, 11880, 14);
        }

        public static global::System.String Text372()
        {
            // Forty-four bytes from 11894 through 11937; 11894 + 44 = 11938 is the offset of the
            // final span.
            return Cache[372] ?? DecodeAndCache(372, 11894, 44);
        }

        public static global::System.String Text373()
        {
            // The last span: 51 bytes from 11938 through 11988. This sets the minimum EncodedData
            // length of 11989 bytes, and slot 373 sets the minimum Cache length of 374.
            return Cache[373] ?? DecodeAndCache(373, 11938, 51);
        }
    }
}

/*
 * Hands out the strings of slots 748 to 855, one static accessor per slot, all built the same way.
 * Each accessor returns the slot's entry in the shared Cache array when that entry is not null.
 * Otherwise it calls DecodeAndCache with three values: the slot number, the byte offset of the
 * slot's block and the length 16. It then returns what that call gives. The offset of slot n is
 * 21272 + (n - 748) * 16, so the blocks sit in slot order. Removing an accessor or changing a
 * block's length means moving the offsets of every slot after it.
 */
namespace App.Localization;

internal partial class StringTable
{
	/// <summary>
	/// Returns text 748, in the shape of the accessors before it: slots 748 to 855, one accessor per
	/// index. Their data is not in this repository, so their spans here are placeholders: each is
	/// 16 bytes, packed end to end from 21272, where CachedString747's block ends. The last ends at
	/// 21272 + 108 * 16 = 23000, so EncodedData must be at least that long and Cache at least 856
	/// slots.
	/// </summary>
	public static string GetString748()
	{
		// Cache[748] and the first argument name the same slot; if they differed, the accessor
		// would test one slot while asking DecodeAndCache for another. The ?? operator tests only
		// for null, so while the slot holds null every call goes to DecodeAndCache again.
		return Cache[748] ?? DecodeAndCache(748, 21272, 16);
	}

	public static string GetString749()
	{
		// Offset 21288 = 21272 + 1 * 16: this block starts where slot 748's block ends, with no
		// gap between them.
		return Cache[749] ?? DecodeAndCache(749, 21288, 16);
	}

	public static string GetString750()
	{
		return Cache[750] ?? DecodeAndCache(750, 21304, 16);
	}

	public static string GetString751()
	{
		return Cache[751] ?? DecodeAndCache(751, 21320, 16);
	}

	public static string GetString752()
	{
		return Cache[752] ?? DecodeAndCache(752, 21336, 16);
	}

	public static string GetString753()
	{
		return Cache[753] ?? DecodeAndCache(753, 21352, 16);
	}

	public static string GetString754()
	{
		// Slot 754 is six slots past 748, so 21272 + 6 * 16 = 21368. Checking an offset this way
		// catches a typo that would make two blocks overlap.
		return Cache[754] ?? DecodeAndCache(754, 21368, 16);
	}

	public static string GetString755()
	{
		return Cache[755] ?? DecodeAndCache(755, 21384, 16);
	}

	public static string GetString756()
	{
		return Cache[756] ?? DecodeAndCache(756, 21400, 16);
	}

	public static string GetString757()
	{
		return Cache[757] ?? DecodeAndCache(757, 21416, 16);
	}

	public static string GetString758()
	{
		return Cache[758] ?? DecodeAndCache(758, 21432, 16);
	}

	public static string GetString759()
	{
		return Cache[759] ?? DecodeAndCache(759, 21448, 16);
	}

	public static string GetString760()
	{
		// 21272 + 12 * 16 = 21464. The length argument here is 16, as in every accessor of this
		// span, and that is what keeps the offset formula exact.
		return Cache[760] ?? DecodeAndCache(760, 21464, 16);
	}

	public static string GetString761()
	{
		return Cache[761] ?? DecodeAndCache(761, 21480, 16);
	}

	public static string GetString762()
	{
		return Cache[762] ?? DecodeAndCache(762, 21496, 16);
	}

	public static string GetString763()
	{
		return Cache[763] ?? DecodeAndCache(763, 21512, 16);
	}

	public static string GetString764()
	{
		return Cache[764] ?? DecodeAndCache(764, 21528, 16);
	}

	public static string GetString765()
	{
		return Cache[765] ?? DecodeAndCache(765, 21544, 16);
	}

	public static string GetString766()
	{
		return Cache[766] ?? DecodeAndCache(766, 21560, 16);
	}

	public static string GetString767()
	{
		return Cache[767] ?? DecodeAndCache(767, 21576, 16);
	}

	public static string GetString768()
	{
		return Cache[768] ?? DecodeAndCache(768, 21592, 16);
	}

	public static string GetString769()
	{
		return Cache[769] ?? DecodeAndCache(769, 21608, 16);
	}

	public static string GetString770()
	{
		// 21272 + 22 * 16 = 21624. The accessor keeps no state of its own; the only thing it
		// shares with the others is Cache, which it reaches only through its own slot number.
		return Cache[770] ?? DecodeAndCache(770, 21624, 16);
	}

	public static string GetString771()
	{
		return Cache[771] ?? DecodeAndCache(771, 21640, 16);
	}

	public static string GetString772()
	{
		return Cache[772] ?? DecodeAndCache(772, 21656, 16);
	}

	public static string GetString773()
	{
		return Cache[773] ?? DecodeAndCache(773, 21672, 16);
	}

	public static string GetString774()
	{
		return Cache[774] ?? DecodeAndCache(774, 21688, 16);
	}

	public static string GetString775()
	{
		return Cache[775] ?? DecodeAndCache(775, 21704, 16);
	}

	public static string GetString776()
	{
		return Cache[776] ?? DecodeAndCache(776, 21720, 16);
	}

	public static string GetString777()
	{
		return Cache[777] ?? DecodeAndCache(777, 21736, 16);
	}

	public static string GetString778()
	{
		return Cache[778] ?? DecodeAndCache(778, 21752, 16);
	}

	public static string GetString779()
	{
		return Cache[779] ?? DecodeAndCache(779, 21768, 16);
	}

	public static string GetString780()
	{
		// 32 slots past 748 gives 21272 + 512 = 21784. An accessor copied from its neighbour
		// without raising both the slot number and the offset would read the neighbour's block.
		return Cache[780] ?? DecodeAndCache(780, 21784, 16);
	}

	public static string GetString781()
	{
		return Cache[781] ?? DecodeAndCache(781, 21800, 16);
	}

	public static string GetString782()
	{
		return Cache[782] ?? DecodeAndCache(782, 21816, 16);
	}

	public static string GetString783()
	{
		return Cache[783] ?? DecodeAndCache(783, 21832, 16);
	}

	public static string GetString784()
	{
		return Cache[784] ?? DecodeAndCache(784, 21848, 16);
	}

	public static string GetString785()
	{
		return Cache[785] ?? DecodeAndCache(785, 21864, 16);
	}

	public static string GetString786()
	{
		return Cache[786] ?? DecodeAndCache(786, 21880, 16);
	}

	public static string GetString787()
	{
		return Cache[787] ?? DecodeAndCache(787, 21896, 16);
	}

	public static string GetString788()
	{
		return Cache[788] ?? DecodeAndCache(788, 21912, 16);
	}

	public static string GetString789()
	{
		return Cache[789] ?? DecodeAndCache(789, 21928, 16);
	}

	public static string GetString790()
	{
		// 42 * 16 = 672, so 21272 + 672 = 21944. Until its slot in Cache holds a value, every call
		// to this accessor reaches DecodeAndCache, not just the first one.
		return Cache[790] ?? DecodeAndCache(790, 21944, 16);
	}

	public static string GetString791()
	{
		return Cache[791] ?? DecodeAndCache(791, 21960, 16);
	}

	public static string GetString792()
	{
		return Cache[792] ?? DecodeAndCache(792, 21976, 16);
	}

	public static string GetString793()
	{
		return Cache[793] ?? DecodeAndCache(793, 21992, 16);
	}

	public static string GetString794()
	{
		return Cache[794] ?? DecodeAndCache(794, 22008, 16);
	}

	public static string GetString795()
	{
		return Cache[795] ?? DecodeAndCache(795, 22024, 16);
	}

	public static string GetString796()
	{
		return Cache[796] ?? DecodeAndCache(796, 22040, 16);
	}

	public static string GetString797()
	{
		return Cache[797] ?? DecodeAndCache(797, 22056, 16);
	}

	public static string GetString798()
	{
		return Cache[798] ?? DecodeAndCache(798, 22072, 16);
	}

	public static string GetString799()
	{
		return Cache[799] ?? DecodeAndCache(799, 22088, 16);
	}

	public static string GetString800()
	{
		// Slot 800 sits 52 slots in, so its block starts at 21272 + 832 = 22104 and ends at 22120,
		// which is the next accessor's offset.
		return Cache[800] ?? DecodeAndCache(800, 22104, 16);
	}

	public static string GetString801()
	{
		return Cache[801] ?? DecodeAndCache(801, 22120, 16);
	}

	public static string GetString802()
	{
		return Cache[802] ?? DecodeAndCache(802, 22136, 16);
	}

	public static string GetString803()
	{
		return Cache[803] ?? DecodeAndCache(803, 22152, 16);
	}

	public static string GetString804()
	{
		return Cache[804] ?? DecodeAndCache(804, 22168, 16);
	}

	public static string GetString805()
	{
		return Cache[805] ?? DecodeAndCache(805, 22184, 16);
	}

	public static string GetString806()
	{
		return Cache[806] ?? DecodeAndCache(806, 22200, 16);
	}

	public static string GetString807()
	{
		return Cache[807] ?? DecodeAndCache(807, 22216, 16);
	}

	public static string GetString808()
	{
		return Cache[808] ?? DecodeAndCache(808, 22232, 16);
	}

	public static string GetString809()
	{
		return Cache[809] ?? DecodeAndCache(809, 22248, 16);
	}

	public static string GetString810()
	{
		// Slot 810 is 62 slots in: 21272 + 992 = 22264, so the block covers bytes 22264 through
		// 22279.
		return Cache[810] ?? DecodeAndCache(810, 22264, 16);
	}

	public static string GetString811()
	{
		return Cache[811] ?? DecodeAndCache(811, 22280, 16);
	}

	public static string GetString812()
	{
		return Cache[812] ?? DecodeAndCache(812, 22296, 16);
	}

	public static string GetString813()
	{
		return Cache[813] ?? DecodeAndCache(813, 22312, 16);
	}

	public static string GetString814()
	{
		return Cache[814] ?? DecodeAndCache(814, 22328, 16);
	}

	public static string GetString815()
	{
		return Cache[815] ?? DecodeAndCache(815, 22344, 16);
	}

	public static string GetString816()
	{
		return Cache[816] ?? DecodeAndCache(816, 22360, 16);
	}

	public static string GetString817()
	{
		return Cache[817] ?? DecodeAndCache(817, 22376, 16);
	}

	public static string GetString818()
	{
		return Cache[818] ?? DecodeAndCache(818, 22392, 16);
	}

	public static string GetString819()
	{
		return Cache[819] ?? DecodeAndCache(819, 22408, 16);
	}

	public static string GetString820()
	{
		// 21272 + 72 * 16 = 22424. The offsets of any two accessors n slots apart differ by
		// exactly 16n; here the gap is 320 from slot 800's 22104.
		return Cache[820] ?? DecodeAndCache(820, 22424, 16);
	}

	public static string GetString821()
	{
		return Cache[821] ?? DecodeAndCache(821, 22440, 16);
	}

	public static string GetString822()
	{
		return Cache[822] ?? DecodeAndCache(822, 22456, 16);
	}

	public static string GetString823()
	{
		return Cache[823] ?? DecodeAndCache(823, 22472, 16);
	}

	public static string GetString824()
	{
		return Cache[824] ?? DecodeAndCache(824, 22488, 16);
	}

	public static string GetString825()
	{
		return Cache[825] ?? DecodeAndCache(825, 22504, 16);
	}

	public static string GetString826()
	{
		return Cache[826] ?? DecodeAndCache(826, 22520, 16);
	}

	public static string GetString827()
	{
		return Cache[827] ?? DecodeAndCache(827, 22536, 16);
	}

	public static string GetString828()
	{
		return Cache[828] ?? DecodeAndCache(828, 22552, 16);
	}

	public static string GetString829()
	{
		return Cache[829] ?? DecodeAndCache(829, 22568, 16);
	}

	public static string GetString830()
	{
		// 82 slots in, 21272 + 1312 = 22584. The slot number and the offset are constants, so
		// every call reads the same block.
		return Cache[830] ?? DecodeAndCache(830, 22584, 16);
	}

	public static string GetString831()
	{
		return Cache[831] ?? DecodeAndCache(831, 22600, 16);
	}

	public static string GetString832()
	{
		return Cache[832] ?? DecodeAndCache(832, 22616, 16);
	}

	public static string GetString833()
	{
		return Cache[833] ?? DecodeAndCache(833, 22632, 16);
	}

	public static string GetString834()
	{
		return Cache[834] ?? DecodeAndCache(834, 22648, 16);
	}

	public static string GetString835()
	{
		return Cache[835] ?? DecodeAndCache(835, 22664, 16);
	}

	public static string GetString836()
	{
		return Cache[836] ?? DecodeAndCache(836, 22680, 16);
	}

	public static string GetString837()
	{
		return Cache[837] ?? DecodeAndCache(837, 22696, 16);
	}

	public static string GetString838()
	{
		return Cache[838] ?? DecodeAndCache(838, 22712, 16);
	}

	public static string GetString839()
	{
		return Cache[839] ?? DecodeAndCache(839, 22728, 16);
	}

	public static string GetString840()
	{
		// 21272 + 92 * 16 = 22744, and the block ends at 22760, where slot 841's block starts.
		return Cache[840] ?? DecodeAndCache(840, 22744, 16);
	}

	public static string GetString841()
	{
		return Cache[841] ?? DecodeAndCache(841, 22760, 16);
	}

	public static string GetString842()
	{
		return Cache[842] ?? DecodeAndCache(842, 22776, 16);
	}

	public static string GetString843()
	{
		return Cache[843] ?? DecodeAndCache(843, 22792, 16);
	}

	public static string GetString844()
	{
		return Cache[844] ?? DecodeAndCache(844, 22808, 16);
	}

	public static string GetString845()
	{
		return Cache[845] ?? DecodeAndCache(845, 22824, 16);
	}

	public static string GetString846()
	{
		return Cache[846] ?? DecodeAndCache(846, 22840, 16);
	}

	public static string GetString847()
	{
		return Cache[847] ?? DecodeAndCache(847, 22856, 16);
	}

	public static string GetString848()
	{
		return Cache[848] ?? DecodeAndCache(848, 22872, 16);
	}

	public static string GetString849()
	{
		return Cache[849] ?? DecodeAndCache(849, 22888, 16);
	}

	public static string GetString850()
	{
		return Cache[850] ?? DecodeAndCache(850, 22904, 16);
	}

	public static string GetString851()
	{
		return Cache[851] ?? DecodeAndCache(851, 22920, 16);
	}

	public static string GetString852()
	{
		return Cache[852] ?? DecodeAndCache(852, 22936, 16);
	}

	public static string GetString853()
	{
		return Cache[853] ?? DecodeAndCache(853, 22952, 16);
	}

	public static string GetString854()
	{
		// 106 slots in: 21272 + 1696 = 22968, so this block ends exactly where slot 855's block
		// begins.
		return Cache[854] ?? DecodeAndCache(854, 22968, 16);
	}

	public static string GetString855()
	{
		// The last accessor is 107 slots in: 21272 + 1712 = 22984. Its block's end is the only one
		// that no other accessor starts from, so a new slot 856 would start there.
		return Cache[855] ?? DecodeAndCache(855, 22984, 16);
	}
}

/*
 * Provides StringTable entries 374 through 747 as static accessors, each reading the Cache slot
 * with its own number and returning that value when it is non-null. On a null slot the accessor
 * calls DecodeAndCache with three integers, the entry number, a start position and a width, and
 * returns that call's result. The starts form one unbroken chain, each equal to the previous start
 * plus the previous width, from 11989 for entry 374 to 21199 plus 73, or 21272, after entry 747.
 * No accessor calls another, so they can be called in any order.
 */
namespace App.Localization;

internal partial class StringTable
{
	/// <summary>
	/// Entry 374 is the lowest number read here, so 11989 is the earliest start position passed to
	/// DecodeAndCache in this file.
	/// </summary>
	public static string CachedString374()
	{
		// The ?? operator evaluates DecodeAndCache only when Cache[374] is null; a non-null slot
		// is returned with no further work, so later calls after a fill cost one indexed read.
		return Cache[374] ?? DecodeAndCache(374, 11989, 19);
	}

	/// <summary>
	/// Worked chain step: entry 374 starts at 11989 with width 19, and 11989 + 19 = 12008, which is
	/// exactly the start this accessor passes.
	/// </summary>
	public static string CachedString375()
	{
		// The first argument and the Cache index must stay the same number, 375 here; if they
		// differ, this method checks one slot but asks DecodeAndCache about another entry.
		return Cache[375] ?? DecodeAndCache(375, 12008, 62);
	}

	public static string CachedString376()
	{
		// 12070 is 12008 + 62, the end of entry 375; adding this width of 7 gives 12077, the start
		// used by entry 377.
		return Cache[376] ?? DecodeAndCache(376, 12070, 7);
	}

	public static string CachedString377()
	{
		// To keep the chain unbroken, changing any width shifts every later start by the same
		// difference: widening this entry from 63 to 64 would move entry 378 from 12140 to 12141
		// and so on to the end.
		return Cache[377] ?? DecodeAndCache(377, 12077, 63);
	}

	public static string CachedString378()
	{
		return Cache[378] ?? DecodeAndCache(378, 12140, 57);
	}

	public static string CachedString379()
	{
		// Width 88 carries the chain from 12197 to 12285, the start of entry 380, one of the wider
		// spans in the first part of the file.
		return Cache[379] ?? DecodeAndCache(379, 12197, 88);
	}

	public static string CachedString380()
	{
		return Cache[380] ?? DecodeAndCache(380, 12285, 32);
	}

	public static string CachedString381()
	{
		// 12317 is 12285 + 32 from entry 380; with width 48 this entry ends at 12365, where entry
		// 382 begins.
		return Cache[381] ?? DecodeAndCache(381, 12317, 48);
	}

	public static string CachedString382()
	{
		return Cache[382] ?? DecodeAndCache(382, 12365, 10);
	}

	public static string CachedString383()
	{
		// A short span: 12375 + 4 = 12379, the start passed by entry 384.
		return Cache[383] ?? DecodeAndCache(383, 12375, 4);
	}

	public static string CachedString384()
	{
		// 12379 + 35 = 12414, so entry 385 picks up exactly where this span stops, with no gap or
		// overlap between them.
		return Cache[384] ?? DecodeAndCache(384, 12379, 35);
	}

	public static string CachedString385()
	{
		return Cache[385] ?? DecodeAndCache(385, 12414, 15);
	}

	public static string CachedString386()
	{
		return Cache[386] ?? DecodeAndCache(386, 12429, 22);
	}

	public static string CachedString387()
	{
		return Cache[387] ?? DecodeAndCache(387, 12451, 34);
	}

	public static string CachedString388()
	{
		return Cache[388] ?? DecodeAndCache(388, 12485, 35);
	}

	public static string CachedString389()
	{
		// Width 68 runs from 12520 to 12588, the start of entry 390.
		return Cache[389] ?? DecodeAndCache(389, 12520, 68);
	}

	public static string CachedString390()
	{
		return Cache[390] ?? DecodeAndCache(390, 12588, 36);
	}

	public static string CachedString391()
	{
		// Width 2 here and again for entry 394; 12624 + 2 = 12626, the next start.
		return Cache[391] ?? DecodeAndCache(391, 12624, 2);
	}

	public static string CachedString392()
	{
		return Cache[392] ?? DecodeAndCache(392, 12626, 27);
	}

	public static string CachedString393()
	{
		return Cache[393] ?? DecodeAndCache(393, 12653, 32);
	}

	public static string CachedString394()
	{
		// Entry 394 also has width 2: 12685 + 2 = 12687, the start of entry 395.
		return Cache[394] ?? DecodeAndCache(394, 12685, 2);
	}

	public static string CachedString395()
	{
		// 12687 + 66 = 12753, where entry 396 begins.
		return Cache[395] ?? DecodeAndCache(395, 12687, 66);
	}

	public static string CachedString396()
	{
		return Cache[396] ?? DecodeAndCache(396, 12753, 25);
	}

	public static string CachedString397()
	{
		return Cache[397] ?? DecodeAndCache(397, 12778, 36);
	}

	public static string CachedString398()
	{
		// 12814 + 44 = 12858, matching the start given for entry 399.
		return Cache[398] ?? DecodeAndCache(398, 12814, 44);
	}

	public static string CachedString399()
	{
		return Cache[399] ?? DecodeAndCache(399, 12858, 35);
	}

	public static string CachedString400()
	{
		// Entry 400 covers 12893 up to 12930, the start of entry 401, a width of 37.
		return Cache[400] ?? DecodeAndCache(400, 12893, 37);
	}

	public static string CachedString401()
	{
		return Cache[401] ?? DecodeAndCache(401, 12930, 7);
	}

	public static string CachedString402()
	{
		return Cache[402] ?? DecodeAndCache(402, 12937, 25);
	}

	public static string CachedString403()
	{
		// Entries 403 and 404 both have width 8: 12962 to 12970 to 12978, where entry 405 starts.
		return Cache[403] ?? DecodeAndCache(403, 12962, 8);
	}

	public static string CachedString404()
	{
		return Cache[404] ?? DecodeAndCache(404, 12970, 8);
	}

	public static string CachedString405()
	{
		return Cache[405] ?? DecodeAndCache(405, 12978, 13);
	}

	public static string CachedString406()
	{
		return Cache[406] ?? DecodeAndCache(406, 12991, 31);
	}

	public static string CachedString407()
	{
		return Cache[407] ?? DecodeAndCache(407, 13022, 6);
	}

	public static string CachedString408()
	{
		return Cache[408] ?? DecodeAndCache(408, 13028, 11);
	}

	public static string CachedString409()
	{
		// Width 4 takes the chain from 13039 to 13043, the start of entry 410.
		return Cache[409] ?? DecodeAndCache(409, 13039, 4);
	}

	public static string CachedString410()
	{
		return Cache[410] ?? DecodeAndCache(410, 13043, 45);
	}

	public static string CachedString411()
	{
		// 13088 + 64 = 13152, the start passed by entry 412.
		return Cache[411] ?? DecodeAndCache(411, 13088, 64);
	}

	public static string CachedString412()
	{
		return Cache[412] ?? DecodeAndCache(412, 13152, 55);
	}

	public static string CachedString413()
	{
		return Cache[413] ?? DecodeAndCache(413, 13207, 34);
	}

	public static string CachedString414()
	{
		return Cache[414] ?? DecodeAndCache(414, 13241, 45);
	}

	public static string CachedString415()
	{
		return Cache[415] ?? DecodeAndCache(415, 13286, 10);
	}

	public static string CachedString416()
	{
		return Cache[416] ?? DecodeAndCache(416, 13296, 38);
	}

	public static string CachedString417()
	{
		// Width 65 spans 13334 to 13399; entry 418 then adds only 7, reaching 13406.
		return Cache[417] ?? DecodeAndCache(417, 13334, 65);
	}

	public static string CachedString418()
	{
		return Cache[418] ?? DecodeAndCache(418, 13399, 7);
	}

	public static string CachedString419()
	{
		// Entries 419 and 420 share width 55, so their starts step 13406, 13461, 13516 in equal
		// strides.
		return Cache[419] ?? DecodeAndCache(419, 13406, 55);
	}

	public static string CachedString420()
	{
		return Cache[420] ?? DecodeAndCache(420, 13461, 55);
	}

	public static string CachedString421()
	{
		return Cache[421] ?? DecodeAndCache(421, 13516, 40);
	}

	public static string CachedString422()
	{
		return Cache[422] ?? DecodeAndCache(422, 13556, 9);
	}

	public static string CachedString423()
	{
		return Cache[423] ?? DecodeAndCache(423, 13565, 6);
	}

	public static string CachedString424()
	{
		return Cache[424] ?? DecodeAndCache(424, 13571, 26);
	}

	public static string CachedString425()
	{
		return Cache[425] ?? DecodeAndCache(425, 13597, 8);
	}

	public static string CachedString426()
	{
		return Cache[426] ?? DecodeAndCache(426, 13605, 40);
	}

	public static string CachedString427()
	{
		return Cache[427] ?? DecodeAndCache(427, 13645, 45);
	}

	public static string CachedString428()
	{
		return Cache[428] ?? DecodeAndCache(428, 13690, 34);
	}

	public static string CachedString429()
	{
		return Cache[429] ?? DecodeAndCache(429, 13724, 15);
	}

	public static string CachedString430()
	{
		return Cache[430] ?? DecodeAndCache(430, 13739, 31);
	}

	public static string CachedString431()
	{
		return Cache[431] ?? DecodeAndCache(431, 13770, 13);
	}

	public static string CachedString432()
	{
		return Cache[432] ?? DecodeAndCache(432, 13783, 18);
	}

	public static string CachedString433()
	{
		// 13801 + 4 = 13805, the start of entry 434.
		return Cache[433] ?? DecodeAndCache(433, 13801, 4);
	}

	public static string CachedString434()
	{
		return Cache[434] ?? DecodeAndCache(434, 13805, 12);
	}

	public static string CachedString435()
	{
		return Cache[435] ?? DecodeAndCache(435, 13817, 9);
	}

	public static string CachedString436()
	{
		return Cache[436] ?? DecodeAndCache(436, 13826, 22);
	}

	public static string CachedString437()
	{
		// One of the longer spans: 13848 + 78 = 13926, where entry 438 begins.
		return Cache[437] ?? DecodeAndCache(437, 13848, 78);
	}

	public static string CachedString438()
	{
		return Cache[438] ?? DecodeAndCache(438, 13926, 8);
	}

	public static string CachedString439()
	{
		return Cache[439] ?? DecodeAndCache(439, 13934, 50);
	}

	public static string CachedString440()
	{
		return Cache[440] ?? DecodeAndCache(440, 13984, 22);
	}

	public static string CachedString441()
	{
		// 14006 + 55 = 14061, picked up by entry 442.
		return Cache[441] ?? DecodeAndCache(441, 14006, 55);
	}

	public static string CachedString442()
	{
		return Cache[442] ?? DecodeAndCache(442, 14061, 32);
	}

	public static string CachedString443()
	{
		return Cache[443] ?? DecodeAndCache(443, 14093, 7);
	}

	public static string CachedString444()
	{
		return Cache[444] ?? DecodeAndCache(444, 14100, 7);
	}

	public static string CachedString445()
	{
		return Cache[445] ?? DecodeAndCache(445, 14107, 18);
	}

	public static string CachedString446()
	{
		// Width 92 carries the chain from 14125 to 14217, the start of entry 447.
		return Cache[446] ?? DecodeAndCache(446, 14125, 92);
	}

	public static string CachedString447()
	{
		return Cache[447] ?? DecodeAndCache(447, 14217, 14);
	}

	public static string CachedString448()
	{
		return Cache[448] ?? DecodeAndCache(448, 14231, 22);
	}

	public static string CachedString449()
	{
		// Entries 449 and 450 together run 14253 + 69 = 14322, then 14322 + 60 = 14382.
		return Cache[449] ?? DecodeAndCache(449, 14253, 69);
	}

	public static string CachedString450()
	{
		return Cache[450] ?? DecodeAndCache(450, 14322, 60);
	}

	public static string CachedString451()
	{
		return Cache[451] ?? DecodeAndCache(451, 14382, 10);
	}

	public static string CachedString452()
	{
		return Cache[452] ?? DecodeAndCache(452, 14392, 30);
	}

	public static string CachedString453()
	{
		return Cache[453] ?? DecodeAndCache(453, 14422, 10);
	}

	public static string CachedString454()
	{
		return Cache[454] ?? DecodeAndCache(454, 14432, 8);
	}

	public static string CachedString455()
	{
		return Cache[455] ?? DecodeAndCache(455, 14440, 11);
	}

	public static string CachedString456()
	{
		return Cache[456] ?? DecodeAndCache(456, 14451, 10);
	}

	public static string CachedString457()
	{
		// 14461 + 4 = 14465, the start of entry 458.
		return Cache[457] ?? DecodeAndCache(457, 14461, 4);
	}

	public static string CachedString458()
	{
		// Width 1, the smallest width used anywhere here: 14465 + 1 = 14466, the start of entry
		// 459.
		return Cache[458] ?? DecodeAndCache(458, 14465, 1);
	}

	public static string CachedString459()
	{
		// After the single-unit entry 458, this one adds 5 to reach 14471.
		return Cache[459] ?? DecodeAndCache(459, 14466, 5);
	}

	public static string CachedString460()
	{
		return Cache[460] ?? DecodeAndCache(460, 14471, 8);
	}

	public static string CachedString461()
	{
		return Cache[461] ?? DecodeAndCache(461, 14479, 5);
	}

	public static string CachedString462()
	{
		return Cache[462] ?? DecodeAndCache(462, 14484, 6);
	}

	public static string CachedString463()
	{
		return Cache[463] ?? DecodeAndCache(463, 14490, 14);
	}

	public static string CachedString464()
	{
		return Cache[464] ?? DecodeAndCache(464, 14504, 16);
	}

	public static string CachedString465()
	{
		return Cache[465] ?? DecodeAndCache(465, 14520, 13);
	}

	public static string CachedString466()
	{
		return Cache[466] ?? DecodeAndCache(466, 14533, 27);
	}

	public static string CachedString467()
	{
		return Cache[467] ?? DecodeAndCache(467, 14560, 13);
	}

	public static string CachedString468()
	{
		// Another width of 1: 14573 + 1 = 14574, the start given for entry 469.
		return Cache[468] ?? DecodeAndCache(468, 14573, 1);
	}

	public static string CachedString469()
	{
		return Cache[469] ?? DecodeAndCache(469, 14574, 8);
	}

	public static string CachedString470()
	{
		return Cache[470] ?? DecodeAndCache(470, 14582, 7);
	}

	public static string CachedString471()
	{
		return Cache[471] ?? DecodeAndCache(471, 14589, 5);
	}

	public static string CachedString472()
	{
		return Cache[472] ?? DecodeAndCache(472, 14594, 10);
	}

	public static string CachedString473()
	{
		// 14604 + 2 = 14606, the start passed by entry 474.
		return Cache[473] ?? DecodeAndCache(473, 14604, 2);
	}

	public static string CachedString474()
	{
		return Cache[474] ?? DecodeAndCache(474, 14606, 9);
	}

	public static string CachedString475()
	{
		return Cache[475] ?? DecodeAndCache(475, 14615, 9);
	}

	public static string CachedString476()
	{
		// Width 37 goes from 14624 to 14661, where entry 477 starts.
		return Cache[476] ?? DecodeAndCache(476, 14624, 37);
	}

	public static string CachedString477()
	{
		return Cache[477] ?? DecodeAndCache(477, 14661, 9);
	}

	public static string CachedString478()
	{
		return Cache[478] ?? DecodeAndCache(478, 14670, 6);
	}

	public static string CachedString479()
	{
		// Width 113 is one of the two widest in this file, carrying the chain from 14676 to 14789,
		// the start of entry 480.
		return Cache[479] ?? DecodeAndCache(479, 14676, 113);
	}

	public static string CachedString480()
	{
		return Cache[480] ?? DecodeAndCache(480, 14789, 12);
	}

	public static string CachedString481()
	{
		// 14801 + 49 = 14850, matching entry 482.
		return Cache[481] ?? DecodeAndCache(481, 14801, 49);
	}

	public static string CachedString482()
	{
		return Cache[482] ?? DecodeAndCache(482, 14850, 9);
	}

	public static string CachedString483()
	{
		return Cache[483] ?? DecodeAndCache(483, 14859, 6);
	}

	public static string CachedString484()
	{
		return Cache[484] ?? DecodeAndCache(484, 14865, 7);
	}

	public static string CachedString485()
	{
		return Cache[485] ?? DecodeAndCache(485, 14872, 8);
	}

	public static string CachedString486()
	{
		return Cache[486] ?? DecodeAndCache(486, 14880, 10);
	}

	public static string CachedString487()
	{
		return Cache[487] ?? DecodeAndCache(487, 14890, 20);
	}

	public static string CachedString488()
	{
		// 14910 + 55 = 14965, the start passed by entry 489.
		return Cache[488] ?? DecodeAndCache(488, 14910, 55);
	}

	public static string CachedString489()
	{
		return Cache[489] ?? DecodeAndCache(489, 14965, 16);
	}

	public static string CachedString490()
	{
		return Cache[490] ?? DecodeAndCache(490, 14981, 26);
	}

	public static string CachedString491()
	{
		// Width 2 again: 15007 + 2 = 15009, the start of entry 492.
		return Cache[491] ?? DecodeAndCache(491, 15007, 2);
	}

	public static string CachedString492()
	{
		return Cache[492] ?? DecodeAndCache(492, 15009, 18);
	}

	public static string CachedString493()
	{
		return Cache[493] ?? DecodeAndCache(493, 15027, 11);
	}

	public static string CachedString494()
	{
		return Cache[494] ?? DecodeAndCache(494, 15038, 19);
	}

	public static string CachedString495()
	{
		// 15057 + 59 = 15116, where entry 496 begins.
		return Cache[495] ?? DecodeAndCache(495, 15057, 59);
	}

	public static string CachedString496()
	{
		return Cache[496] ?? DecodeAndCache(496, 15116, 20);
	}

	public static string CachedString497()
	{
		return Cache[497] ?? DecodeAndCache(497, 15136, 23);
	}

	public static string CachedString498()
	{
		return Cache[498] ?? DecodeAndCache(498, 15159, 21);
	}

	public static string CachedString499()
	{
		return Cache[499] ?? DecodeAndCache(499, 15180, 29);
	}

	public static string CachedString500()
	{
		return Cache[500] ?? DecodeAndCache(500, 15209, 25);
	}

	public static string CachedString501()
	{
		// 15234 + 83 = 15317, the start passed by entry 502.
		return Cache[501] ?? DecodeAndCache(501, 15234, 83);
	}

	public static string CachedString502()
	{
		return Cache[502] ?? DecodeAndCache(502, 15317, 19);
	}

	public static string CachedString503()
	{
		return Cache[503] ?? DecodeAndCache(503, 15336, 28);
	}

	public static string CachedString504()
	{
		return Cache[504] ?? DecodeAndCache(504, 15364, 9);
	}

	public static string CachedString505()
	{
		return Cache[505] ?? DecodeAndCache(505, 15373, 30);
	}

	public static string CachedString506()
	{
		return Cache[506] ?? DecodeAndCache(506, 15403, 19);
	}

	public static string CachedString507()
	{
		// Width 98 runs from 15422 to 15520, picked up by entry 508.
		return Cache[507] ?? DecodeAndCache(507, 15422, 98);
	}

	public static string CachedString508()
	{
		return Cache[508] ?? DecodeAndCache(508, 15520, 16);
	}

	public static string CachedString509()
	{
		return Cache[509] ?? DecodeAndCache(509, 15536, 14);
	}

	public static string CachedString510()
	{
		return Cache[510] ?? DecodeAndCache(510, 15550, 47);
	}

	public static string CachedString511()
	{
		return Cache[511] ?? DecodeAndCache(511, 15597, 4);
	}

	public static string CachedString512()
	{
		// 15601 + 53 = 15654, the start for entry 513.
		return Cache[512] ?? DecodeAndCache(512, 15601, 53);
	}

	public static string CachedString513()
	{
		return Cache[513] ?? DecodeAndCache(513, 15654, 9);
	}

	public static string CachedString514()
	{
		return Cache[514] ?? DecodeAndCache(514, 15663, 48);
	}

	public static string CachedString515()
	{
		return Cache[515] ?? DecodeAndCache(515, 15711, 40);
	}

	public static string CachedString516()
	{
		return Cache[516] ?? DecodeAndCache(516, 15751, 8);
	}

	public static string CachedString517()
	{
		return Cache[517] ?? DecodeAndCache(517, 15759, 4);
	}

	public static string CachedString518()
	{
		return Cache[518] ?? DecodeAndCache(518, 15763, 43);
	}

	public static string CachedString519()
	{
		// 15806 + 62 = 15868, where entry 520 begins.
		return Cache[519] ?? DecodeAndCache(519, 15806, 62);
	}

	public static string CachedString520()
	{
		return Cache[520] ?? DecodeAndCache(520, 15868, 45);
	}

	public static string CachedString521()
	{
		return Cache[521] ?? DecodeAndCache(521, 15913, 39);
	}

	public static string CachedString522()
	{
		// A width of exactly 100: 15952 + 100 = 16052, the start of entry 523.
		return Cache[522] ?? DecodeAndCache(522, 15952, 100);
	}

	public static string CachedString523()
	{
		// 16052 + 83 = 16135, matching entry 524.
		return Cache[523] ?? DecodeAndCache(523, 16052, 83);
	}

	public static string CachedString524()
	{
		return Cache[524] ?? DecodeAndCache(524, 16135, 51);
	}

	public static string CachedString525()
	{
		return Cache[525] ?? DecodeAndCache(525, 16186, 9);
	}

	public static string CachedString526()
	{
		return Cache[526] ?? DecodeAndCache(526, 16195, 49);
	}

	public static string CachedString527()
	{
		return Cache[527] ?? DecodeAndCache(527, 16244, 30);
	}

	public static string CachedString528()
	{
		return Cache[528] ?? DecodeAndCache(528, 16274, 9);
	}

	public static string CachedString529()
	{
		// 16283 + 65 = 16348, the start passed by entry 530.
		return Cache[529] ?? DecodeAndCache(529, 16283, 65);
	}

	public static string CachedString530()
	{
		return Cache[530] ?? DecodeAndCache(530, 16348, 36);
	}

	public static string CachedString531()
	{
		// 16384 + 16 = 16400, where entry 532 starts.
		return Cache[531] ?? DecodeAndCache(531, 16384, 16);
	}

	public static string CachedString532()
	{
		return Cache[532] ?? DecodeAndCache(532, 16400, 7);
	}

	public static string CachedString533()
	{
		// 16407 + 78 = 16485, the start of entry 534.
		return Cache[533] ?? DecodeAndCache(533, 16407, 78);
	}

	public static string CachedString534()
	{
		return Cache[534] ?? DecodeAndCache(534, 16485, 9);
	}

	public static string CachedString535()
	{
		return Cache[535] ?? DecodeAndCache(535, 16494, 37);
	}

	public static string CachedString536()
	{
		return Cache[536] ?? DecodeAndCache(536, 16531, 9);
	}

	public static string CachedString537()
	{
		return Cache[537] ?? DecodeAndCache(537, 16540, 30);
	}

	public static string CachedString538()
	{
		return Cache[538] ?? DecodeAndCache(538, 16570, 7);
	}

	public static string CachedString539()
	{
		// Entries 539, 540 and 541 step 16577, 16582, 16586 with widths 5, 4 and 11, ending at
		// 16597.
		return Cache[539] ?? DecodeAndCache(539, 16577, 5);
	}

	public static string CachedString540()
	{
		return Cache[540] ?? DecodeAndCache(540, 16582, 4);
	}

	public static string CachedString541()
	{
		return Cache[541] ?? DecodeAndCache(541, 16586, 11);
	}

	public static string CachedString542()
	{
		// 16597 + 2 = 16599; entry 543 then adds 5 to reach 16604.
		return Cache[542] ?? DecodeAndCache(542, 16597, 2);
	}

	public static string CachedString543()
	{
		return Cache[543] ?? DecodeAndCache(543, 16599, 5);
	}

	public static string CachedString544()
	{
		// Entries 544 through 550 all have width 2, so their starts climb by 2 from 16604 to
		// 16616, and seven such spans total 14, giving 16618 for entry 551.
		return Cache[544] ?? DecodeAndCache(544, 16604, 2);
	}

	public static string CachedString545()
	{
		return Cache[545] ?? DecodeAndCache(545, 16606, 2);
	}

	public static string CachedString546()
	{
		return Cache[546] ?? DecodeAndCache(546, 16608, 2);
	}

	public static string CachedString547()
	{
		return Cache[547] ?? DecodeAndCache(547, 16610, 2);
	}

	public static string CachedString548()
	{
		return Cache[548] ?? DecodeAndCache(548, 16612, 2);
	}

	public static string CachedString549()
	{
		return Cache[549] ?? DecodeAndCache(549, 16614, 2);
	}

	public static string CachedString550()
	{
		return Cache[550] ?? DecodeAndCache(550, 16616, 2);
	}

	public static string CachedString551()
	{
		// After the run of width-2 entries, widths settle between 10 and 18 up to entry 572; here
		// 16618 + 13 = 16631.
		return Cache[551] ?? DecodeAndCache(551, 16618, 13);
	}

	public static string CachedString552()
	{
		return Cache[552] ?? DecodeAndCache(552, 16631, 11);
	}

	public static string CachedString553()
	{
		return Cache[553] ?? DecodeAndCache(553, 16642, 11);
	}

	public static string CachedString554()
	{
		return Cache[554] ?? DecodeAndCache(554, 16653, 13);
	}

	public static string CachedString555()
	{
		return Cache[555] ?? DecodeAndCache(555, 16666, 16);
	}

	public static string CachedString556()
	{
		return Cache[556] ?? DecodeAndCache(556, 16682, 16);
	}

	public static string CachedString557()
	{
		return Cache[557] ?? DecodeAndCache(557, 16698, 13);
	}

	public static string CachedString558()
	{
		return Cache[558] ?? DecodeAndCache(558, 16711, 12);
	}

	public static string CachedString559()
	{
		// Width 18 runs from 16723 to 16741, the start of entry 560.
		return Cache[559] ?? DecodeAndCache(559, 16723, 18);
	}

	public static string CachedString560()
	{
		return Cache[560] ?? DecodeAndCache(560, 16741, 13);
	}

	public static string CachedString561()
	{
		return Cache[561] ?? DecodeAndCache(561, 16754, 16);
	}

	public static string CachedString562()
	{
		return Cache[562] ?? DecodeAndCache(562, 16770, 13);
	}

	public static string CachedString563()
	{
		return Cache[563] ?? DecodeAndCache(563, 16783, 13);
	}

	public static string CachedString564()
	{
		return Cache[564] ?? DecodeAndCache(564, 16796, 18);
	}

	public static string CachedString565()
	{
		return Cache[565] ?? DecodeAndCache(565, 16814, 16);
	}

	public static string CachedString566()
	{
		return Cache[566] ?? DecodeAndCache(566, 16830, 16);
	}

	public static string CachedString567()
	{
		return Cache[567] ?? DecodeAndCache(567, 16846, 12);
	}

	public static string CachedString568()
	{
		return Cache[568] ?? DecodeAndCache(568, 16858, 12);
	}

	public static string CachedString569()
	{
		return Cache[569] ?? DecodeAndCache(569, 16870, 16);
	}

	public static string CachedString570()
	{
		return Cache[570] ?? DecodeAndCache(570, 16886, 10);
	}

	public static string CachedString571()
	{
		return Cache[571] ?? DecodeAndCache(571, 16896, 14);
	}

	public static string CachedString572()
	{
		return Cache[572] ?? DecodeAndCache(572, 16910, 12);
	}

	public static string CachedString573()
	{
		// 16922 + 29 = 16951, where entry 574 begins.
		return Cache[573] ?? DecodeAndCache(573, 16922, 29);
	}

	public static string CachedString574()
	{
		return Cache[574] ?? DecodeAndCache(574, 16951, 23);
	}

	public static string CachedString575()
	{
		return Cache[575] ?? DecodeAndCache(575, 16974, 13);
	}

	public static string CachedString576()
	{
		return Cache[576] ?? DecodeAndCache(576, 16987, 23);
	}

	public static string CachedString577()
	{
		return Cache[577] ?? DecodeAndCache(577, 17010, 15);
	}

	public static string CachedString578()
	{
		// Width 85 takes the chain from 17025 to 17110, the start passed by entry 579.
		return Cache[578] ?? DecodeAndCache(578, 17025, 85);
	}

	public static string CachedString579()
	{
		return Cache[579] ?? DecodeAndCache(579, 17110, 48);
	}

	public static string CachedString580()
	{
		// 17158 + 42 = 17200, the start of entry 581.
		return Cache[580] ?? DecodeAndCache(580, 17158, 42);
	}

	public static string CachedString581()
	{
		return Cache[581] ?? DecodeAndCache(581, 17200, 6);
	}

	public static string CachedString582()
	{
		return Cache[582] ?? DecodeAndCache(582, 17206, 44);
	}

	public static string CachedString583()
	{
		// 17250 + 52 = 17302, matching entry 584.
		return Cache[583] ?? DecodeAndCache(583, 17250, 52);
	}

	public static string CachedString584()
	{
		return Cache[584] ?? DecodeAndCache(584, 17302, 21);
	}

	public static string CachedString585()
	{
		return Cache[585] ?? DecodeAndCache(585, 17323, 20);
	}

	public static string CachedString586()
	{
		return Cache[586] ?? DecodeAndCache(586, 17343, 17);
	}

	public static string CachedString587()
	{
		return Cache[587] ?? DecodeAndCache(587, 17360, 12);
	}

	public static string CachedString588()
	{
		return Cache[588] ?? DecodeAndCache(588, 17372, 13);
	}

	public static string CachedString589()
	{
		return Cache[589] ?? DecodeAndCache(589, 17385, 12);
	}

	public static string CachedString590()
	{
		return Cache[590] ?? DecodeAndCache(590, 17397, 9);
	}

	public static string CachedString591()
	{
		return Cache[591] ?? DecodeAndCache(591, 17406, 18);
	}

	public static string CachedString592()
	{
		return Cache[592] ?? DecodeAndCache(592, 17424, 15);
	}

	public static string CachedString593()
	{
		return Cache[593] ?? DecodeAndCache(593, 17439, 6);
	}

	public static string CachedString594()
	{
		return Cache[594] ?? DecodeAndCache(594, 17445, 9);
	}

	public static string CachedString595()
	{
		return Cache[595] ?? DecodeAndCache(595, 17454, 9);
	}

	public static string CachedString596()
	{
		// 17463 + 38 = 17501, where entry 597 starts.
		return Cache[596] ?? DecodeAndCache(596, 17463, 38);
	}

	public static string CachedString597()
	{
		return Cache[597] ?? DecodeAndCache(597, 17501, 21);
	}

	public static string CachedString598()
	{
		return Cache[598] ?? DecodeAndCache(598, 17522, 21);
	}

	public static string CachedString599()
	{
		// 17543 + 2 = 17545, the start given for entry 600.
		return Cache[599] ?? DecodeAndCache(599, 17543, 2);
	}

	public static string CachedString600()
	{
		return Cache[600] ?? DecodeAndCache(600, 17545, 9);
	}

	public static string CachedString601()
	{
		return Cache[601] ?? DecodeAndCache(601, 17554, 18);
	}

	public static string CachedString602()
	{
		// Width 1: 17572 + 1 = 17573, the start of entry 603.
		return Cache[602] ?? DecodeAndCache(602, 17572, 1);
	}

	public static string CachedString603()
	{
		return Cache[603] ?? DecodeAndCache(603, 17573, 24);
	}

	public static string CachedString604()
	{
		return Cache[604] ?? DecodeAndCache(604, 17597, 6);
	}

	public static string CachedString605()
	{
		return Cache[605] ?? DecodeAndCache(605, 17603, 9);
	}

	public static string CachedString606()
	{
		return Cache[606] ?? DecodeAndCache(606, 17612, 12);
	}

	public static string CachedString607()
	{
		return Cache[607] ?? DecodeAndCache(607, 17624, 10);
	}

	public static string CachedString608()
	{
		return Cache[608] ?? DecodeAndCache(608, 17634, 10);
	}

	public static string CachedString609()
	{
		// Entries 609 and 610 have width 4 each: 17644 to 17648 to 17652.
		return Cache[609] ?? DecodeAndCache(609, 17644, 4);
	}

	public static string CachedString610()
	{
		return Cache[610] ?? DecodeAndCache(610, 17648, 4);
	}

	public static string CachedString611()
	{
		// Widths 3, 2, 2, 3 for entries 611 to 614 step 17652, 17655, 17657, 17659, ending at
		// 17662.
		return Cache[611] ?? DecodeAndCache(611, 17652, 3);
	}

	public static string CachedString612()
	{
		return Cache[612] ?? DecodeAndCache(612, 17655, 2);
	}

	public static string CachedString613()
	{
		return Cache[613] ?? DecodeAndCache(613, 17657, 2);
	}

	public static string CachedString614()
	{
		return Cache[614] ?? DecodeAndCache(614, 17659, 3);
	}

	public static string CachedString615()
	{
		return Cache[615] ?? DecodeAndCache(615, 17662, 6);
	}

	public static string CachedString616()
	{
		return Cache[616] ?? DecodeAndCache(616, 17668, 9);
	}

	public static string CachedString617()
	{
		return Cache[617] ?? DecodeAndCache(617, 17677, 5);
	}

	public static string CachedString618()
	{
		return Cache[618] ?? DecodeAndCache(618, 17682, 6);
	}

	public static string CachedString619()
	{
		// 17688 + 37 = 17725, where entry 620 begins.
		return Cache[619] ?? DecodeAndCache(619, 17688, 37);
	}

	public static string CachedString620()
	{
		return Cache[620] ?? DecodeAndCache(620, 17725, 5);
	}

	public static string CachedString621()
	{
		return Cache[621] ?? DecodeAndCache(621, 17730, 38);
	}

	public static string CachedString622()
	{
		return Cache[622] ?? DecodeAndCache(622, 17768, 7);
	}

	public static string CachedString623()
	{
		// Entries 623, 624 and 625 each add 8: 17775, 17783, 17791, then 17799 for entry 626.
		return Cache[623] ?? DecodeAndCache(623, 17775, 8);
	}

	public static string CachedString624()
	{
		return Cache[624] ?? DecodeAndCache(624, 17783, 8);
	}

	public static string CachedString625()
	{
		return Cache[625] ?? DecodeAndCache(625, 17791, 8);
	}

	public static string CachedString626()
	{
		return Cache[626] ?? DecodeAndCache(626, 17799, 21);
	}

	public static string CachedString627()
	{
		return Cache[627] ?? DecodeAndCache(627, 17820, 5);
	}

	public static string CachedString628()
	{
		return Cache[628] ?? DecodeAndCache(628, 17825, 7);
	}

	public static string CachedString629()
	{
		return Cache[629] ?? DecodeAndCache(629, 17832, 7);
	}

	public static string CachedString630()
	{
		return Cache[630] ?? DecodeAndCache(630, 17839, 10);
	}

	public static string CachedString631()
	{
		// 17849 + 45 = 17894; entry 632 then adds 72 to reach 17966.
		return Cache[631] ?? DecodeAndCache(631, 17849, 45);
	}

	public static string CachedString632()
	{
		return Cache[632] ?? DecodeAndCache(632, 17894, 72);
	}

	public static string CachedString633()
	{
		return Cache[633] ?? DecodeAndCache(633, 17966, 37);
	}

	public static string CachedString634()
	{
		// 18003 + 76 = 18079, the start passed by entry 635.
		return Cache[634] ?? DecodeAndCache(634, 18003, 76);
	}

	public static string CachedString635()
	{
		return Cache[635] ?? DecodeAndCache(635, 18079, 6);
	}

	public static string CachedString636()
	{
		return Cache[636] ?? DecodeAndCache(636, 18085, 39);
	}

	public static string CachedString637()
	{
		return Cache[637] ?? DecodeAndCache(637, 18124, 5);
	}

	public static string CachedString638()
	{
		return Cache[638] ?? DecodeAndCache(638, 18129, 5);
	}

	public static string CachedString639()
	{
		return Cache[639] ?? DecodeAndCache(639, 18134, 42);
	}

	public static string CachedString640()
	{
		return Cache[640] ?? DecodeAndCache(640, 18176, 52);
	}

	public static string CachedString641()
	{
		return Cache[641] ?? DecodeAndCache(641, 18228, 32);
	}

	public static string CachedString642()
	{
		return Cache[642] ?? DecodeAndCache(642, 18260, 31);
	}

	public static string CachedString643()
	{
		// Width 116 is the largest in this file: 18291 + 116 = 18407, the start of entry 644.
		return Cache[643] ?? DecodeAndCache(643, 18291, 116);
	}

	public static string CachedString644()
	{
		return Cache[644] ?? DecodeAndCache(644, 18407, 5);
	}

	public static string CachedString645()
	{
		// Entries 645 and 646 run 18412 + 92 = 18504, then 18504 + 90 = 18594.
		return Cache[645] ?? DecodeAndCache(645, 18412, 92);
	}

	public static string CachedString646()
	{
		return Cache[646] ?? DecodeAndCache(646, 18504, 90);
	}

	public static string CachedString647()
	{
		return Cache[647] ?? DecodeAndCache(647, 18594, 4);
	}

	public static string CachedString648()
	{
		return Cache[648] ?? DecodeAndCache(648, 18598, 11);
	}

	public static string CachedString649()
	{
		return Cache[649] ?? DecodeAndCache(649, 18609, 7);
	}

	public static string CachedString650()
	{
		return Cache[650] ?? DecodeAndCache(650, 18616, 11);
	}

	public static string CachedString651()
	{
		return Cache[651] ?? DecodeAndCache(651, 18627, 16);
	}

	public static string CachedString652()
	{
		return Cache[652] ?? DecodeAndCache(652, 18643, 20);
	}

	public static string CachedString653()
	{
		return Cache[653] ?? DecodeAndCache(653, 18663, 26);
	}

	public static string CachedString654()
	{
		return Cache[654] ?? DecodeAndCache(654, 18689, 18);
	}

	public static string CachedString655()
	{
		return Cache[655] ?? DecodeAndCache(655, 18707, 21);
	}

	public static string CachedString656()
	{
		return Cache[656] ?? DecodeAndCache(656, 18728, 22);
	}

	public static string CachedString657()
	{
		// 18750 + 28 = 18778, matching entry 658.
		return Cache[657] ?? DecodeAndCache(657, 18750, 28);
	}

	public static string CachedString658()
	{
		return Cache[658] ?? DecodeAndCache(658, 18778, 23);
	}

	public static string CachedString659()
	{
		return Cache[659] ?? DecodeAndCache(659, 18801, 21);
	}

	public static string CachedString660()
	{
		return Cache[660] ?? DecodeAndCache(660, 18822, 11);
	}

	public static string CachedString661()
	{
		return Cache[661] ?? DecodeAndCache(661, 18833, 13);
	}

	public static string CachedString662()
	{
		return Cache[662] ?? DecodeAndCache(662, 18846, 27);
	}

	public static string CachedString663()
	{
		return Cache[663] ?? DecodeAndCache(663, 18873, 19);
	}

	public static string CachedString664()
	{
		return Cache[664] ?? DecodeAndCache(664, 18892, 5);
	}

	public static string CachedString665()
	{
		return Cache[665] ?? DecodeAndCache(665, 18897, 20);
	}

	public static string CachedString666()
	{
		return Cache[666] ?? DecodeAndCache(666, 18917, 27);
	}

	public static string CachedString667()
	{
		return Cache[667] ?? DecodeAndCache(667, 18944, 9);
	}

	public static string CachedString668()
	{
		return Cache[668] ?? DecodeAndCache(668, 18953, 8);
	}

	public static string CachedString669()
	{
		// Entries 669 through 674 all use width 4, so six spans total 24 and 18961 + 24 = 18985,
		// the start of entry 675.
		return Cache[669] ?? DecodeAndCache(669, 18961, 4);
	}

	public static string CachedString670()
	{
		return Cache[670] ?? DecodeAndCache(670, 18965, 4);
	}

	public static string CachedString671()
	{
		return Cache[671] ?? DecodeAndCache(671, 18969, 4);
	}

	public static string CachedString672()
	{
		return Cache[672] ?? DecodeAndCache(672, 18973, 4);
	}

	public static string CachedString673()
	{
		return Cache[673] ?? DecodeAndCache(673, 18977, 4);
	}

	public static string CachedString674()
	{
		return Cache[674] ?? DecodeAndCache(674, 18981, 4);
	}

	public static string CachedString675()
	{
		return Cache[675] ?? DecodeAndCache(675, 18985, 7);
	}

	public static string CachedString676()
	{
		// 18992 + 3 = 18995, where entry 677 starts.
		return Cache[676] ?? DecodeAndCache(676, 18992, 3);
	}

	public static string CachedString677()
	{
		return Cache[677] ?? DecodeAndCache(677, 18995, 13);
	}

	public static string CachedString678()
	{
		return Cache[678] ?? DecodeAndCache(678, 19008, 35);
	}

	public static string CachedString679()
	{
		return Cache[679] ?? DecodeAndCache(679, 19043, 16);
	}

	public static string CachedString680()
	{
		return Cache[680] ?? DecodeAndCache(680, 19059, 27);
	}

	public static string CachedString681()
	{
		// Entries 681 through 690 are a run of long spans, together 699 wide: 19086 at the start
		// of this one, 19785 at the start of entry 691.
		return Cache[681] ?? DecodeAndCache(681, 19086, 69);
	}

	public static string CachedString682()
	{
		return Cache[682] ?? DecodeAndCache(682, 19155, 60);
	}

	public static string CachedString683()
	{
		return Cache[683] ?? DecodeAndCache(683, 19215, 62);
	}

	public static string CachedString684()
	{
		return Cache[684] ?? DecodeAndCache(684, 19277, 72);
	}

	public static string CachedString685()
	{
		return Cache[685] ?? DecodeAndCache(685, 19349, 79);
	}

	public static string CachedString686()
	{
		return Cache[686] ?? DecodeAndCache(686, 19428, 66);
	}

	public static string CachedString687()
	{
		// Inside that run, 19494 + 93 = 19587, the start passed by entry 688.
		return Cache[687] ?? DecodeAndCache(687, 19494, 93);
	}

	public static string CachedString688()
	{
		return Cache[688] ?? DecodeAndCache(688, 19587, 78);
	}

	public static string CachedString689()
	{
		return Cache[689] ?? DecodeAndCache(689, 19665, 67);
	}

	public static string CachedString690()
	{
		return Cache[690] ?? DecodeAndCache(690, 19732, 53);
	}

	public static string CachedString691()
	{
		return Cache[691] ?? DecodeAndCache(691, 19785, 25);
	}

	public static string CachedString692()
	{
		return Cache[692] ?? DecodeAndCache(692, 19810, 16);
	}

	public static string CachedString693()
	{
		return Cache[693] ?? DecodeAndCache(693, 19826, 44);
	}

	public static string CachedString694()
	{
		return Cache[694] ?? DecodeAndCache(694, 19870, 31);
	}

	public static string CachedString695()
	{
		return Cache[695] ?? DecodeAndCache(695, 19901, 7);
	}

	public static string CachedString696()
	{
		return Cache[696] ?? DecodeAndCache(696, 19908, 35);
	}

	public static string CachedString697()
	{
		return Cache[697] ?? DecodeAndCache(697, 19943, 53);
	}

	public static string CachedString698()
	{
		return Cache[698] ?? DecodeAndCache(698, 19996, 9);
	}

	public static string CachedString699()
	{
		return Cache[699] ?? DecodeAndCache(699, 20005, 23);
	}

	public static string CachedString700()
	{
		return Cache[700] ?? DecodeAndCache(700, 20028, 43);
	}

	public static string CachedString701()
	{
		return Cache[701] ?? DecodeAndCache(701, 20071, 13);
	}

	public static string CachedString702()
	{
		// 20084 + 61 = 20145; entry 703 then adds 64 to reach 20209.
		return Cache[702] ?? DecodeAndCache(702, 20084, 61);
	}

	public static string CachedString703()
	{
		return Cache[703] ?? DecodeAndCache(703, 20145, 64);
	}

	public static string CachedString704()
	{
		return Cache[704] ?? DecodeAndCache(704, 20209, 35);
	}

	public static string CachedString705()
	{
		return Cache[705] ?? DecodeAndCache(705, 20244, 19);
	}

	public static string CachedString706()
	{
		return Cache[706] ?? DecodeAndCache(706, 20263, 4);
	}

	public static string CachedString707()
	{
		return Cache[707] ?? DecodeAndCache(707, 20267, 23);
	}

	public static string CachedString708()
	{
		return Cache[708] ?? DecodeAndCache(708, 20290, 9);
	}

	public static string CachedString709()
	{
		return Cache[709] ?? DecodeAndCache(709, 20299, 11);
	}

	public static string CachedString710()
	{
		return Cache[710] ?? DecodeAndCache(710, 20310, 6);
	}

	public static string CachedString711()
	{
		return Cache[711] ?? DecodeAndCache(711, 20316, 28);
	}

	public static string CachedString712()
	{
		return Cache[712] ?? DecodeAndCache(712, 20344, 10);
	}

	public static string CachedString713()
	{
		// 20354 + 49 = 20403, the start of entry 714.
		return Cache[713] ?? DecodeAndCache(713, 20354, 49);
	}

	public static string CachedString714()
	{
		return Cache[714] ?? DecodeAndCache(714, 20403, 12);
	}

	public static string CachedString715()
	{
		return Cache[715] ?? DecodeAndCache(715, 20415, 24);
	}

	public static string CachedString716()
	{
		return Cache[716] ?? DecodeAndCache(716, 20439, 27);
	}

	public static string CachedString717()
	{
		return Cache[717] ?? DecodeAndCache(717, 20466, 34);
	}

	public static string CachedString718()
	{
		return Cache[718] ?? DecodeAndCache(718, 20500, 36);
	}

	public static string CachedString719()
	{
		// 20536 + 2 = 20538, where entry 720 starts.
		return Cache[719] ?? DecodeAndCache(719, 20536, 2);
	}

	public static string CachedString720()
	{
		// Entries 720 and 721 each have width 1, so their starts are 20538 and 20539 and entry 722
		// begins at 20540.
		return Cache[720] ?? DecodeAndCache(720, 20538, 1);
	}

	public static string CachedString721()
	{
		return Cache[721] ?? DecodeAndCache(721, 20539, 1);
	}

	public static string CachedString722()
	{
		return Cache[722] ?? DecodeAndCache(722, 20540, 14);
	}

	public static string CachedString723()
	{
		return Cache[723] ?? DecodeAndCache(723, 20554, 9);
	}

	public static string CachedString724()
	{
		return Cache[724] ?? DecodeAndCache(724, 20563, 10);
	}

	public static string CachedString725()
	{
		return Cache[725] ?? DecodeAndCache(725, 20573, 13);
	}

	public static string CachedString726()
	{
		return Cache[726] ?? DecodeAndCache(726, 20586, 13);
	}

	public static string CachedString727()
	{
		return Cache[727] ?? DecodeAndCache(727, 20599, 15);
	}

	public static string CachedString728()
	{
		return Cache[728] ?? DecodeAndCache(728, 20614, 15);
	}

	public static string CachedString729()
	{
		return Cache[729] ?? DecodeAndCache(729, 20629, 12);
	}

	public static string CachedString730()
	{
		return Cache[730] ?? DecodeAndCache(730, 20641, 22);
	}

	public static string CachedString731()
	{
		return Cache[731] ?? DecodeAndCache(731, 20663, 6);
	}

	public static string CachedString732()
	{
		return Cache[732] ?? DecodeAndCache(732, 20669, 8);
	}

	public static string CachedString733()
	{
		return Cache[733] ?? DecodeAndCache(733, 20677, 40);
	}

	public static string CachedString734()
	{
		return Cache[734] ?? DecodeAndCache(734, 20717, 17);
	}

	public static string CachedString735()
	{
		// Width 72 then 81 for entry 736: 20734 to 20806 to 20887.
		return Cache[735] ?? DecodeAndCache(735, 20734, 72);
	}

	public static string CachedString736()
	{
		return Cache[736] ?? DecodeAndCache(736, 20806, 81);
	}

	public static string CachedString737()
	{
		return Cache[737] ?? DecodeAndCache(737, 20887, 22);
	}

	public static string CachedString738()
	{
		// Another width of 1: 20909 + 1 = 20910, the start of entry 739.
		return Cache[738] ?? DecodeAndCache(738, 20909, 1);
	}

	public static string CachedString739()
	{
		return Cache[739] ?? DecodeAndCache(739, 20910, 3);
	}

	public static string CachedString740()
	{
		// Entries 740 to 743 are long spans: 20913, 20988, 21046, 21123, and 21123 + 64 = 21187
		// for entry 744.
		return Cache[740] ?? DecodeAndCache(740, 20913, 75);
	}

	public static string CachedString741()
	{
		return Cache[741] ?? DecodeAndCache(741, 20988, 58);
	}

	public static string CachedString742()
	{
		return Cache[742] ?? DecodeAndCache(742, 21046, 77);
	}

	public static string CachedString743()
	{
		return Cache[743] ?? DecodeAndCache(743, 21123, 64);
	}

	public static string CachedString744()
	{
		return Cache[744] ?? DecodeAndCache(744, 21187, 7);
	}

	public static string CachedString745()
	{
		// Width 1: 21194 + 1 = 21195; entry 746 adds 4 to reach 21199.
		return Cache[745] ?? DecodeAndCache(745, 21194, 1);
	}

	public static string CachedString746()
	{
		return Cache[746] ?? DecodeAndCache(746, 21195, 4);
	}

	/// <summary>
	/// Entry 747 is the highest number here, so Cache[747] is the last slot this file reads.
	/// </summary>
	public static string CachedString747()
	{
		// The final span runs from 21199 by 73 to 21272, so starts in this file cover 11989 up to
		// but not including 21272.
		return Cache[747] ?? DecodeAndCache(747, 21199, 73);
	}
}

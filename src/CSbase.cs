/*
 * Shared constants: interface colors, integer codes for file-system types with their display
 * names, and single-bit voltage flags.
 */
using System.Drawing;

namespace FD_Util {
	internal class FD_Color {
		public static Color FaceBlueColor = Color.FromArgb( 0, 153, 255);
		public static Color FaceLightGrayColor = Color.FromArgb( 250,250,250);
		public static Color FaceGrayStartColor = Color.FromArgb( 241, 244, 245);
		public static Color FaceGrayEndColor = Color.FromArgb( 200, 215, 220);
		public static Color FaceGrayColor = Color.FromArgb(225, 225, 225);
	}

	internal class FD_FileSystem {
		public const int Unknown	= 0;	// 알 수 없는 파일 시스템
		public const int FAT		= 1;	// MS-DOS 파일 시스템
		public const int FAT32		= 2;	// FAT32 파일 시스템
		public const int NTFS		= 3;	// NTFS 파일 시스템
		public const int Extended	= 4;	// 확장 파티션
		public const int Linux		= 5;	// Linux 파일 시스템
		public const int LinuxSwap	= 6;	// LinuxSwap 파일 시스템

		const int Max = 7;
		/// <summary>
		/// Indexed by the codes above, so the order must match them.
		/// </summary>
		private static string[] strFsName = new string[Max] {
			"UNKNOWN", "FAT", "FAT32", "NTFS", "EXTENDED", "LINUX", "LINUX_SWAP"
		};

		/// <summary>
		/// Codes of seven and up wrap, so 8 gives FAT; a negative code leaves a negative remainder,
		/// and the array access throws.
		/// </summary>
		public static string ToString( int i) {
			return strFsName[ i % Max];
		}
	}

	internal class FD_Volt {
		/// <summary>
		/// Each sensor has its own bit, so several flags can be ORed into one mask.
		/// </summary>
		public const uint VCore	= 0x00000001;
		public const uint VBat	= 0x00000002;
		public const uint VSB	= 0x00000004;
		public const uint P33V	= 0x00000008;
		public const uint P50V	= 0x00000010;
		public const uint P120V	= 0x00000020;
		public const uint N120V	= 0x00000040;
		/// <summary>
		/// Max counts the seven single-sensor flags; All is a bit of its own, 0x80, not the OR of
		/// the others.
		/// </summary>
		public const int Max	= 7;
		public const uint All	= 0x00000080;
	}
}

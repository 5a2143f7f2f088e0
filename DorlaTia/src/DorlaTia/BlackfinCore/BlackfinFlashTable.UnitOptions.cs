/*
 * Exposes named settings that are each stored in one flash entry, found by its numeric key through
 * FindFlashEntry and read or written as a named field through the getString, getByte and getShort
 * helpers and their setters. Getters return a fallback value when the entry is missing, its
 * KeySize is 0 or its Data is null. Setters do nothing without an entry and Data, and write only
 * when the new value differs from the stored one. After a write they mark the entry updated and,
 * unless the table is Invalid, clear Programmed and set Permanent.
 */
using System;
using System.ComponentModel;

namespace DorlaTia.BlackfinCore {

	internal partial class BlackfinFlashTable : INotifyPropertyChanged {
		#region Properties

		public string LocaleDescription {
			get {
				var entry = FindFlashEntry(5);
				// KeySize 0 counts as absent even when Data exists, so the getter returns ""
				// rather than reading the field.
				return entry == null || entry.KeySize == 0 || entry.Data == null ? "" : getString(entry, "Locale Description");
			}
			set {
				var entry = FindFlashEntry(5);
				// Unlike the getter, the setter ignores KeySize, so it can write into an entry
				// whose KeySize is 0 while the getter keeps returning "".
				if (entry == null || entry.Data == null) {
					return;
				}
				// Comparing first keeps an unchanged value from flagging the entry as updated or
				// clearing Programmed.
				if (WorldData.StringsDiffer(value, getString(entry, "Locale Description"))) {
					setString(entry, "Locale Description", value);
					entry.updated = true;
					// An Invalid table still gets the new bytes and the updated mark; only the
					// Programmed and Permanent flags are left alone.
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public string UserString {
			get {
				var entry = FindFlashEntry(15);
				return entry == null || entry.KeySize == 0 || entry.Data == null ? "" : getString(entry, "User String");
			}
			set {
				var entry = FindFlashEntry(15);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (WorldData.StringsDiffer(value, getString(entry, "User String"))) {
					setString(entry, "User String", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public string ProductID {
			get {
				var entry = FindFlashEntry(13);
				return entry == null || entry.KeySize == 0 || entry.Data == null ? "" : getString(entry, "Product ID");
			}
			set {
				var entry = FindFlashEntry(13);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (WorldData.StringsDiffer(value, getString(entry, "Product ID"))) {
					setString(entry, "Product ID", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public bool CoupleDetect {
			get {
				var entry = FindFlashEntry(6151);
				var type = "Couple Detect";
				// Any nonzero byte reads as true, so a stored 2 reads true.
				return entry == null || entry.KeySize == 0 || entry.Data == null ? false : (getByte(entry, type) > 0);
			}
			set {
				var entry = FindFlashEntry(6151);
				var type = "Couple Detect";
				if (entry == null || entry.Data == null) {
					return;
				}
				// The comparison uses the decoded bool, so setting true over a stored 2 writes
				// nothing and the byte stays 2.
				if (value != (getByte(entry, type) > 0)) {
					setByte(entry, type, (byte)(value ? 1 : 0));
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public bool Ghost {
			get {
				var entry = FindFlashEntry(5122);
				var type = "Ghost Detect";
				return entry == null || entry.KeySize == 0 || entry.Data == null ? false : (getByte(entry, type) > 0);
			}
			set {
				var entry = FindFlashEntry(5122);
				var type = "Ghost Detect";
				if (entry == null) {
					return;
				}
				// KeySize is forced to 1 before the Data check and before the comparison, so even
				// a setter call that writes nothing makes later getter calls read the field
				// instead of returning the fallback.
				entry.KeySize = 1;
				if (entry.Data == null) {
					return;
				}
				if (value != (getByte(entry, type) > 0)) {
					setByte(entry, type, (byte)(value ? 1 : 0));
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public short Height {
			get {
				var entry = FindFlashEntry(6144);
				// A missing Height reads as -1, whereas X, Y and ApplicationVariant fall back to
				// 0, which looks the same as a stored 0.
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (short)-1 : getShort(entry, "Height");
			}
			set {
				var entry = FindFlashEntry(6144);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (value != getShort(entry, "Height")) {
					setShort(entry, "Height", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public short ApplicationVariant {
			get {
				var entry = FindFlashEntry(11);
				// A missing entry reads as 0, the same result as a stored 0, so callers cannot
				// tell them apart here.
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (short)0 : getShort(entry, "Variant");
			}
			set {
				var entry = FindFlashEntry(11);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (value != getShort(entry, "Variant")) {
					setShort(entry, "Variant", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public short X {
			get {
				var entry = FindFlashEntry(6145);
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (short)0 : getShort(entry, "X");
			}
			set {
				var entry = FindFlashEntry(6145);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (value != getShort(entry, "X")) {
					setShort(entry, "X", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public short Y {
			get {
				var entry = FindFlashEntry(6146);
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (short)0 : getShort(entry, "Y");
			}
			set {
				var entry = FindFlashEntry(6146);
				if (entry == null || entry.Data == null) {
					return;
				}
				if (value != getShort(entry, "Y")) {
					setShort(entry, "Y", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public byte? DetectFlag {
			get {
				var entry = FindFlashEntry(6150);
				// Null from the getter means the entry is missing, has KeySize 0 or has no Data.
				// It is not a stored value.
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (byte?)null : getByte(entry, "Detect Flag");
			}
			set {
				var entry = FindFlashEntry(6150);
				if (entry == null) {
					return;
				}
				// As in Ghost, KeySize becomes 1 even when value is null and nothing is written.
				entry.KeySize = 1;
				if (entry.Data == null) {
					return;
				}
				// A null value leaves the stored byte as it is, so nothing is written for it
				// below.
				if (value.HasValue && value != getByte(entry, "Detect Flag")) {
					setByte(entry, "Detect Flag", value.Value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		public byte VideoMasterID {
			get {
				var entry = FindFlashEntry(12296);
				return entry == null || entry.KeySize == 0 || entry.Data == null ? (byte)0 : getByte(entry, "Video Master ID");
			}
			set {
				var entry = FindFlashEntry(12296);
				if (entry == null) {
					return;
				}
				// As in Ghost, KeySize is set to 1 before any write, so a setter call with an
				// equal value still changes KeySize.
				entry.KeySize = 1;
				if (entry.Data == null) {
					return;
				}
				if (value != getByte(entry, "Video Master ID")) {
					setByte(entry, "Video Master ID", value);
					entry.updated = true;
					if (!Invalid) {
						Programmed = false;
						Permanent = true;
					}
				}
			}
		}

		#endregion

	}
}

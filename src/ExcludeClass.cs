/*
 * Bit flags naming classes, one hexadecimal power of two each, so any set of classes combines with
 * OR into one value.
 */
namespace TorleLix.Common;

using System;

[Flags]
public enum ExcludeClass {
	None = 0x0,
	Warrior = 0x1,
	Mage = 0x2,
	Scout = 0x4,
	Assassin = 0x8,
	WarMage = 0x10,
	Berserker = 0x20,
	DemonHunter = 0x40,
	Druid = 0x80,
	Bard = 0x100,
	Necromancer = 0x200,
	Paladin = 0x400,
	PlagueDoctor = 0x800
}

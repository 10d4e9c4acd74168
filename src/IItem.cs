/*
 * An item with a slot position, an optional gem socket, settable enchantment flags, cloning and a
 * short text form.
 */
namespace TorleLix.Common;

public interface IItem {
	ItemType Position { get; }
	bool HasSocket { get; }
	Enchantment Enchantment { get; set; }
	void changeGem(Gem pGem);
	Gem? getGem();
	IItem Clone(bool toZero = false);
	string ToShortString();
}

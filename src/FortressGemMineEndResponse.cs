/*
 * Reads one integer and subtracts one, so "3" gives slot 2 and "-1" gives -2, which marks a new
 * dungeon key.
 */
using System;

namespace TorleLix.Common;

public class FortressGemMineEndResponse : BaseResponse
{
    public FortressGemMineEndResponse(Account acc, string raw, ICommand cmd) : base(acc, cmd, raw)
    {
        SlotPos = Convert.ToInt32(raw) - 1;
    }

    public int SlotPos { get; private set; }

    public bool HasUsedInventorySlot => SlotPos >= 0;
    public bool HasNewDungeonKey => SlotPos == -2;
}

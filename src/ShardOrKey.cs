namespace TorleLix.Common;

/// <summary>A mirror shard, dungeon key or toilet key; the model number says which piece or key it is.</summary>
public class ShardOrKey(long[] data) : Item(data)
{
    public int Piece => OrigModel;
}

namespace TorleLix.Common;

/// <summary>A shield (item type 2); its block value comes in the armor number.</summary>
public class Shield(long[] data) : Item(data);

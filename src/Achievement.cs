namespace TorleLix.Common;

public class Achievement
{
    public bool Achieved { get; set; }
}

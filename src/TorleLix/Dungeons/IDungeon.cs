// STUB: declaration only, to be filled
namespace TorleLix.Dungeons;

public interface IDungeon { }

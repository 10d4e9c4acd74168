/*
 * Takes the rank from the first entry of the reply list built by MakeList, converted with
 * SFTools.ConvertToInt32.
 */
using System.Collections.Generic;

namespace TorleLix.Common
{
    public class UnderworldArenaRankResponse : BaseResponse
    {
        public int Rank { get; private set; }

        public UnderworldArenaRankResponse(Account acc, string raw, ICommand cmd) : base(acc, cmd, raw)
        {
            List<string> splitRes = MakeList(raw, false);
            Rank = SFTools.ConvertToInt32(splitRes[0]);
        }
    }
}

namespace TorleLix.Common;

public static class ExpeditionThingExtensions
{
    /// <summary>
    /// The things that are turned into this one: the lower members of its group of ten, e.g. Bait
    /// for Dragon, or Hand, Feet and Body for Klaus. Bounties and the dummies have none.
    /// </summary>
    public static ExpeditionThing[] TargetPredecessors(this ExpeditionThing thing) =>
        (int)thing is > 10 and < 1000
            ? Enum.GetValues<ExpeditionThing>().Where(t => (int)t / 10 == (int)thing / 10 && t < thing).ToArray()
            : [];

    /// <summary>The things a bounty asks for; empty for a thing that is no bounty.</summary>
    public static ExpeditionThing[] IsBountyFor(this ExpeditionThing thing) => thing switch
    {
        ExpeditionThing.DummyBounty => [ExpeditionThing.Dummy1, ExpeditionThing.Dummy2, ExpeditionThing.Dummy3],
        ExpeditionThing.ToiletPaperBounty => [ExpeditionThing.ToiletPaper],
        ExpeditionThing.DragonBounty => [ExpeditionThing.Dragon],
        ExpeditionThing.BurntCampfireBounty => [ExpeditionThing.BurntCampfire],
        ExpeditionThing.UnicornBounty => [ExpeditionThing.Unicorn],
        ExpeditionThing.WinnerPodiumBounty => [ExpeditionThing.WinnersPodium],
        ExpeditionThing.RevealingCoupleBounty => [ExpeditionThing.RevealingCouple],
        ExpeditionThing.BrokenSwordBounty => [ExpeditionThing.BrokenSword],
        ExpeditionThing.BaloonBounty => [ExpeditionThing.Balloons],
        ExpeditionThing.FrogBounty => [ExpeditionThing.RoyalFrog],
        ExpeditionThing.KlausBounty => [ExpeditionThing.Klaus],
        _ => []
    };

    /// <summary>The bounty that asks for this thing, or null when none does.</summary>
    public static ExpeditionThing? RequiredBounty(this ExpeditionThing thing) =>
        Enum.GetValues<ExpeditionThing>().Where(b => b.IsBountyFor().Contains(thing)).Select(b => (ExpeditionThing?)b).FirstOrDefault();
}

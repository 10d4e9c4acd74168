namespace TorleLix.Common;

/// <summary>
/// Bottles (potions) in the bag (Settings.UseBottles): drinks those that help the account and,
/// with a full bag, sells the unused ones (Bag's SellType.UnusedBottle).
/// </summary>
public class BottleTasker : Tasker
{
    public BottleTasker(Account acc) : base(acc, LogSource.Equipment)
    {
    }

    private Bag Bag => RefAccount.Bag;

    public void DoBottles()
    {
        if (!Settings.UseBottles)
        {
            return;
        }

        foreach (var (position, potion) in Bag.GetItems<Potion>(p => p.IsUsefulFor(RefAccount)).ToList())
        {
            var response = Bag.Equip(position);
            if (response.IsError)
            {
                Warn("Could not use " + potion.PotionType + " potion: " + response.ErrorString);
                return;
            }

            Info("Used " + potion.PotionType + " potion from " + position);
        }

        if (Bag.IsFull && Settings.SellItems)
        {
            Bag.Sell(SellType.UnusedBottle);
        }
    }
}

/*
 * Holds one underworld unit type's upgrade level, count, attribute bonus and upgrade costs, filled
 * from a list of strings by Update. UpgradePossible compares the costs with the stored souls and
 * the account's gold, and Upgrade sends the upgrade command.
 */
using System.Collections.Generic;
using System.Resources;

namespace TorleLix.Common
{
    public class UnderworldUnits
    {
        private static readonly ResourceManager rm = Properties.Resources.ResourceManager;

        public UnderworldUnits(UnderworldUnitType type, Underworld underworld)
        {
            Underworld = underworld;
            UnitType = type;
        }

        public Underworld Underworld { get; private set; }

        public UnderworldUnitType UnitType { get; private set; }
        
        public int Level { get; private set; }
        
        public int UpgradeLevel { get; private set; }

        public int Count { get; private set; }

        public int AttributeBonus { get; private set; }

        public EnumMap<CostType, int> UpgradeCosts { get; set; }

        public bool UpgradePossible()
        {
            bool resSouls = UpgradeCosts[CostType.Souls] <= Underworld.Resources[UnderworldResourceType.Souls].Saved;
            // The silver cost is divided by 100 before comparing it with gold, so 25000 silver
            // needs 250 gold.
            bool resGold = System.Convert.ToDouble(UpgradeCosts[CostType.Silver]) / 100.0 <= Underworld.Account.EffectiveGold;

            return resSouls && resGold;
        }

        public virtual bool Upgrade()
        {
            Response response = Underworld.Account.Send(new UnderworldUpgradeUnitCommand(UnitType));

            // Logs the upgrade whatever the response, using the UpgradeLevel held before any later
            // Update.
            Underworld.Account.Log.writeLog(
                string.Format(TorleLix.Properties.Resources.FortressUpgradeUnit, 
                rm.GetString("Underworld" + System.Enum.GetName(UnitType.GetType(), UnitType)), UpgradeLevel), LogWeight.Info, LogSource.Underworld);

            return !response.IsError;
        }

        /// <summary>
        /// The list needs at least five entries, and index 1 is ignored. int.Parse throws
        /// FormatException on a non-numeric entry.
        /// </summary>
        public void Update(List<string> data)
        {
            //AU
            UpgradeLevel = int.Parse(data[0]);
            
            //ALU
            Count = int.Parse(data[2]);

            //AAU
            AttributeBonus = int.Parse(data[3]);

            //au
            Level = int.Parse(data[4]);
        }
    }
}

/*
 * Models owned pets as fighters for the fight simulator and tracks the collection they belong to.
 * PetCollection.UpdateOwnPets reads one flat numeric record and builds 100 Pet objects, with
 * indexes 1 to 100 in blocks of 20 per element. It then counts the owned pets per element and has
 * each pet recompute its stats from the habitat base table, its level and that count.
 * UpdatePetStats later replaces the values of a single pet from a per-pet record through
 * Pet.Update. PetClassExtensions converts between pet indexes, elements, localized names and pet
 * dungeon types, and the shared Account is used for logging, sending commands and reading the bag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Pets;
using TorleLix.Properties;

// ReSharper disable InconsistentNaming
namespace TorleLix.Common
{
    /// <summary>
    /// The stat getters read base plus bonus from Skills. RecalcProperties derives those bases,
    /// plus armor, class and damage, from habitat, level and collection bonus, so the stored stats
    /// follow a change of Level, Index or Element only after it runs.
    /// </summary>
    public sealed class Pet : IFighter
    {
        /// <summary>
        /// Holds name lists per element, looked up by habitat number minus one in the constructor.
        /// A pet whose number exceeds its element's list length keeps a null Name, and getName then
        /// falls back to element and index.
        /// </summary>
        internal static readonly EnumMap<PetClass, List<string>> PetNames = new EnumMap<PetClass, List<string>>(new List<string>());

        // Cache of *general* requirements for each pet, will still need to compare vs specific Quest location, potentially includes not-yet-implemented requirements to be able to parse "IsRequirementMet" result of prepareAdventure
        private readonly PetRequirements petRequirements;
        public Skills Skills { get; private set; } = new Skills(default);

        public Pet()
        {
        }

        // Reconstructed from serialized data / db
        public Pet(Account account, int index, int level, int fedToday, bool canBeFound, PetClass element)
        {
            Account = account;
            Index = index;
            Level = level;
            FedToday = fedToday;
            Element = element;
            // Example: a Light pet with index 25 gives number 5, so its name comes from position 4
            // of the Light list.
            var lindex = NumberFromIndex(Element, index);
            if (lindex <= PetNames[Element].Count)
            {
                Name = PetNames[Element][lindex - 1]; // Pet Index starts at 1
            }

            CanBeFound = canBeFound;
            // This runs before UpdateOwnPets has filled the collection counts for the current
            // update, which is why UpdateOwnPets recalculates every pet again once the counts are
            // known.
            RecalcProperties(false);
            if (canBeFound)
            {
                // Requirements are only cached for findable pets; RequirementsMet answers false
                // whenever this stays null.
                petRequirements = PetRequirements.GetRequirements(account, Element, HabitatLevel);
            }
        }

        public Account Account { get; }

        public int Armor { get; set; }

        /// <summary>
        /// Example: stamina 168, a class life multiplier of 2 and level 9 give 168 × 2 × 10 = 3360.
        /// </summary>
        public long Life => getStamina() * Class.LifeMultiplier() * (Level + 1);

        public int Level { get; set; }

        /// <summary>
        /// Gives the position 1 to 20 inside the element's block of 20, e.g. Fire index 65 gives 65
        /// - 60 = 5. RecalcProperties uses it to index BaseStatArray, which only has positions 0 to
        /// 20.
        /// </summary>
        public int HabitatLevel => NumberFromIndex(Element, Index);

        public int Index { get; set; }

        public PetClass Element { get; set; }

        public ClassType Class { get; set; }

        public long MinDamageBase { get; set; }

        public long MaxDamageBase { get; set; }

        public bool CanBeFound { get; }

        public int FedToday { get; private set; }

        public string Name { get; set; }

        public int DungeonLevel { get; set; }

        /// <summary>
        /// The simulator needs every one of these values to be nonzero; an unowned pet has level 0
        /// and so reports false.
        /// </summary>
        public bool CanSimulateFight => getStrength() != 0 &&
                                        getDexterity() != 0 &&
                                        getIntelligence() != 0 &&
                                        getLuck() != 0 &&
                                        getLevel() != 0 &&
                                        getLife() != 0 &&
                                        getMaxDamage() != 0 &&
                                        getMinDamage() != 0;

        /// <summary>
        /// Reads base plus bonus but writes only the base, so reading back after a set returns the
        /// new base plus the unchanged bonus.
        /// </summary>
        public long Strength
        {
            get => GetTotal(Skilltype.Strength);
            set => SetBase(Skilltype.Strength, value);
        }

        public long Dexterity
        {
            get => GetTotal(Skilltype.Dexterity);
            set => SetBase(Skilltype.Dexterity, value);
        }

        public long Intelligence
        {
            get => GetTotal(Skilltype.Intelligence);
            set => SetBase(Skilltype.Intelligence, value);
        }

        public long Luck
        {
            get => GetTotal(Skilltype.Luck);
            set => SetBase(Skilltype.Luck, value);
        }

        public long Endurance
        {
            get => GetTotal(Skilltype.Endurance);
            set => SetBase(Skilltype.Endurance, value);
        }

        #region IFighter

        public ClassType GetClass()
        {
            return Class;
        }

        public int getArmor()
        {
            return Armor;
        }

        /// <summary>
        /// The potion and pet factor arguments are not used; like the other stat getters here, this
        /// always returns base plus bonus.
        /// </summary>
        public long getDexterity(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Skills.getSkillList(true)[Skilltype.Dexterity].BaseValue +
                   Skills.getSkillList(true)[Skilltype.Dexterity].BonusValue;
        }

        public long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Skills.getSkillList(true)[Skilltype.Intelligence].BaseValue +
                   Skills.getSkillList(true)[Skilltype.Intelligence].BonusValue;
        }

        public int getLevel()
        {
            return Level;
        }

        public long getLife(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Life;
        }

        public long getLuck(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Skills.getSkillList(true)[Skilltype.Luck].BaseValue +
                   Skills.getSkillList(true)[Skilltype.Luck].BonusValue;
        }

        /// <summary>
        /// Passes the factor fields through, but since the individual getters ignore them, the jar
        /// holds plain base plus bonus for each stat.
        /// </summary>
        public DSkillJar getAllSkills(DSkillJar pPotionFactor = new DSkillJar(), DSkillJar pPetFactor = new DSkillJar())
        {
            return new DSkillJar(getStrength(pPotionFactor.Strength, pPetFactor.Strength),
                getDexterity(pPotionFactor.Dexterity, pPetFactor.Dexterity),
                getIntelligence(pPotionFactor.Intelligence, pPetFactor.Intelligence),
                getStamina(pPotionFactor.Endurance, pPetFactor.Endurance),
                getLuck(pPotionFactor.Luck, pPetFactor.Luck)
            );
        }

        public long getMaxDamage()
        {
            return MaxDamageBase;
        }

        public long getMinDamage()
        {
            return MinDamageBase;
        }

        /// <summary>
        /// RecalcProperties sets min and max equal, so after it runs this equals either value.
        /// </summary>
        public double getAverageWeaponDamage()
        {
            return (MaxDamageBase + MinDamageBase) / 2.0;
        }

        public int getPortalDamageModifier()
        {
            return 0;
        }

        public string getName()
        {
            // Falls back to text such as "Water #90" when the constructor found no name in
            // PetNames.
            return Name ?? $"{Element} #{Index}";
        }

        public long getStamina(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Skills.getSkillList(true)[Skilltype.Endurance].BaseValue +
                   Skills.getSkillList(true)[Skilltype.Endurance].BonusValue;
        }

        public long getStrength(double? pPotionFactor = null, double? pPetFactor = null)
        {
            return Skills.getSkillList(true)[Skilltype.Strength].BaseValue +
                   Skills.getSkillList(true)[Skilltype.Strength].BonusValue;
        }
        public bool getCanSimulateFight()
        {
            return CanSimulateFight;
        }

        #endregion

        // Return current Stat presented by Enum, read from Skills data structure
        private long GetTotal(Skilltype type)
        {
            var skill = Skills.getSkillList(true)[type];
            return skill.BaseValue + skill.BonusValue;
        }

        // Update a skill base value, as in a NON-TRAINED base skill
        private void SetBase(Skilltype type, long value)
        {
            Skills.getSkillList(false)[type].BaseValue = value;
        }

        // Calculates Area and Weapons, as well as field visible in UI
        public void RecalcProperties(bool dungeonEnemy = false)
        {
            // The class is derived from Index alone, so the same slot always maps to the same
            // fighter class.
            Class = ClassTypeExtension.FromPetIndex(Index);

            // Faster and less math compared to original formula, same outcome
            var petBoni = 0.0;
            // The two bonus sources exclude each other; with no dungeon flag and no account or
            // collection, the bonus stays 0.
            if (dungeonEnemy)
            {
                // HabitatLevel 20 => 100% Bonus, 5% for each level
                petBoni = 0.05 * HabitatLevel;
            }
            else if (Account?.PetCollection != null && Element != PetClass.None)
            {
                // Only own habitat is calculated, 5% for each collected pet
                petBoni = 0.05 * Account.PetCollection.NumberOfCollectedPets[Element];
            }

            // Example: habitat 5 (base 14), level 9 and 4 collected pets of the element give 14 ×
            // 10 × 1.2 = 168, so subStat is 84 and Luck is 126. The cast truncates any fraction.
            var dmg = (int)(BaseStatArray[HabitatLevel] * (Level + 1) * (1.0 + petBoni));
            var subStat = (int)Math.Round(0.5 * dmg);
            Luck = (int)Math.Round(0.75 * dmg);
            // Armor grows linearly with level, e.g. level 9 with a reduction value of 5 gives 45.
            Armor = Level * Class.MaxDamageReductionVal();
            Endurance = dmg; // Wer lesen kann, ist klar im Vorteil
            var wpnMod = Class.WeaponMultiplier();
            // Weapon damage uses only level and class, so neither habitat nor collection bonus
            // affects it.
            var weaponBase = (Level + 1) * wpnMod;
            (Strength, Dexterity, Intelligence) = Class switch
            {
                // => +10 % hit chance
                ClassType.Mage => (subStat, subStat, dmg),
                // => +10% crit chance
                ClassType.Scout => (subStat, dmg, subStat),
                // => +20% blocking
                ClassType.Warrior => (dmg, subStat, subStat),
                _ => (Strength, Dexterity, Intelligence)
            };
            // The tuple assignment above already wrote the bases through the property setters;
            // these calls pass the same values on to Skills.changeBaseValue.
            Skills.changeBaseValue(Skilltype.Strength, Strength);
            Skills.changeBaseValue(Skilltype.Dexterity, Dexterity);
            Skills.changeBaseValue(Skilltype.Intelligence, Intelligence);
            Skills.changeBaseValue(Skilltype.Endurance, Endurance);
            Skills.changeBaseValue(Skilltype.Luck, Luck);

            // Basisschaden ist immer ungerade, Schaden immer gerade. Untere Grenze auf Basis kommt genauso häufig, wie obere Grenze, cool!
            MinDamageBase = (int)(Math.Floor(weaponBase) % 2 == 0 ? Math.Floor(weaponBase) : Math.Ceiling(weaponBase));
            MaxDamageBase = MinDamageBase; // Value is shown as 'Average', but is used as MinDamageBase and MaxDamage
        }

        /// <summary>
        /// Only a findable pet with cached requirements can match; the location and finish time are
        /// judged by PetRequirements.
        /// </summary>
        public bool RequirementsMet(QuestLocation loc, DateTime questFinish)
        {
            if (!CanBeFound || petRequirements == null)
            {
                return false;
            }

            return petRequirements.AreRequirementsMet(questFinish, loc);
        }

        public void Update(List<long> array)
        {
            // Expects at least 17 values: 0 index, 1 level, 2 armor, 3 class, 4 to 8 base stats, 9
            // to 13 bonus stats, 14 and 15 damage, and 16 element.
            Index = (int)array[0];
            Level = (int)array[1];
            Armor = (int)array[2];
            Class = (ClassType)array[3];
            var baseSkills = new SkillJar((int)array[4], (int)array[5], (int)array[6], (int)array[7], (int)array[8]);
            var boniSkills = new SkillJar((int)array[9], (int)array[10], (int)array[11], (int)array[12], (int)array[13]);
            // Replaces the Skills object, so the bonus values now come from this record.
            Skills = new Skills(baseSkills, boniSkills);
            MinDamageBase = (int)array[14];
            MaxDamageBase = (int)array[15]; // oddly, MaxDamage is defined as the AVERAGE damage on PB, while it's min/max on other pages...
            // A zero element field falls back to the block that contains the index; any other
            // value v maps to PetClass v + 1.
            Element = array[16] == 0 ? PetClassExtensions.FromIndex((int)array[0]) : (PetClass)((int)array[16] + 1);
            // Runs last and reassigns Class, Armor, the five base stats and both damage values
            // from the formula.
            RecalcProperties();
        }

        public void RefreshInfos()
        {
            // Only sends the request and logs a failure; this method sets no field itself.
            var msg = Account?.Send(new PetGetStatsCommand(Index));
            if (msg?.IsError == true)
            {
                Account?.Log.writeLog("Could not update pet stats: " + msg.ErrorString, LogWeight.Error, LogSource.Pet);
            }
        }

        public bool FeedIt()
        {
            if (Account == null) return false;
            var fruits = Account.PetCollection.Fruits;
            // Refuses unowned pets (level 0) and elements with no fruit in the bag. Fruits rescans
            // the bag on each access.
            if (Level <= 0 || fruits[Element] <= 0)
            {
                Account.Log.Warn("Could not feed pet (invalid choice)", LogSource.Pet);
                return false;
            }

            var fruitType = (int)Element; // Fruits of pet class: 0 = none, Shadow = 1, Light = 2, Earth = 3, Fire = 4, Water = 5
            Account.Log.Info(string.Format(Resources.PetFed, Element.LocalizedName()), LogSource.Pet);
            // Sends the element's numeric value as the fruit type, together with this pet's index.
            var msg = Account.Send(new UsePetItemCommand(fruitType, Index));
            if (msg.IsError)
            {
                Account.Log.Error($"Error occured during feeding of {Index}: {msg.ErrorString} ({fruitType},{Index})", LogSource.Pet);
            }

            // Returns true only when the server reply carried no error.
            return !msg.IsError;
        }

        // Get pet index from element & number (1-20) - 21 for 1, 40 for 20 (so, baseindex-1 for 1-20)
        public static int IndexFromNumber(PetClass element, int number)
        {
            // Example: Shadow (1) with number 7 gives 7; Water (5) with number 20 gives 100.
            return ((int)element - 1) * 20 + number;
        }

        // Get numeric (1-20) from element and index (21-100)
        public static int NumberFromIndex(PetClass element, int index)
        {
            // Inverse of IndexFromNumber. There is no range check, so an index outside the
            // element's block gives a result outside 1 to 20, e.g. Light with index 5 gives -15.
            return index - ((int)element - 1) * 20;
        }

        public override string ToString()
        {
            return $"{Element} pet, index {Index}, level {Level}, findable={CanBeFound}";
        }

        public double GetWinChance(IFighter pEnemy)
        {
            // Simulates with empty potion and pet jars on both sides and turns the fraction into a
            // percentage. For example, 0.87654 becomes 87.654 with the new simulation setting and
            // 87.65 without it.
            var c = Math.Round(IFightSimulator.Instance.simulate(this, pEnemy, (DSkillJar.Empty, DSkillJar.Empty), (DSkillJar.Empty, DSkillJar.Empty), SimulationType.WinChance) * 100,
                    GlobalSettings.Settings.EnableNewSimulation ? 3 : 2);
            Account?.Log.writeLog($"Pet {getName()} Level {Level} has a Winchance of {c}% against {pEnemy.getName()} Level {pEnemy.getLevel()}", LogWeight.Debug, LogSource.Pet);
            return c;
        }

        // Values as observed directly in game as pet base stats, indexed by habitat (i.e. base strength is [1] for 10, [20] for 160)
        private static readonly int[] BaseStatArray =
            { 0, 10, 11, 12, 13, 14, 16, 18, 20, 25, 30, 35, 40, 50, 60, 70, 80, 100, 130, 160, 160 };
    }

    public static class PetClassExtensions
    {
        /// <summary>
        /// Maps blocks of 20: 1 to 20 Shadow, 21 to 40 Light, 41 to 60 Earth, 61 to 80 Fire and 81
        /// to 100 Water. Zero, negative values and values above 100 give None.
        /// </summary>
        public static PetClass FromIndex(int index)
        {
            PetClass petType;
            if (index <= 100 && index >= 81)
            {
                petType = PetClass.Water;
            }
            else if (index <= 80 && index >= 61)
            {
                petType = PetClass.Fire;
            }
            else if (index <= 60 && index >= 41)
            {
                petType = PetClass.Earth;
            }
            else if (index <= 40 && index >= 21)
            {
                petType = PetClass.Light;
            }
            else if (index <= 20 && index >= 1)
            {
                petType = PetClass.Shadow;
            }
            else
            {
                petType = PetClass.None;
            }

            return petType;
        }

        /// <summary>
        /// Throws for any value outside the six listed elements.
        /// </summary>
        public static string LocalizedName(this PetClass element)
        {
            return element switch
            {
                PetClass.None => Resources.None,
                PetClass.Shadow => Resources.PetTypeShadow,
                PetClass.Light => Resources.PetTypeLight,
                PetClass.Earth => Resources.PetTypeEarth,
                PetClass.Fire => Resources.PetTypeFire,
                PetClass.Water => Resources.PetTypeWater,
                _ => throw new ArgumentOutOfRangeException(nameof(element), element, null)
            };
        }

        /// <summary>
        /// None and any unlisted element map to DungeonType.None.
        /// </summary>
        public static DungeonType GetDungeonType(this PetClass element)
        {
            return element switch
            {
                PetClass.Shadow => DungeonType.PetShadow,
                PetClass.Light => DungeonType.PetLight,
                PetClass.Earth => DungeonType.PetEarth,
                PetClass.Fire => DungeonType.PetFire,
                PetClass.Water => DungeonType.PetWater,
                _ => DungeonType.None
            };
        }

        /// <summary>
        /// Every dungeon type other than the five pet dungeons yields PetClass.None.
        /// </summary>
        public static PetClass GetPetClass(this DungeonType element)
        {
            return element switch
            {
                DungeonType.PetShadow => PetClass.Shadow,
                DungeonType.PetLight => PetClass.Light,
                DungeonType.PetEarth => PetClass.Earth,
                DungeonType.PetFire => PetClass.Fire,
                DungeonType.PetWater => PetClass.Water,
                _ => PetClass.None
            };
        }
    }

    /// <summary>
    /// Various info about owned pets - "ownpets" section
    /// </summary>
    public sealed class PetCollection : GameElement
    {
        private Account account;

        /// <summary>
        /// Creates one PetDungeon entry per element other than None, keyed by its dungeon type. The
        /// keys are created only here; UpdatePetDungeons later changes each entry's unlock state
        /// and progress.
        /// </summary>
        public PetCollection(Account acc) : base("PetCollection", acc, LogSource.Pet)
        {
            account = acc;
            PetDungeons = Enum.GetValues<PetClass>().Where(c => c != PetClass.None).Select(c => c.GetDungeonType()).ToDictionary(t => t, CreateEntry);
        }

        public Dictionary<DungeonType, Dungeons.PetDungeon> PetDungeons { get; }
        /// <summary>
        /// Stays empty until UpdateOwnPets runs; after that it always holds 100 pets, with position
        /// p holding index p + 1.
        /// </summary>
        public Pet[] Pets { get; private set; } = [];

        public int TotalNumberOfCollectedPets { get; private set; }
        public EnumMap<PetClass, int> NumberOfCollectedPets { get; } = new();
        public EnumMap<PetClass, int> LevelOfNextPetToExplore { get; } = new();

        public int Honor { get; private set; }

        public int Rank { get; private set; }

        public int EnemyID { get; private set; }

        public int EnemyLevelTotal { get; private set; }

        public int EnemyPetCount { get; private set; }

        public DateTime NextFreeFight { get; private set; }

        public DateTime EnemyRerollDate { get; private set; }
        // Fruits (food items) in the bag, counted per element
        public EnumMap<PetClass, int> Fruits
        {
            get
            {
                var fruits = new EnumMap<PetClass, int>();
                // Built fresh from the bag on every access; each food item adds one to the count
                // of its element.
                foreach (var (_, fruit) in account.Bag.GetItems<PetItem>(p => p.IsFood)) fruits[fruit.Element]++;
                return fruits;
            }
        }
        public EnumMap<PetClass, bool> FightsDone { get; } = new();
        // Number of pets explored _in_ this habitat
        public EnumMap<PetClass, int> ExploredPetCounts { get; } = new();

        // Top three pets of element, where pet lvl>1, Level + habitatLevel is a decent enough metric to sort by
        public IEnumerable<Pet> TopThreePets(PetClass petClass)
        {
            // The score weighs habitat position four times as much as level: level 50 at habitat
            // 10 scores 90 and beats level 80 at habitat 2, which scores 88. Pets at level 0 or 1
            // are left out.
            return Pets.Where(p => p.Level > 1 && p.Element == petClass)
                       .OrderByDescending(p => p.Level + Pet.NumberFromIndex(p.Element, p.Index) * 4)
                       .Take(3);
        }

        public void UpdateOwnPets(string raw)
        {
            // Indexes used: 2 to 101 for levels and 110 to 209 for fed counts of pets 1 to 100,
            // 103 for total collected, 210 to 214 for explored per element, 223 to 227 for fights
            // done, 231 to 237 for opponent and timing data, 238 to 242 for the next exploration
            // level, and 250 to 254 for pet skills.
            var petData = raw.MakeLongList();
            TotalNumberOfCollectedPets = (int)petData[103];

            ExploredPetCounts[PetClass.Shadow] = (int)petData[210];
            ExploredPetCounts[PetClass.Light] = (int)petData[211];
            ExploredPetCounts[PetClass.Earth] = (int)petData[212];
            ExploredPetCounts[PetClass.Fire] = (int)petData[213];
            ExploredPetCounts[PetClass.Water] = (int)petData[214];

            // Only a value of exactly 1 counts as done.
            FightsDone[PetClass.Shadow] = petData[223] == 1;
            FightsDone[PetClass.Light] = petData[224] == 1;
            FightsDone[PetClass.Earth] = petData[225] == 1;
            FightsDone[PetClass.Fire] = petData[226] == 1;
            FightsDone[PetClass.Water] = petData[227] == 1;

            EnemyID = (int)petData[231];
            // Server timestamps are converted to local time through the account's server.
            NextFreeFight = account.Server.GetLocalTime(petData[232]);
            Rank = (int)petData[233];
            Honor = (int)petData[234];
            EnemyPetCount = (int)petData[235];
            EnemyLevelTotal = (int)petData[236];
            EnemyRerollDate = account.Server.GetLocalTime(petData[237]);

            LevelOfNextPetToExplore[PetClass.Shadow] = (int)petData[238];
            LevelOfNextPetToExplore[PetClass.Light] = (int)petData[239];
            LevelOfNextPetToExplore[PetClass.Earth] = (int)petData[240];
            LevelOfNextPetToExplore[PetClass.Fire] = (int)petData[241];
            LevelOfNextPetToExplore[PetClass.Water] = (int)petData[242];

            // These five values go to the account's pet skills at the very end, after all pets are
            // rebuilt.
            var baseSkills = new SkillJar(petData[250], petData[251], petData[252], petData[253], petData[254]);
            var skills = new Skills(baseSkills);

            // Update pet (info) entires based on data in petData
            Pets = Enumerable.Range(1, 100).Select(i =>
            {
                // For pet i, the level sits at position i + 1 and the fed count at position i +
                // 109.
                var lvl = (int)petData[2 + i - 1];
                var fed = (int)petData[110 + i - 1];
                var petClass = PetClassExtensions.FromIndex(i);
                var explored = ExploredPetCounts[petClass];
                // Eggs (counted by petsExplored) are allocated to the lowest IDs without regard from which habitat they actually are, though counted per base 20 block
                return new Pet(account, i, lvl, fed, IsFindable(i, explored, lvl), petClass);
            }).ToArray();

            // The counts rely on the array order, so element e covers positions 20e to 20e + 19.
            for (var element = 0; element < 5; element++)
            {
                var count = 0;
                var count100 = 0;
                var count150 = 0;
                var count200 = 0;
                for (var position = 0; position < 20; position++)
                {
                    var petlevel = Pets[position + element * 20].Level;
                    if (petlevel > 0)
                    {
                        count += 1;
                        if (petlevel >= 100)
                        {
                            count100 += 1;
                        }

                        if (petlevel >= 150)
                        {
                            count150 += 1;
                        }

                        if (petlevel >= 200)
                        {
                            count200 += 1;
                        }
                    }
                }

                // A loop value of 0 becomes Shadow and 4 becomes Water. For the bonus below, 20
                // owned pets with 10 at 100+, 4 at 150+ and 2 at 200+ give floor(20 + 5 + 1 + 0.5)
                // = 26, stored as 0.26; a single level 200 pet adds 2.
                var petclass = (PetClass)element + 1;
                // Calculate change of gaining lootable items
                account.PetBoni[petclass] = Math.Round((Math.Floor(count + count100 * 0.5 + count150 * 0.25 + count200 * 0.25) / 100.0), 2);
                // Must be set before the recalculation loop below, which reads this count for each
                // pet's stat bonus.
                NumberOfCollectedPets[petclass] = count;
            }

            // Second pass: the constructors ran with the previous counts, so the stats are redone
            // here with the counts just computed.
            foreach (var pet in Pets)
            {
                pet.RecalcProperties();
            }

            UpdatePetDungeons();
            account.updatePetSkills(skills);
        }

        // Only update a single pet, facilitates usage of timers etc
        public void UpdatePetStats(string ownpetstats)
        {
            var array = ownpetstats.MakeLongList();
            // The record's first value is the 1-based pet index. Pets must already be filled by
            // UpdateOwnPets, or the lookup fails.
            var pos = (int)array[0] - 1;
            Pets[pos].Update(array);
        }

        public void UpdatePetDungeons()
        {
            foreach (var (type, petDungeon) in PetDungeons)
            {
                // Every pet dungeon unlocks at account level 75, whatever its element.
                petDungeon.IsUnlocked = account.Level >= 75;
                var petClass = type switch
                {
                    DungeonType.PetEarth => PetClass.Earth,
                    DungeonType.PetFire => PetClass.Fire,
                    DungeonType.PetLight => PetClass.Light,
                    DungeonType.PetShadow => PetClass.Shadow,
                    DungeonType.PetWater => PetClass.Water,
                    _ => PetClass.None
                };
                if (petClass != PetClass.None)
                {
                    // Progress is one past the explored count, e.g. 6 explored gives progress 7.
                    petDungeon.Progress = ExploredPetCounts[petClass] + 1;
                }
            }
        }

        private Dungeons.PetDungeon CreateEntry(DungeonType type)
        {
            return new Dungeons.PetDungeon(account, type);
        }

        /// <summary>
        /// An owned pet (level not 0) is never findable. Otherwise its position inside the block
        /// must not exceed the explored count, with the first three always allowed: index 45 has
        /// position 5, so it is findable with 5 or more explored but not with 2.
        /// </summary>
        internal static bool IsFindable(int i, int exploredPetsForPetClass, int level)
        {
            if (level != 0)
            {
                return false;
            }

            var baseIndex = (i - 1) % 20 + 1;
            return Math.Max(exploredPetsForPetClass, 3) >= baseIndex;
        }
    }
}

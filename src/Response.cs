/*
 * Turns one server reply, a flat key-to-string dictionary, into updates on the Account and a set
 * of typed results. The constructor stores the account, command and raw data, reads an "Error" or
 * "error" entry into ErrorString and ErrorType, and then runs ParseBaseResponses whether or not
 * there was an error. ParseBaseResponses calls ParseKey once per known key, so each handler runs
 * only when its key is present, and a handler's exception is logged instead of stopping the
 * others. Fight data becomes FightRound arrays through GetFightRoundsFromFightList and
 * GetFightRoundsFromFightString. Fight commands add BaseResponse objects, which callers read back
 * with getResponse, hasResponse and TryGet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// One instance per reply. Apart from the error fields, which are internal set, its public results
/// are written only while the constructor runs.
/// </summary>
public class Response
{
    /// <summary>
    /// Account, Command and NewData are assigned before any parsing, because ParseBaseResponses and
    /// every handler read them. cmd may be null when the response comes from CreateErrorResponse.
    /// </summary>
    public Response(Account acc, Dictionary<string, string> data, ICommand cmd)
    {
        Account = acc;
        Command = cmd;
        NewData = data;
        // The capitalised key is tried first. For example, {"error":"cryptoid not found"} falls
        // through to the lowercase lookup and yields that text.
        string? errorString = data.GetValueOrDefault("Error") ?? data.GetValueOrDefault("error");
        if (!string.IsNullOrEmpty(errorString))
        {
            var cmdString = cmd?.CommandString();
            var time = DateTime.Now;
            ResponseType? respType = null;

            // The parser's result takes precedence, and the two literal messages are only a
            // fallback. For any other text ErrorType stays null while ErrorString is set, so
            // IsError is true even though ErrorType is null.
            var parsedErrorResponse = ResponseTypeParser.FromErrMsg(errorString);
            if (parsedErrorResponse != null)
            {
                respType = parsedErrorResponse;
            }
            else
            {
                if (errorString == "cryptoid not found")
                {
                    respType = ResponseType.ERR_SESSION_ID_EXPIRED;
                }else if (errorString == "password security is outdated")
                {
                    respType = ResponseType.ERR_PASS_SEC_OUT;
                }
            }

            ErrorString = errorString;
            ErrorType = respType;
            // Login commands and the two listed messages are not logged. A null cmd is neither
            // login type, so it is logged, and cmd?.CommandString() then gives an empty part in
            // the message.
            if (cmd is not LoginCommand && cmd is not SFAccountCharLoginCommand && errorString != "sessionid invalid" && errorString != "Command has been disabled")
                new LogEntry(LogSource.Core, LogWeight.Trace, "", "", null, false, false, false).send("Server Error: " + errorString + ", Command: " + cmd?.CommandString());
        }

        // Runs for error replies too, so any state keys that come along with an error still update
        // the Account.
        ParseBaseResponses();
    }

    /// <summary>
    /// The raw reply. Every handler and ExtractList read from here, and none of them change it.
    /// </summary>
    protected Dictionary<string, string> NewData { get; }
    /// <summary>
    /// Assigned at the start of ParseBaseResponses, which the constructor always calls, so it is
    /// never null after construction.
    /// </summary>
    public List<BaseResponse> BaseResponses { get; private set; } = null!;
    public OtherPlayer? OtherPlayer { get; private set; }
    public List<OtherPlayer>? OtherPlayerHoF { get; private set; }
    public DiceReward? DiceReward { get; private set; }
    /// <summary>
    /// Set only when the gamble key is present. It stays null when the reply has no gamble result.
    /// </summary>
    public bool? wonGamble { get; private set; }
    public string? viewMail { get; private set; }
    public int? gemMineResult { get; private set; }
    /// <summary>
    /// Filled from the "Arenarank" key, not from "underworldrank", which goes to
    /// Account.Underworld.Rank instead.
    /// </summary>
    public int? underworldRank { get; private set; }
    public FightResponse? FightResponse { get; private set; }
    public List<GuildData>? HofGuilds { get; private set; }
    public Account Account { get; protected set; }
    public ICommand? Command { get; protected set; }
    public string? ErrorString { get; internal set; }
    public ResponseType? ErrorType { get; internal set; }
    public DateTime? ServerTime { get; protected set; }

    /// <summary>
    /// Depends only on ErrorString, so an unrecognised error message still counts as an error.
    /// </summary>
    public bool IsError
    {
        get { return !string.IsNullOrEmpty(ErrorString); }
    }

    public bool IsSuccess
    {
        get { return !IsError; }
    }

    /// <summary>
    /// Returns null for a missing key instead of throwing as the dictionary indexer would.
    /// </summary>
    public string? this[string key] {
        get
        {
            if (!NewData.TryGetValue(key, out var value))
                return null;

            return value;
        }
    }

    public bool TryGetValue(string key, out string? value)
    {
        return NewData.TryGetValue(key, out value);
    }

    /// <summary>
    /// Creates a fake response, mostly for local actions only
    /// </summary>
    /// <param name="acc">Account for event listeners, ...</param>
    /// <param name="message">Message</param>
    /// <param name="cmd"></param>
    /// <returns></returns>
    public static Response CreateErrorResponse(Account acc, string message, ICommand? cmd = null)
    {
        // Putting the message under "Error" makes the constructor treat it as a server error. The
        // rest of the parse finds no other keys, so apart from that error handling it changes
        // nothing.
        var replacementValues = new Dictionary<string, string>()
        {
            { "Error", message }
        };
        // The null-forgiving operator only silences the compiler. A null cmd reaches the
        // constructor and Command stays null.
        return new Response(acc, replacementValues, cmd!);
    }

    public static Response Empty(Account acc, ICommand cmd)
    {
        // No keys and no error, so IsSuccess is true and parsing changes nothing.
        return new Response(acc, new Dictionary<string, string>(), cmd);
    }

    /// <summary>
    /// Each key is handled separately through ParseKey, so one bad value is logged and the
    /// remaining keys are still applied. The order matters in places: ownplayername comes before
    /// owngroupsave, which compares member names with Account.Name, and owntower comes before
    /// companionequipment, which needs the companions that owntower creates.
    /// </summary>
    private void ParseBaseResponses()
    {
        // A fresh list on every parse. Only the Hellevator branch and ProcessFightCommandResponses
        // add to it.
        BaseResponses = new();

        ParseKey("resources", res =>
        {
            Account.updateResources(res, Command);
        });

        ParseKey("login count", login_count => { Account.Settings.LoginCount = int.Parse(login_count); });
        ParseKey("timestamp", timestamp => { ServerTime = SFTools.TimeReturnUnix2DateUtc(long.Parse(timestamp)); });
        // Values arrive scaled by 100. For example, "1250" gives 12.5 wages per hour, and
        // workreward, fight costs and guild skill prices use the same conversion.
        ParseKey("wagesperhour", wagesperhour => { Account.WagesPerHour = long.Parse(wagesperhour) / 100.0; });
        // Only the value 1 records today's server date. Any other number leaves UsedDate
        // unchanged.
        ParseKey("toilettfull", toilettfull =>  { if (int.Parse(toilettfull) == 1) Account.Toilet.UsedDate =Account.Server.CurrentTime.Date; });
        ParseKey("toiletstate", toiletstate =>
        {
            var vals = SFTools.MakeIntList(toiletstate);
            // Only the third value is used. Fewer than three values throws, and ParseKey catches and
            // logs it.
            Account.Toilet.AvailableSacrifices = vals[2];
        });
        ParseKey("scrapbook", scrapbook =>
        {
            // The album is created the first time it is needed and then updated. After the ??=
            // assignment the ?. never short-circuits.
            Account.Album ??= new Scrapbook(Account);
            Account.Album?.UpdateScrapbook(scrapbook);
        });
        ParseKey("cryptoid", cryptoid =>
        {
            // Every '|' is stripped from the value, and the ini file is then asked to save the new
            // value.
            Account.Settings.tempCryptoID = cryptoid.Replace("|","");
            IniFile.Instance.RequestSave();
        });
        ParseKey("cryptokey", cryptokey =>
        {
            Account.Settings.tempCryptoKey = cryptokey.Replace("|", "");
            IniFile.Instance.RequestSave();
        });
        // Any non-zero number switches happy hour on, and zero switches it off.
        ParseKey("skipallow", skipallow => { Account.Tavern.IsHappyHour = int.Parse(skipallow) != 0; });
        ParseKey("ownplayername", ownplayername => { Account.Name = ownplayername; });
        ParseKey("usersettings", usersettings =>
        {
            // Only the fifth '/'-separated field is read. For example, "1/0/0/0/b" selects Quest
            // and "1/0/0/0/a" selects Expedition. A missing fifth field gives null, which is
            // logged as an error and leaves the setting unchanged.
            var settings = usersettings.Split('/');
            var stgsVal = settings.Length > 4 ? settings[4] : null;
            if (stgsVal == "a")
            {
                Account.Tavern.ExpeditionSetting = AdventureSetting.Expedition;
                return;
            }

            if (stgsVal == "0" || stgsVal == "b")
            {
                Account.Tavern.ExpeditionSetting = AdventureSetting.Quest;
                return;
            }

            Account.Log.writeLog($"Weird expedition/quest setting: {stgsVal}", LogWeight.Error, LogSource.RequestResponse);
        });
        ParseKey("owndescription", owndescription => { Account.Description = SFTools.GetSFDecString(owndescription); });
        // These are passed as method groups. ParseKey calls them with the raw value and catches
        // anything they throw.
        ParseKey("expeditionevent", Account.Tavern.Expeditions.updateTimes);
        ParseKey("expeditions", Account.Tavern.Expeditions.updateAvailable);
        ParseKey("expeditioncrossroad", Account.Tavern.Expeditions.updateCrossRoad);
        ParseKey("expeditionstate", Account.Tavern.Expeditions.updateState);
        ParseKey("expeditionmonster", Account.Tavern.Expeditions.updateMonster);
        ParseKey("expeditionhalftime", Account.Tavern.Expeditions.updateHalfTime);
        ParseKey("owngroupname", owngroupname => { Account.GuildName = owngroupname; });
        ParseKey("tavernspecial", tavernspecial => { Account.Event = EventUtils.fromNr(tavernspecial); });
        ParseKey("tavernspecialsub", tavernspecialsub =>
        {
            // A non-numeric value leaves Account.SubEvent unchanged.
            if (!int.TryParse(tavernspecialsub, out var val))
                return;
            // OR-ing every defined SubEvent value builds a mask of all known flags.
            SubEvent known_bits = SubEvent.None;
            foreach (SubEvent v in Enum.GetValues<SubEvent>())
            {
                known_bits |= v;
            }

            SubEvent current = (SubEvent)val;
            // Despite its name, this holds the known part of current. For example, if the defined
            // flags were 1, 2 and 4 and val were 9, the result would be 1. That differs from 9, so
            // a warning is logged, and only 1 is stored.
            SubEvent unknown = (known_bits & current);
            if (unknown != current)
            {
                Account.Log.writeLog("Unknown Sub-Events are active" + val.ToString(), LogWeight.Warn, LogSource.RequestResponse);
            }
            Account.SubEvent = unknown;
        });

        // Either the full save or the "#" delta marks the reply as carrying the player. Further
        // down this also triggers RecalcFighter, even when the delta could not be merged.
        var hasPlayerSave = NewData.ContainsKey("ownplayersave") || NewData.ContainsKey("#ownplayersave");
        if (hasPlayerSave)
        {
            // When both keys are present, the delta is the one applied.
            var containsChangedOnlyStats = NewData.ContainsKey("#ownplayersave");
            // Stays null when the delta cannot be merged, and then the stored save is kept.
            string? newSave = null;
            if (containsChangedOnlyStats)
            {
                try
                {
                    // The delta is a flat list of index/value pairs. For example, "3/50/7/2"
                    // applied to the stored save sets field 3 to 50 and field 7 to 2. A trailing
                    // unpaired element is skipped by the loop bound, and an index outside the
                    // stored save throws, which is caught below.
                    var changed = NewData["#ownplayersave"].Split('/').ToList();

                    //defensive copy of the last player save
                    var merged = Account.LastPlayerSave.Split('/').ToList();

                    //overwriting them manually
                    for (var i = 0; i < changed.Count - 1; i = i + 2)
                    {
                        merged[Convert.ToInt32(changed[i])] = changed[i + 1];
                    }

                    newSave = String.Join("/", merged);
                }
                catch (Exception ex)
                {
                    Account.Log.writeLog("Player-Update fehlgeschlagen.", LogWeight.Debug, LogSource.Account, ex);
                }
            }
            else
            {
                // The full save replaces the stored one outright.
                newSave = NewData["ownplayersave"];
            }

            if (newSave != null)
            {
                // The merged or full save is stored first, so the next delta is applied on top of
                // it.
                Account.LastPlayerSave = newSave;
                Account.updatePlayerSave(newSave.MakeList());
            }
        }

        ParseKey("questofferitems", items =>
        {
            // Three quest items are laid out back to back, 19 entries each. Index() pairs each
            // quest with 0, 1 and 2, so the third quest's item starts at entry 38.
            List<string> itemsList = SFTools.MakeList(items);
            var tavern = Account.Tavern;
            
            foreach (var (index, quest) in new[] { tavern.Quest1, tavern.Quest2, tavern.Quest3 }.Index())
            {
                int offset = index * 19;
                quest.Item = Item.parseItem(itemsList, offset);
            }
        });

        ParseKey("ownplayersaveequipment", items =>
        {
            
            List<string> itemsList = SFTools.MakeList(items);
            // Ten equipment slots are read at a stride of 19, so slot k starts at entry k*19.
            // parseItem can return null for a slot.
            Item?[] equipment = Enumerable.Range(0, 10).Select(i => Item.parseItem(itemsList, i * 19)).ToArray();
            // The tenth slot is read as a shield position whenever it parses as a Weapon.
            var shield = equipment[9];
            if (shield is not null && shield is Weapon)
            {
                //idk why, but the 2handed attribute reports wrong, so check whats there
                shield.SetItemPosition(ItemType.Shield);
            }
            bool hasChanged = false;
            foreach (var item in equipment)
            {
                // Only items that differ from the item the account already holds at that position
                // are equipped again, which keeps unchanged slots untouched.
                if (item is not null && !item.Equals(Account.getItem(item.Position), true))
                {
                    hasChanged = true;
                    Account.equipItem(item);
                }
            }

            // Every ItemType position that no parsed item occupies is deleted from the account.
            // hasChanged is set for each such position, even when that slot was already empty.
            foreach (var pos in Enum.GetValues<ItemType>().Where(val => equipment.All(it => it?.Position != val)))
            {
                Account.DeleteItem(pos);
                hasChanged = true;
            }

            if (hasChanged)
            {
                // A single notification with an empty property name covers all slot changes.
                Account.NotifyPropertyChanged("");
            }
        });
        ParseKey("storeitemsfidget", items =>
        {
            List<string> itemsList = SFTools.MakeList(items);
            // On the first reply the store is still null, so the update is skipped and the
            // constructor below takes the list. On later replies the existing store is updated and
            // ??= does nothing.
            Account.CharmStore?.UpdateShopData(itemsList);
            Account.CharmStore ??= new CharmStore(Account, itemsList);
        });
        ParseKey("storeitemsshakes", items =>
        {
            List<string> itemsList = SFTools.MakeList(items);
            Account.WeaponStore?.UpdateShopData(itemsList);
            Account.WeaponStore ??= new WeaponStore(Account, itemsList);
        });
        ParseKey("backpack",  bp =>
        {
            // Bag.Update reports whether anything changed, and only then is a notification raised.
            if (Account.Bag.Update(bp))
                Account.NotifyPropertyChanged("");
        });
        ParseKey("owntower", owntower =>
        {
            var towerVals = SFTools.MakeList(owntower);
            // All three companions are created together, using the warrior as the marker. After
            // that they are reused across replies.
            if (Account.CompanionWarrior == null)
            {
                Account.CompanionWarrior = new Companion(Account, ClassType.Warrior);
                Account.CompanionMage = new Companion(Account, ClassType.Mage);
                Account.CompanionScout = new Companion(Account, ClassType.Scout);
            }
            for (int i = 0; i < 3; i++)
            {
                // Loop index 0, 1 and 2 maps to class values 1, 2 and 3. The throwing arm cannot
                // be reached for these values.
                Companion m = (ClassType)(i + 1) switch
                {
                    ClassType.Warrior => Account.CompanionWarrior,
                    ClassType.Mage => Account.CompanionMage,
                    ClassType.Scout => Account.CompanionScout,
                    _ => throw new ArgumentOutOfRangeException()
                };
                // Each companion has a block of 148 entries, starting at entry 3. Its level is at
                // the base and its five skills are at base+4 to base+8. For example, the mage
                // (i=1) has base 151, level at 151 and skills at 155 to 159.
                var baseIndex = 3 + i * 148;
                m.Level = Convert.ToInt32(towerVals[baseIndex]);
                // Worked example for level 100: 100*1.4005-13 = 127.05, which rounds to 127.
                // 127/1.5 = 84.67 floors to 84 for the minimum, and 127*2/1.5 = 169.33 floors to
                // 169 for the maximum.
                m.MinDamageBase = (int)Math.Floor(Math.Round(m.Level * 1.4005 - 13) / 1.5);
                m.MaxDamageBase = (int)Math.Floor(Math.Round(m.Level * 1.4005 - 13) * 2 / 1.5);
                var tempsBase = new SkillJar(
                    int.Parse(towerVals[baseIndex + 4]), 
                    int.Parse(towerVals[baseIndex + 5]), 
                    int.Parse(towerVals[baseIndex + 6]),
                    int.Parse(towerVals[baseIndex + 7]),
                    int.Parse(towerVals[baseIndex + 8])
                );
                
                // Skills are rebuilt from the tower base values. Totals from getAllSkills are then
                // merged back in, so equipment bonuses are added on top of the base.
                m.Skills = new Skills(tempsBase, default, 0);
                var tempTotals = new Skills(SkillJar.Empty, (SkillJar)m.getAllSkills(), 0);
                m.Skills.mergeCharacterSkills(tempTotals, false);
            }

            // The whole tower list is also handed to the underworld, which reads its own fields
            // from it.
            Account.Underworld.UpdateTowerResponse(towerVals);
        });


        ParseKey("companionequipment", companionequipment =>
        {

            // The companions only exist once owntower has been parsed, in this reply or an earlier
            // one. Without them the equipment is ignored.
            if (Account.CompanionWarrior == null)
                return; // Account data is not safe
            
            var equipVals = companionequipment.MakeList();
            for (int i = 0; i < 3; i++)
            {
                Companion tower = i switch
                {
                    0 => Account.CompanionWarrior,
                    1 => Account.CompanionMage,
                    2 => Account.CompanionScout,
                    _ => throw new ArgumentOutOfRangeException()
                };
                List<Item> itemSet = new List<Item>();
                for (int item = 0; item < 10; item++)
                {
                    // Each companion has 10 items of 19 entries, which is 190 entries per
                    // companion. For example, the mage's (i=1) third item starts at 190 + 38 =
                    // 228.
                    int extractIndex = (19 * item) + i * 19 * 10;
                    Item? itOb = Item.parseItem(equipVals, extractIndex);
                    // Nulls are kept in the list too, and the ?. in the check below treats them as
                    // holding no position.
                    itemSet.Add(itOb);
                    if (itOb is null)
                    {
                        continue;
                    }

                    if (!itOb.Equals(tower.getItem(itOb.Position), true))
                    {
                        tower.equipItem(itOb);
                    }
                }

                // Positions not covered by any parsed item are removed from that companion only.
                foreach (var type in Enum.GetValues<ItemType>().Where(pos => itemSet.All(it => it?.Position != pos)))
                {
                    tower.DeleteItem(type);   
                }
            }
        });
        ParseKey("pendingrewards", Account.Mailbox.updateRewardMails);
        ParseKey("ownpetsstats", Account.PetCollection.UpdatePetStats);
        ParseKey("ownpets", Account.PetCollection.UpdateOwnPets);
        // Needs the fight result, at least one fight and one header, and a HellevatorFightCommand.
        // The floor is read from the stored Hellevator state before this reply's gtsave key, which
        // is parsed further down, is applied. ProcessFightCommandResponses still builds
        // FightResponse from the same data later on.
        if (Command is not null && NewData.TryGetValue("fightresult", out var fightResult) && ExtractList("fight",out var fightList) && ExtractList("fightheader", out var fightHeaderList) && Command is HellevatorFightCommand)
        {
            HellevatorFightResponse wrap = new(new BattleReward(fightResult, Account.Server), Account,
                Account.Hellevator.CurrentFloor, Command);
            BaseResponses.Add(wrap);
        }
        // The related otherplayer* keys are only read when "otherplayer" itself is present.
        ParseKey("otherplayer", otherPlayer =>
            {
                var target = new OtherPlayer(otherPlayer, Account);
                // Each nested ParseKey catches its own errors, so a bad name or equipment value
                // still leaves OtherPlayer assigned below.
                ParseKey("otherplayername", targetName => { target.Name = targetName; });
                ParseKey("otherdescription", targetDescription => { target.Description = SFTools.GetSFDecString(targetDescription); });
                ParseKey("otherplayergroupname", groupname => { target.GuildName = groupname; });
                ParseKey("soldieradvice", soldieradvice => { target.SoldierAdvice = int.Parse(soldieradvice); });
                ParseKey("otherplayersaveequipment", equip =>
                {
                    var eq = SFTools.MakeList(equip);
                    target.Equipment.Update(eq);
                });
                OtherPlayer = target;
            }
        );

        ParseKey("owngroupsave", owngroupsave =>
            {
                GuildPlayer[] Member = [];
                // Potions are only read when both the member list and the potion list are present.
                // Otherwise the else branch builds members from names alone.
                if (NewData.ContainsKey("owngroupmember") && NewData.ContainsKey("owngrouppotion"))
                {
                    var names = NewData["owngroupmember"].Split(',');
                    // Potions form a flat list with six entries per member. Entries i*6, i*6+2 and
                    // i*6+4 feed the three potion slots. For example, the second member (i=1) uses
                    // entries 6, 8 and 10.
                    var potions = NewData["owngrouppotion"].Split(',').Select(s => SFTools.ConvertToInt32(s)).ToArray();
                    List<GuildPlayer> Member_list = new List<GuildPlayer>();
                    for (int i = 0; i < names.Length; i++)
                    {
                        var newPlayer = new GuildPlayer(Account.Server);
                        // The account's own name is matched case-insensitively, and the Account
                        // object itself becomes that member, so its potions are not overwritten
                        // here.
                        if (names[i].Equals(Account.Name,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            newPlayer = Account;
                        }
                        else
                        {
                            newPlayer.Name = names[i];
                            try
                            {
                                // A potion slot is set only when it is empty or expired. A value
                                // of 0 means no potion.
                                if (newPlayer.Potion1 is null || newPlayer.Potion1.Expires < DateTime.Now)
                                {
                                    if (potions[i * 6] == 0)
                                    {
                                        newPlayer.Potion1 = null;
                                    }
                                    else
                                    {
                                        // The potion type and the potion size are both derived
                                        // from the same number's text.
                                        newPlayer.Potion1 = new Potion(Potion.GetPotionType(potions[i * 6].ToString()),
                                            Potion.GetPotionSize(potions[i * 6].ToString()));
                                    }
                                }

                                if (newPlayer.Potion2 is null ||
                                    newPlayer.Potion2.Expires < DateTime.Now)
                                {
                                    if (potions[i * 6 + 2] == 0)
                                    {
                                        newPlayer.Potion2 = null;
                                    }
                                    else
                                    {
                                        newPlayer.Potion2 = new Potion(
                                            Potion.GetPotionType(potions[i * 6 + 2].ToString()), Potion.GetPotionSize(potions[i * 6 + 2].ToString()));
                                    }
                                }

                                if (newPlayer.Potion3 is null ||
                                    newPlayer.Potion3.Expires < DateTime.Now)
                                {
                                    if (potions[i * 6 + 4] == 0)
                                    {
                                        newPlayer.Potion3 = null;
                                    }
                                    else
                                    {
                                        newPlayer.Potion3 = new Potion(
                                            Potion.GetPotionType(potions[i * 6 + 4].ToString()),
                                            Potion.GetPotionSize(potions[i * 6 + 4].ToString()));
                                    }
                                }
                            }
                            catch (IndexOutOfRangeException)
                            {
                            }
                        }

                        Member_list.Add(newPlayer);
                    }

                    Member = Member_list.ToArray();
                }
                else
                {
                    // Without potion data, members get only their names.
                    ParseKey("owngroupmember",
                        owngroupmember =>
                        {
                            Member = owngroupmember.Split(',').Select(p => new GuildPlayer(Account.Server) { Name = p })
                                .ToArray();
                        });
                }

                // The first owngroupsave creates the guild. Later ones update it in place.
                if (Account.Guild is null)
                    Account.Guild = Guild.InitAccountGuild(Account, owngroupsave, Member);
                else
                    Account.Guild.UpdateGroupSave(Member, owngroupsave, Account.Server);
                // These keys run after the guild exists, so Account.Guild is not null inside them.
                ParseKey("owngroupname",
                    owngroupname => { Account.Guild.Name = owngroupname; Account.GuildName = owngroupname; });
                ParseKey("owngrouprank", owngrouprank => { Account.Guild.Rank = int.Parse(owngrouprank); });
                // Each building type takes two entries: the price, scaled by 100, and the upgrade
                // value. For example, a type with value 2 reads entries 4 and 5. When the key is
                // missing, the prices are reset to null.
                ParseKey("groupskillprice", groupskillprice =>
                    {
                        string[] skillprices = groupskillprice.Split('/');
                        Account.Guild.GuildSkillPrice =
                            new Dictionary<GuildBuildingType, (double price, int upgradePossible)>();
                        foreach (var skill in Enum.GetValues<GuildBuildingType>())
                        {
                            var price = long.Parse(skillprices[(int)skill * 2]) / 100.0;
                            var upgradePossible = int.Parse(skillprices[(int)skill * 2 + 1]);
                            Account.Guild.GuildSkillPrice[skill] = (price, upgradePossible);
                        }
                    },
                    () => { Account.Guild.GuildSkillPrice = null; }
                );
                // A missing key clears the attacked guild, so a finished attack does not linger
                // from an earlier reply.
                ParseKey("owngroupattack",
                    owngroupattack => { Account.Guild.AttackedGuild = Guild.GetOtherGuild(Account.Server, owngroupattack); },
                    () => { Account.Guild.AttackedGuild = null; }
                );
                // A missing key clears the attacking guild, in the same way as above.
                ParseKey("owngroupdefense",
                    owngroupdefense => { Account.Guild.AttackingGuild = Guild.GetOtherGuild(Account.Server, owngroupdefense); },
                    () => { Account.Guild.AttackingGuild = null; }
                );
                ParseKey("owngroupdescription",
                    owngroupdescription =>
                    {
                        // The text is split at the first '§' only, so the rest of the description
                        // may contain more of them. Without a '§', CoatCode keeps its previous
                        // value.
                        string[] img_desc = owngroupdescription.Split('§', 2);
                        if (img_desc.Length > 1)
                        {
                            //§ is image Code
                            Account.Guild.CoatCode = img_desc[0];
                            Account.Guild.GuildInfo = img_desc[1];
                        }
                        else
                        {
                            Account.Guild.GuildInfo = owngroupdescription;
                        }

                        // The text is decoded once, after whichever branch stored it.
                        Account.Guild.GuildInfo = SFTools.GetSFDecString(Account.Guild.GuildInfo);
                    }
                );
            }
        );
        // Without a guild these keys are skipped silently.
        ParseKey("chatwhisper", chatwhisper => { Account.Guild?.UpdateWhispers(chatwhisper, Account); });
        ParseKey("chathistory", chathistory => { Account.Guild?.UpdateGuildChat(chathistory); });

        ParseKey("othergroup", othergroup =>
        {
            // A group entry without its name is ignored completely.
            if (!NewData.TryGetValue("othergroupname", out var otherGroupName))
                return;
            Guild attackGuild = Guild.GetOrInsertGuild(otherGroupName, Account.Server);
            GuildPlayer[] Member = [];
            ParseKey("othergroupmember",
                othergroupmember =>
                {
                    Member = othergroupmember.Split(',').Select(p => new GuildPlayer(Account.Server) { Name = p })
                        .ToArray();
                });
            // The last argument is true when the other group is the account's own guild.
            attackGuild.UpdateGroupSave(Member, othergroup, Account.Server, otherGroupName == Account.GuildName);
            ParseKey("othergrouprank", othergrouprank => { attackGuild.Rank = int.Parse(othergrouprank); });
            ParseKey("othergroupfightcost",
                othergroupfightcost => { attackGuild.FightPrice = long.Parse(othergroupfightcost) / 100.0; });
            ParseKey("othergroupdescription",
                description =>
                {
                    // Only the text after the first '§' is kept. No coat code is stored for other
                    // guilds.
                    attackGuild.GuildInfo =
                        SFTools.GetSFDecString(description.Contains('§') ? description.Split('§', 2)[1] : description);
                }
            );
        });
        ParseKey("Ranklistplayer",
            ranklistplayer =>
            {
                // Players are separated by ';', with empty entries dropped. Fields are rank, name,
                // guild, level, honor and class, in that order. For example, "1,A,G,300,9000,2" is
                // rank 1, level 300, class value 2.
                OtherPlayerHoF = ranklistplayer.Split(
                        [';'], StringSplitOptions.RemoveEmptyEntries)
                    .Select(s =>
                    {
                        var p = s.Split(',');
                        return new OtherPlayer(null, Account)
                        {
                            Rank = int.Parse(p[0]), Name = p[1], GuildName = p[2], Level = int.Parse(p[3]),
                            Honor = int.Parse(p[4]), Class = (ClassType)int.Parse(p[5])
                        };
                    }).ToList();
            });
        ParseKey("Arenarank", arenarank => { underworldRank = int.Parse(arenarank); });
        ParseKey("unitprice", Account.Fortress.UpdateUnitPrice);
        ParseKey("upgradeprice", Account.Fortress.UpdateUnitUpgradePrice);
        ParseKey("unitlevel", Account.Fortress.UpdateUnitLevels);
        ParseKey("fortressprice", Account.Fortress.UpdateBuildingPrices);
        ParseKey("fortressGroupPrice", Account.Fortress.UpdateGroupBonusPrices);
        ParseKey("underworldupgradeprice", Account.Underworld.UpdateUnitUpgradePrice);
        ParseKey("underworldprice", Account.Underworld.UpdateBuildingUpgradePrice);
        ParseKey("underworldrank", underworldrank => { Account.Underworld.Rank = int.Parse(underworldrank); });
        ParseKey("gemstonebackpackslot", gemstonebackpackslot => { gemMineResult = int.Parse(gemstonebackpackslot); });
        ParseKey("ranklistgroup", ranklistgroup =>
        {
            HofGuilds = new List<GuildData>();
            // Guilds are separated by ';'. The sixth field marks an attack only when it is exactly
            // "1".
            foreach (var a in ranklistgroup.Split(';').Where(a => a != ""))
            {
                string[] s = a.Split(',');
                HofGuilds.Add(new GuildData
                {
                    Rank = int.Parse(s[0]), Name = s[1], Leader = s[2], Member = int.Parse(s[3]),
                    Honor = int.Parse(s[4]), UnderAttack = s[5] == "1"
                });
            }
        });
        ParseKey("messagelist", messagelist => { Account.Mailbox.updateMessageList(messagelist); });
        ParseKey("combatloglist", messagelist => { Account.Mailbox.updateCombatLog(messagelist); });
        // Both keys write the same flag. If both are present, the coin value, parsed second, wins.
        ParseKey("gamblegoldvalue", gamblegoldvalue => { wonGamble = int.Parse(gamblegoldvalue) > 0; });
        ParseKey("gamblecoinvalue", gamblecoinvalue => { wonGamble = int.Parse(gamblecoinvalue) > 0; });
        ParseKey("messagetext", messagetext => { viewMail = messagetext; });
        ParseKey("workreward", workreward =>
        {
            // The reward is scaled by 100, so "12345" logs 123.45 gold. The account is then
            // refreshed.
            var gold = Convert.ToInt64(workreward) / 100.0;
            Account.Log.writeLog($"Finished City Guard. Got: {gold.Pretty()} gold", LogWeight.Info, LogSource.CityGuard);
            Account.update();
        });
        ParseKey("dragongoldbonus", dragongoldbonus =>
        {
            var dragongold = Convert.ToInt32(dragongoldbonus) / 100.0;
        });
        ParseKey("sfhomeid", sfhomeid => { Account.SfHomeId = SFTools.GetSFDecString(sfhomeid); });
        ParseKey("witch", response => Account.Server.Witch.Update(response));
        ParseKey("dummieequipment",  dummy =>
        {
            // The mannequin is created on first use and then updated from the list.
            Account.Manequin ??= new Equipment();
            Account.Manequin.Update(dummy.MakeList());
        });
        ParseKey("wheelresult", wheelresult =>
        {
            var resDat = SFTools.MakeList(wheelresult);

            // The first value is the prize type and the second is the amount. Gold amounts are
            // scaled by 100. For example, a gold result of "12345" gives 123.45, while the text
            // lookup receives the truncated 123.
            var resType = (FortuneResponseType)SFTools.ConvertToInt32(resDat[0]);
            double multVal = SFTools.ConvertToInt64(resDat[1]);
            if (resType is FortuneResponseType.Gold_Small or FortuneResponseType.Gold_Large)
            {
                multVal /= 100.0;
            }

            Account.Log.writeLog(
                $"Turned wheel of fortune: {WheelOfFortuneData.getResponseTypeText(resType, (int)multVal)}: {multVal.Pretty()}",
                LogWeight.Info, LogSource.WheelOfFurtune);
        });
        ParseKey("dailyreward", (dailyreward) =>
        {
            Account.Log.writeLog("Collected daily reward", LogWeight.Info, LogSource.Tavern);
            // The reward is parsed without a server and marked as won, only so that a log line can
            // be produced.
            var entry = new BattleReward(dailyreward, null) { Won = true };
            var description = entry.getStandardRewardLogString(true, false);
            Account.Log.writeLog(description, LogWeight.Info, LogSource.Tavern);
        });
        ParseKey("idle", Account.IdleGame.Update);
        ParseKey("calenderreward", (calenderreward) =>
        {
        });
        ParseKey("calenderinfo", calenderinfo =>
        {
            
            var vals = SFTools.MakeIntList(calenderinfo);
            // The list is cleared first, so it mirrors this reply exactly. Values come in
            // type/tier pairs, and a trailing unpaired value is ignored.
            Account.Calendar.Rewards.Clear();
            for (var i = 0; i + 1 < vals.Count; i += 2)
            {
                var rewardType = (CalendarRewardType)vals[i];
                // Unknown type numbers are kept as Unknown instead of being dropped.
                if (!Enum.IsDefined(rewardType))
                {
                    rewardType = CalendarRewardType.Unknown;
                }
                var rewardRank = vals[i + 1];
                Account.Calendar.Rewards.Add(new CalendarReward()
                {
                    Tier = rewardRank,
                    Type = rewardType
                });
            }
        });
        ParseKey("dailytaskrewardpreview", rewards =>
        {
            Account.Tasks.Daily.Rewards = Tasks.parseRewards(rewards);
        });
        ParseKey("eventtaskrewardpreview", rewards =>
        {
            Account.Tasks.Events.Rewards = Tasks.parseRewards(rewards);
        });
        ParseKey("eventtasklist", tasks =>
        {
            // Event tasks are read in groups of four, starting at entry 0. For example, 10 values
            // give tasks from entries 0–3 and 4–7, and entries 8–9 are dropped.
            var vals = SFTools.MakeLongList(tasks);
            Account.Tasks.Events.Tasks.Clear();
            for (var i = 0; i + 4 <= vals.Count; i+=4)
            {
                var rewards = vals.Slice(i, (i+4) - i);
                Account.Tasks.Events.Tasks.Add(new GameTask(rewards));
            }
        });
        ParseKey("dailytasklist", tasks =>
        {
            var vals = SFTools.MakeLongList(tasks);
            Account.Tasks.Daily.Tasks.Clear();

            // Daily tasks start at entry 1, so the first value is skipped. For example, 9 values
            // give tasks from entries 1–4 and 5–8.
            for (var i = 1; i + 4 <= vals.Count; i += 4)
            {
                var rewards = vals.Slice(i, (i + 4) - i);
                Account.Tasks.Daily.Tasks.Add(new GameTask(rewards));
            }
        });
        ParseKey("eventtaskinfo", eventInfo =>
        {
            // Entry 2 is the theme and entries 0 and 1 are the start and end times. The theme is
            // set first, so a list with fewer than three values throws before the times are
            // touched.
            var vals = SFTools.MakeIntList(eventInfo);
            var events = Account.Tasks.Events;
            events.Theme = (EventTaskTheme)vals[2];
            if (!Enum.IsDefined(events.Theme))
            {
                events.Theme = EventTaskTheme.Unknown;
            }
            events.Start = Account.Server.GetLocalTime(vals[0]);
            events.End = Account.Server.GetLocalTime(vals[1]);
        });


        ParseKey("dicestatus", Account.DiceGame.Update);
        ParseKey("dicereward", dicereward =>
        {
            var vals = SFTools.MakeList(dicereward);
            
            // The reply's dice type is one-based while the enum cast here is zero-based. Only gold
            // values are scaled by 100.
            DiceType type = (DiceType)(Convert.ToInt32(vals[0]) - 1);
            double val = Convert.ToInt64(vals[1]);
            if (type == DiceType.Gold)
            {
                val /= 100.0;
            }
            
            
            DiceReward = new DiceReward(type, val);
        });
        ParseKey("gtsave", Account.Hellevator.updateGtsave);
        ParseKey("gttime", Account.Hellevator.updateGttime);
        ParseKey("gtbracketlist", Account.Hellevator.updateGtbracket);
        ParseKey("gtrank", Account.Hellevator.updateGtrank);
        ParseKey("unlockfeature", unlockfeature =>
        {
            var ulfvals = SFTools.MakeList(unlockfeature);
            // Cleared and rebuilt from type/value pairs. A trailing unpaired value is ignored.
            Account.UnlockableFeatures.Clear();

            for (var i = 0; i + 1 < ulfvals.Count; i += 2)
            {
                var ulf = new UnlockableFeature((UnlockableFeatureType)Convert.ToInt32(ulfvals[i]), Convert.ToInt32(ulfvals[i + 1]));
                Account.UnlockableFeatures.Add(ulf);
            } 
        });
        ParseKey("dungeonprogresslight", dungeonprogresslight =>
        {
            // UpdateDungeonProgress reports whether anything changed, so the notification only
            // fires on a real change.
            if (Account.DungeonCollection.UpdateDungeonProgress(dungeonprogresslight, DungeonSideType.Light))
                Account.NotifyPropertyChanged(nameof(Account.DungeonCollection));
        });
        ParseKey("dungeonprogressshadow", dungeonprogressshadow =>
        {
            if (Account.DungeonCollection.UpdateDungeonProgress(dungeonprogressshadow, DungeonSideType.Shadow))
                Account.NotifyPropertyChanged(nameof(Account.DungeonCollection));
        });
        ParseKey("portalprogress", portalprogress =>
        {
            // Entry 0 is a zero-based floor and entry 2 is the last attack day, where 0 means
            // locked. For example, "4/x/0" gives floor 5 and a locked portal.
            var vals = SFTools.MakeList(portalprogress);
            var lastDay = int.Parse(vals[2]);
            var portalFloor = 1 + int.Parse(vals[0]);
            var isUnlocked = lastDay != 0;
            var hasProgressed = Account.LastPortalAttackDay != lastDay;
            Account.LastPortalAttackDay = lastDay;
            if (Account.DungeonCollection.Dungeons.TryGetValue(DungeonType.Portal, out var portal))
            {
                // The left operand is read before the assignment on the right runs, so this
                // compares the old value with the new one and stores the new one in a single
                // expression.
                hasProgressed |= portal.IsUnlocked != (portal.IsUnlocked = isUnlocked);
                hasProgressed |= portal.Progress != (portal.Progress = portalFloor);
            }

            if (hasProgressed)
            {
                Account.NotifyPropertyChanged(nameof(Account.DungeonCollection));
            }
        });
        ParseKey("smith", Account.Blacksmith.update);
        // Fight handling needs the command type to decide which result objects to build.
        if (Command is not null)
            ProcessFightCommandResponses();
        // Every collected response gets the same Account and Command. Both places that add entries
        // require a non-null Command, so Command! is never null here.
        for (int i = 0; i < BaseResponses.Count; i++)
        {
            BaseResponse response = BaseResponses[i];
            response.Account = Account;
            response.Command = Command!;
        }

        // Pets and the player save both feed fighter stats, so a change to either triggers a
        // recalculation.
        if (NewData.ContainsKey("ownpets") || hasPlayerSave)
        {
            Account.RecalcFighter();
        }

    }

    /// <summary>
    /// Fight i is paired with header i, and the loop stops at the shorter list. In companion mode
    /// each fight's foe starts with the life the previous fight left. For example, if fight 1 ends
    /// with the foe at 300, fight 2 starts the foe at 300 instead of the header value.
    /// </summary>
    private FightRound[] GetFightRoundsFromFightList(List<string> fights, List<string> fightheaders, bool arena, bool withCompanions)
    {
        List<FightRound> fightrounds = [];
        for (int i = 0; i < Math.Min(fights.Count, fightheaders.Count); i++)
        {
            long? foeLifeOverride =
                withCompanions && fightrounds.Count > 0 ? fightrounds.Last().FoeNewLife : null;
            
            List<FightRound> new_rounds = GetFightRoundsFromFightString(fights[i], fightheaders[i], arena, foeLifeOverride, withCompanions);
            fightrounds.AddRange(new_rounds);
        }

        return fightrounds.ToArray();
    }
    private List<FightRound> GetFightRoundsFromFightString(string fight_s, string startValues, bool arena, long? customFoeStartLife, bool withCompanions)
    {
        // The header is '/'-separated. By default the two sides' names sit at entries 6 and 53.
        string[] data = startValues.Split('/');
        int playerANameIdx = 6;
        int playerBNameIdx = 53;
        // The sides are swapped so that the account's side ends up as side A. This happens when
        // the account is side B, or when side A is someone else and side B is one of the guild's
        // members.
        if (data[playerBNameIdx] == Account.Name || (Account.Guild is not null && data[playerANameIdx] != Account.Name && Account.Guild.Member.Any(m => data[playerBNameIdx] == m.Name)))
        {
            (playerANameIdx, playerBNameIdx) = (playerBNameIdx, playerANameIdx);
        }

        // Entry 5 holds a type code. With companions, -391, -392 and -393 select the warrior, mage
        // and scout. Otherwise a negative code or a foreign name gives a plain Player with that
        // name, and anything else uses the Account itself.
        var typeOfFighter = int.Parse(data[5]);
        IFighter personA = (withCompanions, typeOfFighter) switch
        {
            (true, -391) => Account.CompanionWarrior, 
            (true, -392) => Account.CompanionMage, 
            (true, -393) => Account.CompanionScout,
            _ when data[playerANameIdx] != Account.Name || typeOfFighter < 0 => new Player(Account.Server) { Name = data[playerANameIdx] },
            _ => Account
        };
        try
        {
            IFighter personB;
            // In arena fights the foe is just a named Player. Otherwise a Monster is built from
            // the header: level at name+1, life at +2, strength, dexterity and intelligence at +4
            // to +6, stamina at +7 and luck at +8.
            if(arena)
            {
                personB = new Player(Account.Server) { Name = data[playerBNameIdx] };
            }
            else
            {
                var s = SFTools.ConvertToInt64(data[playerBNameIdx + 4], 0, true);
                var d = SFTools.ConvertToInt64(data[playerBNameIdx + 5], 0, true);
                var i = SFTools.ConvertToInt64(data[playerBNameIdx + 6], 0, true);
                personB = new Monster
                {
                    Name = data[playerBNameIdx],
                    Armor = 0,
                    ClassType = s > i && s > d ? ClassType.Warrior : i > d ? ClassType.Mage : ClassType.Scout,
                    Level = SFTools.ConvertToInt32(data[playerBNameIdx + 1], 0, true), 
                    Life = SFTools.ConvertToInt64(data[playerBNameIdx + 2], 0, true),
                    Strength = s,
                    Dexterity = d,
                    Intelligence = i,
                    Stamina = SFTools.ConvertToInt64(data[playerBNameIdx + 7], 0, true),
                    Luck = SFTools.ConvertToInt64(data[playerBNameIdx + 8], 0, true),
                    MaxDamage = 0,
                    MinDamage = 0
                };
            }
            //Heldenname Player 1
            var playerA = data[playerANameIdx - 1];

            //Heldenname Player 2
            var playerB = data[playerBNameIdx - 1];

            //Startlebensenergie Held 1, manche zu viel, andere zu wenig
            long start_live1 = Convert.ToInt64(data.GetValue(playerANameIdx + 2));

            //Startlebensenergie Held 2
            long start_live2 = customFoeStartLife ?? Convert.ToInt64(data.GetValue(playerBNameIdx + 2));

            // The first round starts with both sides at their starting life.
            FightRound fightround = new FightRound
            {
                FoeStartLife = start_live2,
                FoeNewLife = start_live2,
                YourStartLife = start_live1,
                YourNewLife = start_live1
            };
            List<FightRound> fightrounds = [];
            var elements = fight_s.Split('/');
            // Each round takes 9 fields: the attacker's id at 0, the damage type at 3 and the
            // target's new life at 6. For example, 20 fields give rounds at 0 and 9, and fields
            // 18–19 are ignored.
            for (int i = 0; (i + 8) < elements.Length; i += 9)
            {
                fightround.Foe = personB; // Monster
                fightround.You = personA; // Player

                var dmgval = int.Parse(elements[i + 3]);
                // Damage codes not defined in DamageType fall back to 0.
                DamageType dmgType = (DamageType)(Enum.IsDefined(typeof(DamageType), dmgval) ? dmgval : 0);
                //Trefferangabe wenn nen fehler kommt mus man den wert hier orndentlich pruefen
                long targetNewLife = long.Parse(elements[i + 6]);
                // When side A attacked, the round records A's hit and the foe's new life.
                // Otherwise it records the foe's hit and your new life.
                if (elements[i] == playerA) //Player ist player1
                {
                    fightround.YourDamage = dmgType;
                    fightround.FoeNewLife = targetNewLife;
                }
                else
                {
                    fightround.FoeDamage = dmgType;
                    fightround.YourNewLife = targetNewLife;
                }

                fightrounds.Add(fightround);
                // The next round starts from the current lives of both sides, so every round
                // carries both values even though only one changes.
                fightround = new FightRound
                {
                    FoeNewLife = fightrounds.Last().FoeNewLife,
                    YourNewLife = fightrounds.Last().YourNewLife,
                    Foe = personB,
                    You = personA
                };
            }

            return fightrounds;
        }
        catch (FormatException)
        {
            // A non-numeric value discards this whole fight. Other exceptions, such as a header
            // that is too short, are not caught here.
            return [];
        }
    }
    /// <summary>
    /// Not wrapped in ParseKey. It runs only when a command is present and returns early unless the
    /// fight result, the fight list and the header list all exist.
    /// </summary>
    private void ProcessFightCommandResponses()
    {
        //When a Fight happened, an Fight Result will follow, a type of BaseResponse that contains the Reward
        if (!NewData.TryGetValue("fightresult", out var fightResult) || !ExtractList("fight", out var fightList) || !ExtractList("fightheader", out var fightHeaderList))
            return;
        var fightResObj = new BattleReward(fightResult, Account.Server); 
        
        //Processing the actual fight rounds
        bool looksLikeTreasureMap = Command is EnterBaseDungeonCommand || Command is UnderworldGatherCommand;
        var looksLikeArena = !looksLikeTreasureMap && Command is not FinishQuestCommand;
        var rounds = GetFightRoundsFromFightList(fightList, fightHeaderList, looksLikeArena, looksLikeTreasureMap);
        // FightResponse is built for every fight command that reaches this point, whichever switch
        // branch applies.
        FightResponse = new FightResponse(fightResObj, rounds, Account);
        // More than one fight (a multi battle) counts as fought. The second switch below only runs
        // for a single fight.
        bool hasFought = fightList.Count > 1;
        BaseResponse? generatedType = null;
        switch (Command)
        {
            case EnterBaseDungeonCommand:
                //Handled in Command setState
                break;
            // Only multi-fight ALU gathering is passed on to quest handling here.
            case UnderworldGatherCommand { Item: UnderworldResourceType.ALU } gather when hasFought:
                Account.Tavern.HandleQuestDone(fightResObj, rounds);
                break;
            // A relived guild fight with several fights produces a GuildFightResponse.
            case ReliveGuildFightCommand rCmd when hasFought:
                generatedType =
                    new GuildFightResponse(rounds, rCmd.OtherGuild, Account, true, fightResult, Command);
                break;
            case PetPVPFightCommand:
                //None Fight: <player1>/<f1>/<f2>/<f3>/<f4>/<f5>/<f6>/player2/<v1>/<v2>/<v3>/<v4>/<v5>/<v6>/<power>
                //Fightresponse is simple, no rounds, but the player can gain gold and stuff
                // Therfore we ignore the fightresponse in equal cases, but gain informations somehow
                break;
        }


        // Multi Battles with rounds that have no expectations handling but get handeled
        if(generatedType is not null)
            BaseResponses.Add(generatedType);
        // Multi Battles ignore this part, and dont have any live change currently when they are fighting

        // Fights that start over and over again, no toilet action here.
        if (hasFought)
        {
            return;
        }            
        
        // This switch is only reached when there is exactly one fight.
        switch (Command)
        {
            case FinishQuestCommand:
                Account.Tavern.HandleQuestDone(fightResObj, rounds);
                break;
            case PetDungeonFightCommand:
            case PlayerPortalBattleCommand:
                //Has special treatment, dong nothing
                break;
            // Guild portal and hydra fights produce their own response objects, which are stamped
            // with Account and Command at the end of ParseBaseResponses.
            case GuildPortalBattleCommand:
                var resp = new GuildPortalResponse(fightResObj, rounds, Account, Command);
                BaseResponses.Add(resp);
                break;
            case AttackHydraCommand:
                var petResp = new GuildPetFightResponse(fightResObj, rounds, Account, Command);
                BaseResponses.Add(petResp);
                break;
        }
    }

    /// <summary>
    /// Returns the first response of type T, or null when there is none.
    /// </summary>
    public T? getResponse<T>() where T : BaseResponse
    {
        return BaseResponses.OfType<T>().FirstOrDefault();
    }

    public bool hasResponse<T>() where T : BaseResponse
    {
        return BaseResponses.Any(r => r is T);
    }
    /// <summary>
    /// Same lookup as getResponse, with a success flag for pattern-style use.
    /// </summary>
    public bool TryGet<T>(out T? response) where T : BaseResponse
    {
        response = BaseResponses.OfType<T>().FirstOrDefault();
        return response is not null;
    } 
    /// <summary>
    /// An unsuffixed key wins and gives a one-element list. Otherwise the numbered keys are
    /// collected from 1 upward until the first gap. For example, fight1, fight2 and fight4 yield
    /// only fight1 and fight2.
    /// </summary>
    private bool ExtractList(string headerName, out List<string> res)
    {
        res = [];
        if (NewData.TryGetValue(headerName, out var val))
        {
            res.Add(val);
            return true;
        }

        var idx = 1;
        while (NewData.TryGetValue(headerName + idx, out var currentIdx))
        {
            res.Add(currentIdx);
            idx++;
        }

        return res.Count > 0;
    }

    /// <summary>
    /// Runs parseFunc with the value when the key exists, and missingFunc when it does not and one
    /// was given. Exceptions from either are logged and sent, never rethrown. Nested calls from
    /// inside a handler read the same NewData.
    /// </summary>
    private
        void ParseKey(string respKey, Action<string> parseFunc, Action? missingFunc = null
        )
    {
        if (NewData.TryGetValue(respKey, out var result))
        {
            try
            {
                parseFunc(result);
            }
            catch (Exception e)
            {
                Account.Log.writeLog("Could not parse response key " + respKey, LogWeight.Error, LogSource.Core, e)
                    .send("");
            }
        }
        else if (missingFunc != null)
        {
            try
            {
                missingFunc();
            }
            catch (Exception e)
            {
                Account.Log.writeLog("Error handling the missing case for " + respKey, LogWeight.Error, LogSource.Core,
                    e).send("");
            }
        }
    }
}

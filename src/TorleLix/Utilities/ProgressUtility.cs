using System;
using System.Linq;
using System.Net.Mail;
using System.Text;
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Utilities{

	public static class ProgressUtility{

		/// <summary>
		/// Cached in memory and loaded from the runtime info on the first call.
		/// </summary>
		private static DateTime? _lastProgressSend;

		/// <summary>
		/// SaveProgress: Stores the current status of the Accounts to the Database
		/// </summary>
		/// <param name="a">The Account to save progress from</param>
		public static void SaveProgress(this Account a){
			try{
				DatabaseManager.SaveProgress(a);
			}catch (Exception err){
				Log.GeneralLog.writeLog("save progress failed", LogWeight.Error, LogSource.Account, err);
			}
		}

		/// <summary>
		/// GetStatus: Returns the Account Progress happened since the given timestamp
		/// </summary>
		/// <param name="a">The account</param>
		/// <param name="since">The timestamp since the progress is reported</param>
		/// <returns>Returns the progress since the given datetime</returns>
		public static AccountProgress GetProgress(this Account a, DateTime since){
            AccountProgress[] accountProgressHistory = DatabaseManager.GetProgress(a);
			//take progress from prev day
            AccountProgress baseProgress = accountProgressHistory.Where(p => p.EndTime < since).OrderByDescending(p => p.EndTime).FirstOrDefault();
			//Possibly there is no progress report previous to the given date, then just take the oldest
			if (baseProgress == null){
                baseProgress = accountProgressHistory.OrderBy(p => p.EndTime).FirstOrDefault();
			}
            if (baseProgress == null) {
				//if there is no progress at all, Database is empty, return empty set
                return new AccountProgress();
            }

			//Return difference of the current progress to the base progress
            return new AccountProgress{
                StartTime = baseProgress.EndTime,
                EndTime = DateTime.Now,
                AccountLevelGained = a.Level - baseProgress.AccountLevelGained,
                AttributeLevelBought = a.Skills.getSkillList(true).Sum(v => v.Value.BaseValue) - baseProgress.AttributeLevelBought,
                DungeonLevelFinished = a.DungeonCollection.Dungeons.Values.Where(v => v.Progress >= 0).Sum(v => v.Progress) - baseProgress.DungeonLevelFinished,
                FortressHonorGained = a?.Fortress?.Honor - baseProgress.FortressHonorGained ?? 0,
                HonorGained = a.Honor - baseProgress.HonorGained,
                PetLevelGained = a.PetCollection?.Pets.Length > 0 ? a.PetCollection.Pets.Sum(v => v.Level) - baseProgress.PetLevelGained : 0,
                Xp = a.Experience - baseProgress.Xp
            };
        }

		/// <summary>
		/// SendProgress: Sends sum of progress to subscribed users
		/// </summary>
		public static void SendProgress(){
			if (_lastProgressSend == null){
				DateTime lastSent;
				if (!DateTime.TryParse(DatabaseManager.GetRuntimeInfo("LAST_PROGRESS_SENT"), out lastSent)){
					// A missing or unparsable date falls back to two days ago, so a report is due.
					_lastProgressSend = DateTime.Now.AddDays(-2);
				} else{
					_lastProgressSend = lastSent;
				}
			}
			// After a send, _lastProgressSend is yesterday at midnight, so this holds until the
			// next day. A send on the 10th stores the 9th; on the 11th the threshold is the 10th,
			// so it runs again.
			if (_lastProgressSend >= DateTime.Today.AddDays(-1)){
				//progress was reported today already
				return;
			}

			//Progress is reported for the day previous to the current one
			DateTime today = DateTime.Today;
			DateTime yesterday = today.AddDays(-1);

			try{
				if (GlobalSettings.Settings.SendProgress){
					//Compile progress report for all accounts
					var progressReport = new StringBuilder();
					foreach (var acc in Bot.CurrentBot.ThreadSafeAccounts){
						progressReport.AppendLine("====================");
						progressReport.AppendLine(acc.Identifier);
						progressReport.AppendLine("--------------------");
                        var prog = acc.GetProgress(yesterday);

						progressReport.AppendLine($"{Resources.XP}: {prog.Xp}");
						progressReport.AppendLine($"{Resources.Level}: {prog.AccountLevelGained}");
						progressReport.AppendLine($"{Resources.Attributes}: {prog.AttributeLevelBought}");
						progressReport.AppendLine($"{Resources.Ehre}: {prog.HonorGained}");
						progressReport.AppendLine($"{Resources.DungeonLevel}: {prog.DungeonLevelFinished}");
						progressReport.AppendLine($"{Resources.FortressHonor}: {prog.FortressHonorGained}");
						progressReport.AppendLine($"{Resources.PetLevel}: {prog.PetLevelGained}");
						progressReport.AppendLine("====================");
						progressReport.AppendLine();
					}

					//send
					doSend(string.Format(Resources.ProgressSubject, yesterday.ToString()), progressReport.ToString());
				}
				//Report sent, remember date
				_lastProgressSend = yesterday;
				DatabaseManager.SetRuntimeInfo("LAST_PROGRESS_SENT", _lastProgressSend.ToString());
			} catch (Exception err){
				Log.GeneralLog.writeLog("send progress failed", LogWeight.Error, LogSource.Account, err);
			}
		}

		/// <summary>
		/// doSend: sends the progress report via email to the configured address
		/// </summary>
		/// <param name="subject">The subject of the email</param>
		/// <param name="message">The message of the email</param>
		private static void doSend(string subject, string message){
			try{
				// Only FormatException is caught. Other exceptions reach SendProgress's catch, and
				// the date is then not stored.
				new MailAddress(GlobalSettings.Settings.NotifyEmail);
			} catch (FormatException){
				// An invalid address still counts as sent.
				return;
			}
			MailHelper.send(GlobalSettings.Settings.NotifyEmail, subject, message, false);
		}



	}



}

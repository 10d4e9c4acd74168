/*
 * Queues purchases that are deferred until the account has enough gold, each as a Moneysaving with
 * a callback. SpendMoney runs every queued callback whose amount leaves gold above the MinGold
 * setting, then drops it from the queue; entries that do not fit stay for a later call. Timed
 * entries whose time has passed are handled before untimed ones, and untimed entries run in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common
{
    public class MoneySaverTasker : Tasker
    {
        private Account _account;
        private readonly List<Moneysaving> _moneySavers = [];

        public MoneySaverTasker(Account acc) : base(acc, LogSource.Equipment) => _account = acc;
        public int SavingsCount => _moneySavers.Count;
        public double SavingsAmount => _moneySavers.Select(t => t.Amount).Sum();
        public string Savings => String.Join('\n', (from t in _moneySavers where !string.IsNullOrEmpty(t.Description) select t.Description).ToList());

        public void SpendMoney()
        {
            // The ToList snapshot lets entries be removed while looping. Example: with Gold 1000,
            // amount 300 and MinGold 600, 700 > 600 runs the callback; with amount 450, 550 is too
            // low and the entry stays.
            foreach (var moneysaving in (from t in _moneySavers where t.TargetTime != default && t.TargetTime < DateTime.Now select t).ToList())
            {
                if (_account.Gold - moneysaving.Amount > Settings.MinGold)
                {
                    moneysaving.Callback.Invoke();
                    _moneySavers.Remove(moneysaving);
                }
            }
            foreach (var moneysaving in (from t in _moneySavers where t.TargetTime == default select t).ToList())
            {
                if (_account.Gold - moneysaving.Amount > Settings.MinGold)
                {
                    moneysaving.Callback.Invoke();
                    _moneySavers.Remove(moneysaving);
                }
            }
        }

        public void Reset()
        {
            _moneySavers.Clear();
        }

        public bool saveMoney(double amount, Action callback, object source, object target, string description)
        {
            // Returns false and queues nothing when saving is disabled or the amount is zero or
            // negative.
            if (!(Settings.SaveMoney && amount > 0d))
            {
                return false;
            }
            var ms = new Moneysaving(amount, callback, source, target, description);
            // Duplicates are found by Moneysaving.Equals, so a second request with the same
            // source, target, amount and target time is rejected.
            if (_moneySavers.Contains(ms))
            {
                return false;
            }
            _moneySavers.Add(ms);
            // The shown gold is clamped at zero, while the raw effective gold follows in brackets.
            Info($"{string.Format(Resources.saveMoney, amount, Math.Max(_account.EffectiveGold, 0d))} ({_account.EffectiveGold}){Environment.NewLine}{description}", LogSource.Equipment);
            return true;
        }

        /// <summary>
        /// Skips the setting and duplicate checks and goes to the front, so among untimed entries
        /// it is offered gold first.
        /// </summary>
        public void saveMoneyForUserRequest(double amount, Action callback, string description) => _moneySavers.Insert(0, new Moneysaving(amount, callback, null, null, description));

    }
}

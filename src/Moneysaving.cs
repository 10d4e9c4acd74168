/*
 * Immutable record of one deferred purchase: the gold amount, the callback that spends it, an
 * optional due time and the source and target objects it concerns. Equality and hashing use the
 * amount, time, source and target, so MoneySaverTasker can refuse a second identical request.
 */
using System;

namespace TorleLix.Common
{
    public sealed class Moneysaving
    {
        public Moneysaving(double amount, Action callback, object source, object target, string description = "", DateTime targetTime = default)
        {
            Amount = amount;
            Callback = callback;
            Description = description;
            TargetTime = targetTime;
            Source = source;
            Target = target;
        }

        public double Amount { get; }

        public Action Callback { get; }

        public string Description { get; }

        public DateTime TargetTime { get; }

        public object Source { get; }

        public object Target { get; }

        public override bool Equals(object obj)
        {
            // Reference identity is checked first, and the same instance is always equal to
            // itself.
            if (base.Equals(obj))
            {
                return true;
            }

            // Source and Target are compared by value. Description and Callback play no part
            // in equality.
            if (!(obj is Moneysaving n))
            {
                return false;
            }
            // The static object.Equals treats two null sources or targets as equal.
            if (!Equals(Source, n.Source))
            {
                return false;
            }
            if (!Equals(Target, n.Target))
            {
                return false;
            }
            if (Amount != n.Amount)
            {
                return false;
            }
            if (TargetTime != n.TargetTime)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Folds the same four fields that Equals compares, starting from 391 and multiplying
            // by 23 at each step, so equal instances hash alike.
            return (((391 + Source.GetHashCode())
                * 23 + Target.GetHashCode())
            * 23 + Amount.GetHashCode())
            * 23 + TargetTime.GetHashCode();
        }
    }
}

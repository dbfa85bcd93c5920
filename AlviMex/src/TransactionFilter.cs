/*
 * Holds transaction search criteria and renders them as an SQL condition string. Each criterion
 * pairs a Use flag with its value. ToString emits only flagged criteria, joins them with the
 * single operator chosen by And, and scales amount bounds by caller-supplied per-account factors.
 * The Operations constructor seeds default selections from caches, and IsValid checks range order.
 * The output uses table aliases t, c, ct and i, which the surrounding query must define.
 */
using LorsaRix.MelveRio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AlviMex
{
    public class TransactionFilter : ObservableObject
    {
        public bool UseDate { get => Get(true); set => Set(value); }
        /// <summary>
        /// Moving DateFrom past DateTo while UseDate is on first raises DateTo to match. That
        /// nested setter still sees the old DateFrom, so it does not recurse. DateTo mirrors this.
        /// </summary>
        public DateTime DateFrom { get => Get(DateTime.Today.AddMonths(-1)); set { if (UseDate && value > DateTo) DateTo = value; Set(value); } }
        public DateTime DateTo { get => Get(DateTime.Today); set { if (UseDate && value < DateFrom) DateFrom = value; Set(value); } }

        public bool UseSubject { get => Get(false); set => Set(value); }
        public NameId<long> Subject { get => Get<NameId<long>>(); set => Set(value); }

        public bool UseComment { get => Get(false); set => Set(value); }
        public string Comment { get => Get(""); set => Set(value); }

        public bool UseCategory { get => Get(false); set => Set(value); }
        public NameId<long> Category { get => Get<NameId<long>>(); set => Set(value); }

        public bool UseClass { get => Get(false); set => Set(value); }
        public NameId<long> Class { get => Get<NameId<long>>(); set => Set(value); }

        public bool UseFromAccount { get => Get(false); set => Set(value); }
        public Account FromAccount { get => Get<Account>(); set => Set(value); }

        public bool UseFromValue { get => Get(false); set => Set(value); }
        public decimal FromValueFrom { get => Get(0m); set => Set(value); }
        public decimal FromValueTo { get => Get(0m); set => Set(value); }

        public bool UseToAccount { get => Get(false); set => Set(value); }
        public Account ToAccount { get => Get<Account>(); set => Set(value); }

        public bool UseToValue { get => Get(false); set => Set(value); }
        public decimal ToValueFrom { get => Get(0m); set => Set(value); }
        public decimal ToValueTo { get => Get(0m); set => Set(value); }

        public bool And { get => Get(true); set => Set(value); }

        public bool UseNameOrComment { get => Get(false); set => Set(value); }
        public string NameOrComment { get => Get(""); set => Set(value); }

        public bool? HasComments { get => Get<bool?>(); set => Set(value); }

        public bool IsValid
        {
            get
            {
                // Setters keep dates ordered only while UseDate is on, and they never order the
                // amount ranges, hence these checks.
                if (UseDate && DateFrom > DateTo) return false;
                if (UseFromValue && FromValueFrom > FromValueTo) return false;
                if (UseToValue && ToValueFrom > ToValueTo) return false;
                return true;
            }
        }

        public TransactionFilter() : base()
        {
            HasComments = null;
        }
        /// <summary>
        /// Each selection takes the smallest-key cache entry, or null for an empty cache.
        /// SingleOrDefault throws if several accounts are marked default or special.
        /// </summary>
        public TransactionFilter(Operations op) : this()
        {
            Subject = op.ItemCache.OrderBy(x => x.Key).Select(x => new NameId<long>(x.Key, x.Value.Id)).FirstOrDefault();
            Category = op.CategoryCache.OrderBy(x => x.Key).Select(x => new NameId<long>(x.Key, x.Value.Id)).FirstOrDefault();
            Class = op.ClassCache.OrderBy(x => x.Key).Select(x => new NameId<long>(x.Key, x.Value)).FirstOrDefault();
            FromAccount = op.AccountCache.SingleOrDefault(x => x.IsDefault);
            ToAccount = op.AccountCache.SingleOrDefault(x => x.IsSpecial);
        }
        public string ToString(Dictionary<long, decimal> factors)
        {
            StringBuilder sb = new StringBuilder();
            // " or" is padded so every term ends in a five-character tail, " and " or "  or ",
            // which is later stripped by length.
            var op = And ? "and" : " or";


            if (UseDate)
                sb.AppendFormat("(t.date>='{0:yyyy-MM-dd}' and t.date<='{1:yyyy-MM-dd}') {2} ", DateFrom, DateTo, op);
                
            if (UseFromAccount)
            {
                sb.AppendFormat("t.from_account_id={0} {1} ", FromAccount.Id,  op);
                // Bounds are scaled by the account's factor and written with invariant culture, so
                // 1.5 with factor 100 becomes 150.0. An account missing from factors throws
                // KeyNotFoundException. The range is its own term joined by op.
                if (UseFromValue)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "(t.from_value>={0} and t.from_value<={1}) {2} ", FromValueFrom * factors[FromAccount.Id], FromValueTo * factors[FromAccount.Id], op);
            }

            if (UseToAccount)
            {
                sb.AppendFormat("t.to_account_id={0} {1} ", ToAccount.Id, op);
                if (UseToValue)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "(t.to_value>={0} and t.to_value<={1}) {2} ", ToValueFrom * factors[ToAccount.Id], ToValueTo * factors[ToAccount.Id], op);
            }

            if (UseClass)
                sb.AppendFormat("c.id={0} {1} ", Class.Id, op);
            if (UseCategory)
                sb.AppendFormat("ct.id={0} {1} ", Category.Id, op);
            if (UseSubject)
                sb.AppendFormat("i.id={0} {1} ", Subject.Id, op);
            if (UseComment)
                sb.AppendFormat("t.comment like '%{0}%' {1} ", Comment.Replace("'", "''"), op);

            if (UseNameOrComment)
                sb.AppendFormat("(i.name_r like '%{0}%' or i.name like '%{1}%' or t.comment like '%{1}%') {2} ", NameOrComment.ReduceText()?.Replace("'", "''"), NameOrComment.Replace("'", "''"), op);
            // null adds nothing. true requires a non-empty comment, and false a null or empty one.
            if(HasComments.HasValue)
            {
                if (HasComments.Value)
                    sb.AppendFormat("(t.comment is not null and t.comment!='') {0} ", op);
                else
                    sb.AppendFormat("(t.comment is null or t.comment='') {0} ", op);
            }
            // Every term exceeds five characters, so only the trailing operator is removed. A lone
            // filter on from-account 7 with Or yields "(t.from_account_id=7)", and no criteria
            // yields an empty string.
            if (sb.Length > 5)
                sb.Remove(sb.Length - 5, 5);
            if (sb.Length > 0)
            {
                sb.Insert(0, "(");
                sb.Append(")");
            }
            return sb.ToString();
        }
    }
}

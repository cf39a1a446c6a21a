/*
 * Maps account numbers, class letters, free-text type names and Xero class/type pairs to
 * AccountAttributes holding a balance-sheet or profit-and-loss location, a one-letter
 * classification and a natural sign. Most number-based converters pick a class letter from the
 * first digit and pass it to AttributesFromClass, which fixes location and sign per letter.
 * GetAccountConverter picks one of these per AccountSystem so callers can convert numbers without
 * knowing which system they came from. Null or empty input returns attributes built with the true
 * constructor argument and no class applied.
 */
using Melrivex.Common;
using System;
using System.Linq;
using System.Net.Http;

namespace Melrivex.Common
{
    public static class ImportUtils
    {
        /// <summary>
        /// Signature shared by every account-number converter that GetAccountConverter can return.
        /// </summary>
        public delegate AccountAttributes AccountConverter(string accountno);

        public static AccountConverter GetAccountConverter(AccountSystem system)
        {
            AccountConverter converter = null;
            switch (system)
            {
                case AccountSystem.MYOB://myob
                    converter = AttributesFromMYOBAccountNo;
                    break;
                case AccountSystem.Xero:
                    converter = AttributesFromXeroAccountNo;
                    break;
                case AccountSystem.HandiLedger:
                    converter = AttributesFromHandiLedgerAccountNo;
                    break;
                // AllToOther and any unlisted system both get GetDefaultAttributes, which ignores
                // the number entirely.
                case AccountSystem.AllToOther://other
                    converter = GetDefaultAttributes;
                    break;
                case AccountSystem.APS:
                    converter = AttributesFromAPSAccountNo;
                    break;
                case AccountSystem.MAS:
                    converter = AttributesFromMASAccountNo;
                    break;
                case AccountSystem.Attache:
                    converter = AttributesFromAttacheAccountNo;
                    break;
                default:
                    converter = GetDefaultAttributes;
                    break;
            }
            return converter;
        }

        public static AccountAttributes GetDefaultAttributes(string accountno)
        {
            return new AccountAttributes(true);
        }

        /// <summary>
        /// Central table of the seven class letters. A, L and E sit on the balance sheet; R, C, X
        /// and O sit in profit and loss. Natural sign is +1 for A, C, X and O and -1 for L, E and
        /// R. Null or any other string returns the default attributes untouched.
        /// </summary>
        public static AccountAttributes AttributesFromClass(string c)
        {
            AccountAttributes attr = new AccountAttributes(true);
            if (c == null)
            {
                return attr;
            }
            switch (c)
            {
                case "A":
                    attr.location = Location.BalanceSheet;
                    attr.classification = "A";
                    attr.natural = 1;
                    break;
                case "L":
                    attr.location = Location.BalanceSheet;
                    attr.classification = "L";
                    attr.natural = -1;
                    break;
                case "E":
                    attr.location = Location.BalanceSheet;
                    attr.classification = "E";
                    attr.natural = -1;
                    break;
                case "R":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = "R";
                    attr.natural = -1;
                    break;
                case "C":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = "C";
                    attr.natural = 1;
                    break;
                case "X":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = "X";
                    attr.natural = 1;
                    break;
                case "O":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = "O";
                    attr.natural = 1;
                    break;
                default:
                    break;
            }
            return attr;
        }

        /// <summary>
        /// Location follows the classification letter as in AttributesFromClass, but the natural
        /// sign is copied from the COA record instead of the fixed sign per letter.
        /// </summary>
        public static AccountAttributes AttributesFromCOA(COA coa)
        {
            AccountAttributes attr = new AccountAttributes(true);
            if (coa == null)
            {
                return attr;
            }
            switch (coa.ClassificationId)
            {
                case "A":
                    attr.location = Location.BalanceSheet;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "L":
                    attr.location = Location.BalanceSheet;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "E":
                    attr.location = Location.BalanceSheet;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "R":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "C":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "X":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                case "O":
                    attr.location = Location.ProfitAndLoss;
                    attr.classification = coa.ClassificationId;
                    attr.natural = coa.Natural;
                    break;
                default:
                    break;
            }
            return attr;
        }

        public static AccountAttributes AttributesFromUserString(string str)
        {
            AccountAttributes attr = new AccountAttributes(true);
            string accountClass = "";
            // Null or empty input returns the default attributes without a class, unlike unmatched
            // text, which becomes "O" below.
            if (string.IsNullOrEmpty(str))
            {
                return attr;
            }
            if (str.Length == 1)
            {
                // A single letter is accepted only if it is one of six classes; "O" and any other
                // letter fall through to the "O" default.
                if (str == "A" || str == "L" || str == "E" || str == "R" || str == "C" || str == "X")
                {
                    accountClass = str;
                }
            }
            else
            {
                // The checks are case-sensitive and run in order, with later matches overwriting
                // earlier ones. "Cost of Revenue" first sets C on "Cost" and then R on "Revenue",
                // so it ends as R; "asset" in lower case matches nothing and becomes O.
                if (str.Contains("Asset")) accountClass = "A";
                if (str.Contains("Liabilit")) accountClass = "L";
                if (str.Contains("Equit")) accountClass = "E";
                if (str.Contains("Capital")) accountClass = "E";
                if (str.Contains("Expense")) accountClass = "X";
                if (str.Contains("COGS")) accountClass = "C";
                if (str.Contains("Cost")) accountClass = "C";
                if (str.Contains("Direct")) accountClass = "C";
                if (str.Contains("Revenue")) accountClass = "R";
                if (str.Contains("Income")) accountClass = "R";
            }
            if (string.IsNullOrEmpty(accountClass))
            {
                accountClass = "O";
            }
            return AttributesFromClass(accountClass);
        }

        /// <summary>
        /// Only the first digit decides the class; a number starting with any other character
        /// becomes O.
        /// </summary>
        public static AccountAttributes AttributesFromMYOBAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            string c;
            //only using the first char atm
            switch (accountno[0])
            {
                case '1': //Accounts Receivable
                    c = "A";
                    break;
                case '2': //Liabilities
                    c = "L";
                    break;
                case '3': //Equity
                    c = "E";
                    break;
                case '4': //Income
                    c = "R";
                    break;
                case '5': //COS
                    c = "C";
                    break;
                case '6': //Expenses
                    c = "X";
                    break;
                default:
                    c = "O";
                    break;
            }
            AccountAttributes attr = AttributesFromClass(c);
            // A leading 8 takes the O class but with its natural sign forced to -1 instead of O's
            // usual +1.
            if (accountno[0] == '8') //Statistical Account
            {
                attr.natural = -1;
            }
            return attr;
        }

        /// <summary>
        /// Digits come in pairs per class: 1-2 R, 3-4 X, 5 E, 6-7 A, 8-9 L; anything else,
        /// including 0, becomes O.
        /// </summary>
        public static AccountAttributes AttributesFromAPSAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            string c;
            //only using the first char atm
            switch (accountno[0])
            {
                case '1': //Income
                    c = "R";
                    break;
                case '2': //Income
                    c = "R";
                    break;
                case '3': //Expenses
                    c = "X";
                    break;
                case '4': //Expenses
                    c = "X";
                    break;
                case '5': //Equity
                    c = "E";
                    break;
                case '6': //Assets
                    c = "A";
                    break;
                case '7': //Assets
                    c = "A";
                    break;
                case '8': //Liabilities
                    c = "L";
                    break;
                case '9': //Liabilities
                    c = "L";
                    break;
                default:
                    c = "O";
                    break;
            }
            return AttributesFromClass(c);
        }

        public static AccountAttributes AttributesFromMASAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            int accVal;
            string c;
            // A non-numeric number such as "12-100" fails the parse and becomes O; numeric ones
            // are classed by the ranges below, tested top to bottom so the first matching range
            // wins.
            if (int.TryParse(accountno, out accVal))
            {
                if (accVal.Between(1, 5))
                {
                    c = "E";
                }
                else if (accVal.Between(6, 99))
                {
                    c = "O";
                }
                else if (accVal.Between(100, 169)) //Cost of Sales - 1XX - 100 - 169
                {
                    c = "C";
                }
                else if (accVal.Between(170, 249)) //Income - 1XX - 170 - 249
                {
                    c = "R";
                }
                else if (accVal.Between(250, 279)) //Cost of Sales - 1XX - 250 - 279
                {
                    c = "C";
                }
                else if (accVal.Between(280, 499)) //Expenses - 1XX - 280 - 499
                {
                    c = "X";
                }
                else if (accVal.Between(500, 639))
                {
                    c = "E";
                }
                else if (accVal.Between(640, 869)) //Asset - 1XX - 640
                {
                    c = "A";
                }
                else if (accVal.Between(680, 967))
                {
                    c = "L";
                }
                else
                {
                    c = "O";
                }
            }
            else
            {
                c = "O";
            }
            return AttributesFromClass(c);
        }

        /// <summary>
        /// The first digit gives the class; a two-digit prefix of 95 or more then overrides it to
        /// equity. "960" starts with 9, giving L, but its prefix 96 turns it into E; "940" stays L.
        /// </summary>
        public static AccountAttributes AttributesFromXeroAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            string c;
            switch (accountno[0])
            {
                case '2':
                    c = "R";
                    break;
                case '3':
                    c = "C";
                    break;
                case '4':
                    c = "X";
                    break;
                case '5':
                    c = "O";
                    break;
                case '6':
                    c = "A";
                    break;
                case '7':
                    c = "A";
                    break;
                case '8':
                    c = "L";
                    break;
                case '9':
                    c = "L";
                    break;
                default:
                    c = "O"; //Other
                    break;
            }
            // A one-character account number has no two-digit prefix, so its single digit is
            // parsed and stays below 95. If the prefix fails to parse, accWholeNo stays 0 and the
            // override does not apply.
            int accWholeNo = 0;
            Int32.TryParse(accountno.Substring(0, Math.Min(2, accountno.Length)), out accWholeNo);
            if (accWholeNo >= 95)
            {
                c = "E";
            }
            return AttributesFromClass(c);
        }

        /// <summary>
        /// The first digit gives the class, then any number starting "10" or "11" is moved from
        /// expenses to cost of sales, so "105" goes from X to C.
        /// </summary>
        public static AccountAttributes AttributesFromHandiLedgerAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            string c;
            //only using the first char atm
            switch (accountno[0])
            {
                case '0': //Income
                    c = "R";
                    break;
                case '1': //Expenses
                    c = "X";
                    break;
                case '2': //Assets
                    c = "A";
                    break;
                case '3': //Liabilities
                    c = "L";
                    break;
                case '4': //Equity
                    c = "E";
                    break;
                default:
                    c = "O";
                    break;
            }
            if (accountno.StartsWith("10") || accountno.StartsWith("11"))
            {
                c = "C";
            }
            return AttributesFromClass(c);
        }

        /// <summary>
        /// The first digit gives the class; digits other than 1 to 5 become O.
        /// </summary>
        public static AccountAttributes AttributesFromAttacheAccountNo(string accountno)
        {
            if (string.IsNullOrEmpty(accountno))
            {
                return new AccountAttributes(true);
            }
            string c;
            //only using the first char atm
            switch (accountno[0])
            {
                case '1': //COS 10
                    c = "C";
                    break;
                case '2': //Expenses
                    c = "X";
                    break;
                case '3': //Income
                    c = "R";
                    break;
                case '4': //Asset
                    c = "A";
                    break;
                case '5': //Lib
                    c = "L";
                    break;
                default:
                    c = "O";
                    break;
            }
            return AttributesFromClass(c);
        }

        /// <summary>
        /// The Xero account class gives the base letter, and two account types override it:
        /// DIRECTCOSTS becomes C whatever its class.
        /// </summary>
        public static AccountAttributes AttributesFromXeroClass(Xero.Api.Core.Model.Types.AccountClassType xeroClass,
            Xero.Api.Core.Model.Types.AccountType xeroType)
        {
            string c = "";
            switch (xeroClass)
            {
                case Xero.Api.Core.Model.Types.AccountClassType.ASSET:
                    c = "A";
                    break;
                case Xero.Api.Core.Model.Types.AccountClassType.LIABILITY:
                    c = "L";
                    break;
                case Xero.Api.Core.Model.Types.AccountClassType.EQUITY:
                    c = "E";
                    break;
                case Xero.Api.Core.Model.Types.AccountClassType.REVENUE:
                    c = "R";
                    break;
                case Xero.Api.Core.Model.Types.AccountClassType.EXPENSE:
                    c = "X";
                    break;
                default:
                    c = "O";
                    break;
            }
            switch (xeroType)//special xero codes
            {
                case Xero.Api.Core.Model.Types.AccountType.DIRECTCOSTS:
                    c = "C";
                    break;
                case Xero.Api.Core.Model.Types.AccountType.SALES:
                    c = "O";
                    // SALES returns early with an O classification in profit and loss and natural
                    // -1, whereas AttributesFromClass("O") would give +1.
                    return new AccountAttributes() { classification = "O", location = Location.ProfitAndLoss, natural = -1 };
                default:
                    break;
            }
            return ImportUtils.AttributesFromClass(c);
        }
    }
}

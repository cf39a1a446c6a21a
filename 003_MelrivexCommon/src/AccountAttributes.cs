namespace Melrivex.Common
{
    /// <summary>
    /// Class letter (A, L, E, R, C, X, O), statement location and natural sign of an account
    /// (1 debit-normal, -1 credit-normal).
    /// </summary>
    public class AccountAttributes
    {
        public string classification;
        public Location location;
        public int natural;

        public AccountAttributes() { }

        /// <summary>
        /// With setDefaults the account starts as Other: "O" in profit and loss, debit-normal.
        /// </summary>
        public AccountAttributes(bool setDefaults)
        {
            if (setDefaults)
            {
                classification = "O";
                location = Location.ProfitAndLoss;
                natural = 1;
            }
        }

        public AccountAttributes(string classification, Location location, int natural)
        {
            this.classification = classification;
            this.location = location;
            this.natural = natural;
        }
    }
}

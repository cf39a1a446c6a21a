/*
 * Callback type that is given a list of Ledger items and returns a bool.
 */
using System.Collections.Generic;

namespace Melrivex.Common
{
    public delegate bool ConfirmImportMethod(List<Ledger> ledger);

}

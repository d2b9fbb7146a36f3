/*
 * Defines plain result records for a license check and a voucher activation; because the bool
 * flags default to false, a result that is never filled in reads as not valid and not successful.
 */
using System.Collections.Generic;

namespace Hub_Manager.Core;

public class LicenseCheckResult
{
    public bool IsValid { get; set; }
    public bool IsBanned { get; set; }
    /// <summary>
    /// DaysLeft starts at -1 and both MaxSlots start at 50 until the caller assigns them.
    /// </summary>
    public int DaysLeft { get; set; } = -1;
    public string ExpirationDate { get; set; } = "";
    public int MaxSlots { get; set; } = 50;
    public string ErrorMessage { get; set; } = "";
    public string Hwid { get; set; } = "";
}

public class VoucherActivateResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    public int DaysAdded { get; set; }
    public string ExpirationDate { get; set; } = "";
    public int MaxSlots { get; set; } = 50;
    public List<string> ActivatedApps { get; set; } = new();
}

namespace RABProApp
{
    /// <summary>
    /// The result of TrialHelper.GetStatus: whether the trial still runs, its whole days left,
    /// and why it ended when it did.
    /// </summary>
    public class TrialStatus
    {
        public bool IsActive { get; set; }
        public int DaysLeft { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}

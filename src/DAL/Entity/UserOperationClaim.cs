namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A permission a user holds, through one of its roles (no table of its own).</summary>
    public class UserOperationClaim
    {
        public int UOC_UserID { get; set; }
        public int UOC_OperationClaimID { get; set; }
    }
}

namespace ALVENEX
{
    /// <summary>A row of tbl_sign_proc_node: one signer of one level of a sign-off process.</summary>
    public class TBL_SignProcNode
    {
        public int Id { get; set; }
        public int SignId { get; set; }
        public int SignLevel { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Position { get; set; }
        public string Sure { get; set; }
        public string Negative { get; set; }
    }
}

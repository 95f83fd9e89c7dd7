/*
 * Plain data holder with one settable property per stored column and no logic. Every rule about
 * statuses, levels and signer lists therefore lives in the code that fills and reads it.
 */
namespace ALVENEX
{
    /// <summary>A row of tbl_sign_task, as function.GetSignTask fills it and CreateReturnId stores it.</summary>
    public class SignTask
    {
        public string TaskName { get; set; }
        public int TaskStatus { get; set; }
        public int SginId { get; set; }
        public string SignUserIds { get; set; }
        public string SignUserNames { get; set; }
        public int Type { get; set; }
        public int StatusLevel { get; set; }
        public int SignLevel { get; set; }
        public int FormType { get; set; }
        /// <summary>
        /// Times are kept as strings, in whatever format the filling code writes.
        /// </summary>
        public string CreateTime { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public string LastSignTime { get; set; }
        public string SignProcNodeUserid { get; set; }
    }
}

/*
 * Declares a contract for reading a stored file's bytes and deleting a file, each addressed by
 * folder path and file name. It also declares an enum naming three ways a file can be saved.
 */
namespace BrireTo.Order
{
    /// <summary>
    /// 文件上传接口
    /// </summary>
    public interface IUploadFile
    {
        /// <summary>
        /// Returns true on success. On success the file's contents come back in fileByte; rMsg
        /// carries a message either way.
        /// </summary>
        bool GetFile(string filePath, string fileName, out byte[] fileByte, out string rMsg);
        bool DelFile(string filePath, string fileName, out string rMsg);
    }

    /// <summary>
    /// 文件上传保存方式
    /// </summary>
    public enum UploadFileSaveMode : int
    {
        /// <summary>
        /// The explicit values 0 to 2 let a saved integer setting map straight onto a mode.
        /// </summary>
        WebServiceUploadFile = 0,
        LocalUploadFile = 1,
        FtpUploadFile = 2,
    }
}

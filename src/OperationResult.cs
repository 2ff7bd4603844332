/*
 * Result types for operations that can fail. OperationResult pairs a ResultCode with a value.
 * OperationResultException carries a code where errors are thrown, with the code's name as its
 * message.
 */
namespace Music
{
    public enum ResultCode
    {
        Success,
        Error,
        NoConnectivity,
        Unauthorized_401,
        NotFound_404,
        DeviceStorageFileNotFound,
        YouTubeSongNotFound,
        DisplayOverOtherAppsPermissionDenied,
    }

    public class OperationResult<T>
    {
        public OperationResult(ResultCode code, T result, string message = null)
        {
            Code = code;
            Result = result;
        }

        public ResultCode Code { get; }

        public T Result { get; }
    }

    public class OperationResultException : Exception
    {
        /// <summary>
        /// The message is the code's name, for example NotFound_404.
        /// </summary>
        public OperationResultException(ResultCode resultCode) : base(resultCode.ToString())
        {
            ResultCode = resultCode;
        }

        public ResultCode ResultCode { get; }
    }
}

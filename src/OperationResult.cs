using System;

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

    /// <summary>
    /// A result code with the value it produced; Result may still be set when Code is not Success.
    /// </summary>
    public class OperationResult<T>
    {
        public OperationResult(ResultCode code, T result, string message = null)
        {
            Code = code;
            Result = result;
            Message = message;
        }

        public ResultCode Code { get; }

        public T Result { get; }

        public string Message { get; }
    }

    public class OperationResultException : Exception
    {
        public OperationResultException(ResultCode resultCode) : base(resultCode.ToString())
        {
            ResultCode = resultCode;
        }

        public ResultCode ResultCode { get; }
    }
}

// Stand-in for the OperationResult library (namespace OperationResult): a result that holds either
// a value or an error, made by Helpers.Ok and Helpers.Error.
namespace OperationResult
{
    /// <summary>
    /// The value of an operation that succeeded, or the error of one that failed.
    /// </summary>
    public class Result<T, TError>
    {
        Result(bool isSuccess, T value, TError error)
        {
            IsSuccess = isSuccess;
            Value = value;
            Error = error;
        }

        public bool IsSuccess { get; }

        /// <summary>
        /// The value, when IsSuccess.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// The error, when not IsSuccess.
        /// </summary>
        public TError Error { get; }

        public static implicit operator Result<T, TError>(SuccessResult<T> success)
        {
            return new Result<T, TError>(true, success.Value, default);
        }

        public static implicit operator Result<T, TError>(ErrorResult<TError> error)
        {
            return new Result<T, TError>(false, default, error.Error);
        }
    }

    /// <summary>
    /// A value, which becomes a successful Result of any error type.
    /// </summary>
    public struct SuccessResult<T>
    {
        internal SuccessResult(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// An error, which becomes a failed Result of any value type.
    /// </summary>
    public struct ErrorResult<TError>
    {
        internal ErrorResult(TError error)
        {
            Error = error;
        }

        public TError Error { get; }
    }

    public static class Helpers
    {
        public static SuccessResult<T> Ok<T>(T value)
        {
            return new SuccessResult<T>(value);
        }

        public static ErrorResult<TError> Error<TError>(TError error)
        {
            return new ErrorResult<TError>(error);
        }
    }
}

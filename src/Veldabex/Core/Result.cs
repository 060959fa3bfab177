namespace Veldabex.Core
{
    /// <summary>
    /// The outcome of an operation: success, or failure with an error message.
    /// </summary>
    public class Result
    {
        protected Result(bool success, string error)
        {
            Success = success;
            Error = error;
        }

        /// <summary>
        /// Whether the operation succeeded.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Whether the operation failed.
        /// </summary>
        public bool Failure => !Success;

        /// <summary>
        /// The error message of a failed operation, null on success.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// A successful result.
        /// </summary>
        public static Result Ok()
        {
            return new Result(true, null);
        }

        /// <summary>
        /// A successful result carrying a value.
        /// </summary>
        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(value, true, null);
        }

        /// <summary>
        /// A failed result.
        /// </summary>
        public static Result Fail(string error)
        {
            return new Result(false, error);
        }

        /// <summary>
        /// A failed result without a value.
        /// </summary>
        public static Result<T> Fail<T>(string error)
        {
            return new Result<T>(default(T), false, error);
        }

        /// <summary>
        /// A failed result that still carries a value, such as a status code.
        /// </summary>
        public static Result<T> Fail<T>(T value, string error)
        {
            return new Result<T>(value, false, error);
        }
    }

    /// <summary>
    /// The outcome of an operation that returns a value.
    /// </summary>
    public class Result<T> : Result
    {
        protected internal Result(T value, bool success, string error) : base(success, error)
        {
            Value = value;
        }

        /// <summary>
        /// The value of the operation.
        /// </summary>
        public T Value { get; }
    }
}

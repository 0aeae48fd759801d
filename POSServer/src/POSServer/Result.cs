/*
 * Uniform outcome of an operation. Ok and Fail are the factories, and Result<T> carries a payload
 * in _data. Fail<T> copies the code and texts from an ErrorResponse or ValidationError payload
 * into the base properties; any other payload leaves them empty. ToString serializes the whole
 * object to JSON, including _data for Result<T>.
 */
using CommonClasses;
using Newtonsoft.Json;

namespace POSServer
{
    /// <summary>
    /// Outcome of an operation. A failure built from an ErrorResponse carries its code and texts:
    /// Error is the description, Description the additional text.
    /// </summary>
    public class Result
    {
        public bool Success { get; protected set; }
        public string Error { get; protected set; }
        public int ErrorCode { get; protected set; }
        public string Description { get; protected set; }

        public static Result Ok()
        {
            return new Result { Success = true };
        }

        public static Result<T> Ok<T>(T data)
        {
            return new Result<T>(data) { Success = true };
        }

        /// <summary>
        /// ErrorCode stays 0 and Description stays null here.
        /// </summary>
        public static Result Fail(string error)
        {
            return new Result { Success = false, Error = error };
        }

        public static Result<T> Fail<T>(T data)
        {
            var result = new Result<T>(data) { Success = false };
            // ErrorResponse{code=5, description="A", error="B"} gives ErrorCode 5, Error "A" and
            // Description "B".
            if (data is ErrorResponse errorResponse)
            {
                result.ErrorCode = errorResponse.code;
                result.Error = errorResponse.description;
                result.Description = errorResponse.error;
            }
            else if (data is ValidationError validationError)
            {
                // A ValidationError has no code, so ErrorCode stays 0.
                result.Error = validationError.msg;
                result.Description = validationError.type;
            }
            return result;
        }

        public override string ToString()
        {
            // Newtonsoft.Json serializes the public getters; the protected setters do not hide
            // them.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class Result<T> : Result
    {
        public T _data { get; }

        public Result(T data)
        {
            _data = data;
        }
    }
}

/*
 * Wraps an answer with a success flag and messages. Success sets Data and leaves Messages empty,
 * while Fail stores one message and leaves Data at its default.
 */
namespace DroneCharts.Shared.Wrapper
{
    public interface IResult
    {
        List<string> Messages { get; set; }

        bool Succeeded { get; set; }
    }

    public interface IResult<T> : IResult
    {
        T Data { get; set; }
    }

    public class Result<T> : IResult<T>
    {
        public List<string> Messages { get; set; } = new();

        public bool Succeeded { get; set; }

        public T Data { get; set; }

        public static Result<T> Success(T data) => new() { Succeeded = true, Data = data };

        public static Result<T> Fail(string message) => new() { Succeeded = false, Messages = new() { message } };
    }
}

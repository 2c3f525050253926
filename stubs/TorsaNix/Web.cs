// Stand-in for the account server's SDK (TorsaNix), written from the callers in src/, not the vendor's code.
// Errors of REST requests: the HTTP status and the body the server answered.
using System.Text.Json;

namespace TorsaNix.Web
{
    public class WebError
    {
        public int status;

        /// <summary>The JSON body of the failed answer.</summary>
        public string body;

        public WebError() { }

        public WebError(int status, string body)
        {
            this.status = status;
            this.body = body;
        }

        /// <summary>Reads the body as a more specific error (e.g. ApiResponseError), keeping the status.</summary>
        public T ToChildError<T>() where T : WebError, new()
        {
            T child = string.IsNullOrEmpty(body)
                ? new T()
                : JsonSerializer.Deserialize<T>(body, new JsonSerializerOptions { IncludeFields = true }) ?? new T();
            child.status = status;
            child.body = body;
            return child;
        }

        public override string ToString()
        {
            return status + " " + body;
        }
    }

    /// <summary>Error body of the REST API: an "APIxxx" code.</summary>
    public class ApiResponseError : WebError
    {
        public string error_code;
    }
}

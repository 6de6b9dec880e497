/*
 * Builds LogEventRequest objects through extension methods. CreateRequest(eventKey) calls the
 * parameterless CreateRequest, which constructs a request and runs PrepareRequest on it, and then
 * sets the event key on that same instance.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.Unity;

namespace MELLENIA.BackendConnection
{
    /// <summary>
    /// This class is to make requests to backend
    /// </summary>
    public static class RequestBuilder
    {
        /// <summary>
        /// Returns the same instance it receives without changing it, so chaining it leaves the
        /// request as it was.
        /// </summary>
        public static LogEventRequest SetAppTag(this LogEventRequest request)
        {
            return request;
        }

        public static LogEventRequest PrepareRequest(this LogEventRequest request)
        {
            return request;
        }

        public static LogEventRequest CreateRequest()
        {
            LogEventRequest request = new LogEventRequest();
            return request.PrepareRequest();
        }

        public static LogEventRequest CreateRequest(string eventKey)
        {
            LogEventRequest request = CreateRequest();
            // The return value of SetEventKey is not used, so the key is set on the instance that
            // is returned below.
            request.SetEventKey(eventKey);
            return request;
        }


    }

}

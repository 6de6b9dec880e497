/*
 * Turns a typed response's errors into strings or a single exception. GetErrorCodes converts each
 * value in Errors.BaseData to a string, and GetErrorException joins those strings with ", ", so
 * values A and B give the message "A, B".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public static class GSTypedResponseExtensions
    {
        public static IEnumerable<string> GetErrorCodes(this GSTypedResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            // Returns null rather than an empty sequence when there are no errors, so callers must
            // check before enumerating.
            if (response.HasErrors)
            {
                return response.Errors.BaseData.Values.Select(x => x.ToString());
            }
            return null;
        }

        public static Exception GetErrorException(this GSTypedResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }
            // The HasErrors check comes first so the GetErrorCodes call below never yields null.
            if (response.HasErrors)
            {
                string[] errors = response.GetErrorCodes().ToArray();
                return new GSErrorException(string.Join(", ", errors));
            }
            return null;
        }
    }

    public class GSErrorException : Exception
    {
        public GSErrorException(string message) : base(message)
        {
        }
    }
}

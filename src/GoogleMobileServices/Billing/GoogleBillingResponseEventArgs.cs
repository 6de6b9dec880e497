/*
 * Carries one billing response to event handlers, limited to BillingResponse and its subclasses;
 * the constructor throws ArgumentNullException on null, so Response is never null.
 */
using System;

namespace GoogleMobileServices.Billing
{
    public class GoogleBillingResponseEventArgs<TResponse> : EventArgs where TResponse : BillingResponse
    {
        private readonly TResponse _response;

        public GoogleBillingResponseEventArgs(TResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            _response = response;
        }

        public TResponse Response
        {
            get
            {
                return _response;
            }
        }
    }
}

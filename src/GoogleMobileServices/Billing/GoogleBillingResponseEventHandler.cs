namespace GoogleMobileServices.Billing
{
    public delegate void GoogleBillingResponseEventHandler<TResponse>(object sender, GoogleBillingResponseEventArgs<TResponse> e)
        where TResponse : BillingResponse;
}

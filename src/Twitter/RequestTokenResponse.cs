/*
 * Holds the token and secret pairs returned by the two token steps of a Twitter sign-in; the
 * access response adds the user id, screen name and consumer credentials.
 */
using UnityEngine;
using System.Security.Cryptography;

namespace Twitter 
{
	public class RequestTokenResponse
	{
	    public RequestTokenResponse(){}

	    public string Token { get; set; }

	    public string TokenSecret { get; set; }

	}

	public class AccessTokenResponse
	{
	    public AccessTokenResponse(){}

	    public string Token { get; set; }
	    public string TokenSecret { get; set; }

	    public string UserId { get; set; }
	    public string ScreenName { get; set; }
	    public string ConsumerToken { get; set; }
	    public string ConsumerSecret { get; set; }

	}
}

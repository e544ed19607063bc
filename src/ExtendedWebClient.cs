/*
 * Wraps WebClient so that every request it builds gets the timeout, in milliseconds, that was
 * passed to the constructor.
 */
using System;
using System.Net;

public class ExtendedWebClient : WebClient
{
    private int _timeout;

    public ExtendedWebClient(int timeout)
    {
        _timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
        var result = base.GetWebRequest(address);
        result.Timeout = _timeout;
        return result;
    }
}

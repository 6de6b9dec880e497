using MELLENIA.Utils;
using System.IO;
using System.Net;
using UnityEngine;

/// <summary>
/// Singleton class that provides necessary methods to check whether the network connection of the device is working.
/// </summary>
public class NetworkConnectivityTester : Singleton<NetworkConnectivityTester>
{
    /// <summary>
    /// Sends a blocking HTTP request on every read, so the caller waits for the response or
    /// timeout. Status 200 to 298 counts as connected; any exception gives false.
    /// </summary>
    public bool IsNetworkConnected
    {
        get
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://clients3.google.com/generate_204");

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    bool isConnected = (int)response.StatusCode < 299 && (int)response.StatusCode >= 200;

                    return isConnected;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}

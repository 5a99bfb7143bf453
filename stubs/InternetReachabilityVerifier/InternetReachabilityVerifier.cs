// Stand-in for the Internet Reachability Verifier asset: a component whose status says whether the game's
// servers can be reached, and which reports each change through statusChangedDelegate. Here the check
// needs no outside network: the servers are those the hosts map (UNITY_HOSTS, "name=host:port;...")
// points at, and the net counts as verified when one of them accepts a TCP connection. No map: Offline;
// a map but no server answering: Error. The check runs again every few seconds.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        Error,
        Mismatch,
        NetVerified
    }

    public delegate void StatusChangedDelegate(Status newStatus);

    public event StatusChangedDelegate statusChangedDelegate;

    private const float RECHECK_SECONDS = 5f;
    private const int CONNECT_TIMEOUT_MS = 1000;

    private static InternetReachabilityVerifier instance;

    private Status _status = Status.PendingVerification;
    private Task<Status> check;
    private float nextCheckTime;

    public static InternetReachabilityVerifier Instance
    {
        get { return instance; }
    }

    public Status status
    {
        get { return _status; }
        private set
        {
            if (_status == value)
                return;
            _status = value;
            if (statusChangedDelegate != null)
                statusChangedDelegate(value);
        }
    }

    private void Awake()
    {
        if (instance == null)
            instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void Update()
    {
        if (check != null && check.IsCompleted)
        {
            Status result = check.Result;
            check = null;
            nextCheckTime = Time.unscaledTime + RECHECK_SECONDS;
            status = result;
        }
        if (check == null && Time.unscaledTime >= nextCheckTime)
            check = Task.Run(new Func<Status>(Verify));
    }

    private static Status Verify()
    {
        string hostsMap = Environment.GetEnvironmentVariable("UNITY_HOSTS");
        if (string.IsNullOrEmpty(hostsMap))
            return Status.Offline;
        foreach (string entry in hostsMap.Split(';'))
        {
            int eq = entry.IndexOf('=');
            string target = (eq < 0 ? entry : entry.Substring(eq + 1)).Trim();
            int colon = target.LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(target.Substring(colon + 1), out port))
                continue;
            try
            {
                using (var client = new TcpClient())
                {
                    if (client.ConnectAsync(target.Substring(0, colon), port).Wait(CONNECT_TIMEOUT_MS) && client.Connected)
                        return Status.NetVerified;
                }
            }
            catch (Exception)
            {
                // This server does not answer; try the next one.
            }
        }
        return Status.Error;
    }
}

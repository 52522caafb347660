// Stand-in for the InternetReachabilityVerifier network check: nothing is contacted; the network is not verified unless a test sets the status.
using UnityEngine;

public class InternetReachabilityVerifier
{
    public enum Status { NotVerified, NetVerified }

    static InternetReachabilityVerifier() { StandIn.Cleared += () => Instance.status = Status.NotVerified; }

    public static InternetReachabilityVerifier Instance { get; } = new InternetReachabilityVerifier();

    /// <summary>NotVerified unless a test sets NetVerified; StandIn.Clear sets it back.</summary>
    public Status status;
}

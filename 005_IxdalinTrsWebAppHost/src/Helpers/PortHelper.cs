/*
 * Hands out ports from the fixed list 5001–5009 in rotation, skipping ports already handed out in
 * this process or not bindable on loopback right now. The allocated set and rotation index are
 * static and shared by all callers; ClearAllocatedPorts empties the set but keeps the rotation
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

/// <summary>
/// Generic helper class to find a port.
/// </summary>
public static class PortHelper
{
    private static readonly int[] AllowedPorts = { 5001, 5002, 5003, 5004, 5005, 5006, 5007, 5008, 5009 };

    //make hashset since we have unique values
    private static readonly HashSet<int> AllocatedPorts = new();

    private static int currentPortIndex;

    public static int GetFreePortInRange()
    {
        return GetFreePortInRange(IsPortAvailable);
    }

    public static void ClearAllocatedPorts()
    {
        AllocatedPorts.Clear();
    }

    internal static int GetFreePortInRange(Func<int, bool> isPortAvailable)
    {
        for (var i = 0; i < AllowedPorts.Length; i++)
        {
            // The search starts after the last port handed out: with currentPortIndex 8, 5009 is
            // tried first and then 5001, and taking 5001 sets the index to 1.
            var index = (currentPortIndex + i) % AllowedPorts.Length; // Wrap around
            var port = AllowedPorts[index];
            if (!AllocatedPorts.Contains(port) && isPortAvailable(port))
            {
                AllocatedPorts.Add(port);
                currentPortIndex = (index + 1) % AllowedPorts.Length;
                return port;
            }
        }

        throw new InvalidOperationException(
            $"No free ports available in range {AllowedPorts.Min()}-{AllowedPorts.Max()}");
    }

    private static bool IsPortAvailable(int port)
    {
        TcpListener? listener = null;
        try
        {
            // The probe binds a listener and releases it at once; a SocketException, such as the
            // port being in use, marks the port unavailable.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
        finally
        {
            listener?.Stop();
        }
    }
}

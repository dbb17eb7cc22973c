/*
 * Discovers controllers over a multicast broadcast channel and reads the data each one reports.
 * The constructor attaches a client to the shared Broadcast instance and keeps the returned client
 * id. SearchEC1000s, ReadSysInfo and ReadStatInfo all query through that id, and Detach releases
 * it, so the constructor must run first and Detach last. ReadSysInfo also parses the server
 * version, FPGA version, address and port out of the returned XML into public fields that callers
 * read afterwards.
 */
using System;
using CalriNo.LECBroadcast;
using CalriNoLecSupport;


/// <Summary>
/// This class provides the Broadcast function 
/// </Summary>
public class ECBroadcast
{
    
    // The channel object
    private ILecBroadcast iA = null;
    /// <summary>
    /// Set through the ref argument of clientAttachBroadcast and passed to every later broadcast
    /// call, including the detach.
    /// </summary>
    private int piClientId;

    // Broadcast Success Credentials
    public string strCurrServerVer;
    /// <summary>
    /// These public fields are filled only by a successful ReadSysInfo; the address and port start
    /// as "" and 0.
    /// </summary>
    public string strCurrFpgaVer;
    public string strCurrECAddress;
    public int iCurrECPortNumber;

    public ECBroadcast(string strLocalAddress)
    {
        // The group address lies in the IPv4 multicast range; the group and port are fixed here,
        // and only the local address comes from the caller.
        string strLECMulticastAddress = "224.168.100.2";
        int iLECMulticastPort = 11000;
        strCurrECAddress = "";
        iCurrECPortNumber = 0;

        try
        {
            ECUtils.LogWrite("Creating BROADCAST object. ");

            // Create the BROADCAST object
            Broadcast lecBroadcast = Broadcast.Instance;

            // Get the ILecBroadcast interface:
            ECUtils.LogWrite("Querying BROADCAST Interface. ");
            iA = lecBroadcast;
            // A nonzero return is only logged, and any exception is logged and swallowed, so
            // construction always completes and callers cannot tell from it whether the attach
            // worked.
            if (iA.clientAttachBroadcast(strLECMulticastAddress, strLocalAddress, iLECMulticastPort, ref piClientId) != 0)
            {
                ECUtils.LogWrite("\n iA.clientAttachBroadcast(" + strLocalAddress + ") FAILED. piClientId= " + piClientId);
            }
            else
            {
                ECUtils.LogWrite("\n iA.clientAttachBroadcast(" + strLocalAddress + ") Suceeded. piClientId= " + piClientId);
            }
        }
        catch (Exception except)
        {
            ECUtils.LogWrite("\nUnexpected LECBroadcast server exception: " + except.Message);
        }
    }


    public void Detach()
    {
        ECUtils.LogWrite("\n\n Exiting.  clientDetachBroadcast( ) .......");
        iA.clientDetachBroadcast(piClientId);
        System.Threading.Thread.Sleep(500);
    }


    /// <summary>
    /// Polls iPollCnt times, one second apart, printing the count each time; only the last poll's
    /// count, list and return code are kept. With iPollCnt 3 this takes about three seconds, and
    /// with 0 no poll runs, so the count stays 0 and the method returns 1.
    /// </summary>
    public uint SearchEC1000s(out int iServerCount, out string strServerList, int iPollCnt)
    {
        strServerList = "";
        iServerCount = 0;
        uint ret = 0;

        for (int i = 0; i < iPollCnt; i++)
        {
            ret = iA.getLECServerList(piClientId, out iServerCount, out strServerList);
            Console.Write("{0}", iServerCount);
            System.Threading.Thread.Sleep(1000);
        }

        ECUtils.LogWrite(" - Poll found " + iServerCount.ToString() + " target(s)\n");

        // A zero count returns 1 even when the last call itself returned 0.
        if (iServerCount == 0) return 1;
          else return ret;
    }


    /// <summary>
    /// Retries request 0x00000001 once a second with no limit, printing a dot per failure, until
    /// getBroadcastData returns 0.
    /// </summary>
    public void ReadSysInfo(string strECName, out string strSysInfo)
    {
        uint ret = 0;
        strSysInfo = "";

        ret = 1;
        while (ret != 0)
        {
            // Returns the situation information of each Controller.
            ret = iA.getBroadcastData(piClientId, strECName, 0x00000001, out strSysInfo);

            if (ret == 0)
            {
                ECUtils.LogWrite("\n\n SUCCESS iA.getBroadcastData('" + strECName + "', 0x00000001)\n");

                // Read system info
                ECUtils.ReadFromXML(strSysInfo, 0, "AVer", null, out strCurrServerVer);           
                ECUtils.ReadFromXML(strSysInfo, 0, "FPGAFirmVer", null, out strCurrFpgaVer);
                ECUtils.ReadFromXML(strSysInfo, 0, "IP", null, out strCurrECAddress);            
                string strPortNum = "";
                ECUtils.ReadFromXML(strSysInfo, 0, "Port", null, out strPortNum);
                // A Port value that is not an integer makes Convert.ToInt32 throw FormatException
                // out of this method.
                iCurrECPortNumber = Convert.ToInt32(strPortNum);
            }
            else
            {
                Console.Write(".");
                System.Threading.Thread.Sleep(1000);
            }
        }
    }


    /// <summary>
    /// Uses the same unbounded retry loop with request 0x00000007, but returns the raw string
    /// without parsing it.
    /// </summary>
    public void ReadStatInfo(string strECName, out string strStatInfo)
    {
        uint ret = 0;
        strStatInfo = "";

        ret = 1;
        while (ret != 0)
        {
            // Returns the situation information of each Controller.
            ret = iA.getBroadcastData(piClientId, strECName, 0x00000007, out strStatInfo);
            if (ret == 0)
            {
                ECUtils.LogWrite("\n\n SUCCESS iA.getBroadcastData('" + strECName + "', 0x00000007)\n");
            }
            else
            {
                Console.Write(".");
                System.Threading.Thread.Sleep(1000);
            }
        }
    }
}

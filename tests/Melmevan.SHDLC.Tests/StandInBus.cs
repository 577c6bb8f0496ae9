using System;
using System.Threading;
using Melmevan.SHDLC;
using Melmevan.SHDLC.SFC5xxx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melmevan.SHDLC.Tests
{
  /// <summary>
  /// A connection opened on a COM port no other test uses, so that its simulated devices (stand-in.runsettings:
  /// firmware 1.63 at address 0, 1.30 at address 3) start in their factory state. Closed after the test.
  /// </summary>
  public class StandInBus : IDisposable
  {
    private static int _LastPort;

    protected readonly ShdlcConnection Connection = new ShdlcConnection();
    /// <summary>
    /// Each instance takes the next port number from a shared counter. The byte cast wraps after
    /// 255.
    /// </summary>
    protected readonly byte Port = (byte)Interlocked.Increment(ref _LastPort);

    public StandInBus()
    {
      Connection.Open(Port, 115200, true);
    }

    protected SFC5xxxDevice Device(int aSlaveAdr = 0)
    {
      return new SFC5xxxDevice(Connection, aSlaveAdr);
    }

    public void Dispose()
    {
      // A test may close the port itself, so close only when a handle is still held.
      if (Connection.PortHandle != 0)
      {
        Connection.ClosePort();
      }
    }
  }
}
